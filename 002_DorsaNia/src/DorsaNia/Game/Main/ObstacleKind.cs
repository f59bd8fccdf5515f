/*
 * Describes one obstacle type built from loaded property data. Size and selection fields come from
 * the Obstacle XML root, and an animation group is built from the animation XML and the kind's
 * textures. An optional shadow texture is looked up by name.
 */
using System.Xml;
using umw;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 障害物の種類を表す。
	/// </summary>
	class ObstacleKind
	{
		public string Name { get; private set; }

		public int rHP = 10;
		public int LengthX = 16, LengthY = 16;
		public int SelectedWidth;
		public int SelectedHeight;

		public int Size = 1;

		public sbyte type;

		public AnimationGroup Animation;

		public string ShadowTextureName = string.Empty;

		public Texture ShadowTexture;

		public int ShadowOffsetX, ShadowOffsetY;

		/// <summary>
		/// 初期化設定ファイルから障害物を生成します。
		/// </summary>
		/// <param name="Obstacle">初期化設定ファイル</param>
		public static ObstacleKind CreateFromInitialize(MapMaterial.ObstacleKindProprty Obstacle)
		{
			ObstacleKind r = new ObstacleKind();

			r.LoadObstacleData(Obstacle.ObstacleData.DocumentElement);

			XmlElement resourceAnimation = Obstacle.ObstacleAnimation.DocumentElement;

			r.Animation = AnimationGroup.CreateFromXMLElement(resourceAnimation, Obstacle.Textures);

			// The shadow stays null when its name is empty or missing from the texture dictionary;
			// Obstacle then skips the second layer.
			if ( r.ShadowTextureName != string.Empty && Obstacle.Textures.ContainsKey(r.ShadowTextureName) )
				r.ShadowTexture = Obstacle.Textures[r.ShadowTextureName];

			return r;
		}

		private void LoadObstacleData(XmlElement element)
		{
			// A root with another tag leaves every field at its default.
			if ( element.LocalName != "Obstacle" ) return; // タグが違う

			this.ShadowTextureName = element.GetText("ShadowTextureName");
			this.ShadowOffsetX = element.GetTextAsInt("ShadowOffsetX");
			this.ShadowOffsetY = element.GetTextAsInt("ShadowOffsetY");

			for ( int i = 0; i < element.ChildNodes.Count; i++ )
			{
				XmlNode child = element.ChildNodes[i];

				string name = child.LocalName;
				// Each child's value is taken from its first child node, and numeric tags go
				// through int.Parse; tags not listed here are ignored.
				string value = child.ChildNodes.Item(0).Value;
				if ( name == "Name" ) this.Name = value;
				else if ( name == "LengthX" ) this.LengthX = int.Parse(value);
				else if ( name == "LengthY" ) this.LengthY = int.Parse(value);
				else if ( name == "SelectedWidth" ) this.SelectedWidth = int.Parse(value);
				else if ( name == "SelectedHeight" ) this.SelectedHeight = int.Parse(value);
				else if ( name == "Size" ) this.Size = int.Parse(value);
			}
		}

	}
}
