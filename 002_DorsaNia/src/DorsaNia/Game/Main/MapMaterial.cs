/*
 * Loads the data for one resource or obstacle kind from a directory: a texture list, animation.xml
 * and a kind-specific XML file. These are bundled into a property object, which can then be turned
 * into a ResourceKind or ObstacleKind. It also holds eight material texture slots and an empty
 * kind array for each category.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using umw;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// マップ素材を生成
	/// </summary>
	internal class MapMaterial
	{
		public const int MaterialMax = 8;
		/// <summary>
		/// Eight rows of textures, each row null until assigned.
		/// </summary>
		public Texture[][] Materials = new Texture[MaterialMax][];

		public ResourceKind[] Magic1s = new ResourceKind[] { };
		public ResourceKind[] Magic2s = new ResourceKind[] { };
		public ResourceKind[] Magic3s = new ResourceKind[] { };

		public ResourceKind[] Alc1s = new ResourceKind[] { };
		public ResourceKind[] Alc2s = new ResourceKind[] { };
		public ResourceKind[] Alc3s = new ResourceKind[] { };

		public ResourceKind[] Faith1s = new ResourceKind[] { };
		public ResourceKind[] Faith2s = new ResourceKind[] { };
		public ResourceKind[] Faith3s = new ResourceKind[] { };
		public ObstacleKind[] Obstacle0s = new ObstacleKind[] { };
		public ObstacleKind[] Obstacle1s = new ObstacleKind[] { };
		public ObstacleKind[] Obstacle2s = new ObstacleKind[] { };
		public ObstacleKind[] Obstacle3s = new ObstacleKind[] { };

		public class ResourceKindProprty
		{
			public XmlDocument ResourceData;
			public Dictionary<string, Texture> Textures;

			public XmlDocument ResourceAnimation;
		}

		public class ObstacleKindProprty
		{

			public XmlDocument ObstacleData;
			public Dictionary<string, Texture> Textures;

			public XmlDocument ObstacleAnimation;
		}

		public ResourceKind LoadResourceKind(string dir)
		{
			ResourceKindProprty property = LoadResourceKindProperty(dir);
			if ( property == null ) return null;

			return ResourceKind.CreateFromInitialize(property);
		}

		/// <summary>
		/// 資源種類1個分をロードします。
		/// </summary>
		/// <param name="dir">資源の格納されているディレクトリ</param>
		public ResourceKindProprty LoadResourceKindProperty(string dir)
		{
			ResourceKindProprty p = new ResourceKindProprty();

			// texture.txt is read as code page 932 text and holds name/file pairs: an even line is
			// the dictionary key and the next line is a file path relative to dir.
			string[] tl = FileManager.ReadAllLines(dir + "/texture.txt", Encoding.GetEncoding(932));

			p.Textures = new Dictionary<string, Texture>();
			// Stops before a trailing unpaired line; e.g. the lines tree, tree.png, shadow,
			// shadow.png give two textures, and a repeated key keeps the last texture loaded.
			for (int i = 0; i < tl.Length - 1; i += 2)
			{
				p.Textures[tl[i]] = GraphicsManager.CreateTexture(dir + "/" + tl[i + 1]);
			}

			p.ResourceAnimation = Utl.CreateXmlDocument(dir + "/animation.xml", false);
			p.ResourceData = Utl.CreateXmlDocument(dir + "/resource.xml", false);

			return p;
		}


		public ObstacleKind LoadObstacleKind(string dir)
		{
			ObstacleKindProprty property = LoadObstacleKindProperty(dir);
			if ( property == null ) return null;

			return ObstacleKind.CreateFromInitialize(property);
		}

		public ObstacleKindProprty LoadObstacleKindProperty(string dir)
		{
			ObstacleKindProprty p = new ObstacleKindProprty();

			// Same name/file pair format as for resources, combined with obstacle.xml instead of
			// resource.xml.
			string[] tl = FileManager.ReadAllLines(dir + "/texture.txt", Encoding.GetEncoding(932));
			p.Textures = new Dictionary<string, Texture>();
			for (int i = 0; i < tl.Length - 1; i += 2)
			{
				p.Textures[tl[i]] = GraphicsManager.CreateTexture(dir + "/" + tl[i + 1]);
			}

			p.ObstacleAnimation = Utl.CreateXmlDocument(dir + "/animation.xml",false);
			p.ObstacleData = Utl.CreateXmlDocument(dir + "/obstacle.xml",false);
			return p;
		}
	}
}
