/*
 * Describes a resource type. Its stats come from a resource XML document, and its animation comes
 * from a second document together with a texture dictionary. The type values 0 to 3 index the
 * resource names in ButtonState and the minimap's civ[9 + type].
 */
using System.Xml;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 資源の種類を表す。
	/// </summary>
	class ResourceKind
	{
		public string Name { get; private set; }

		public int rHP = 10;
		public int LengthX = 16, LengthY = 16;
		public int SelectedWidth;
		public int SelectedHeight;

		public int Size = 1;

		/// <summary>
		/// 0:魔力 1:酒 2:信仰 3:得点
		/// </summary>
		public sbyte type;

		public AnimationGroup Animation;

		/// <summary>
		/// 初期化設定ファイルから資源を生成します。
		/// </summary>
		/// <param name="Resource">初期化設定ファイル</param>
		public static ResourceKind CreateFromInitialize(MapMaterial.ResourceKindProprty Resource)
		{
			ResourceKind r = new ResourceKind();

			r.LoadResourceData(Resource.ResourceData.DocumentElement);

			XmlElement resourceAnimation = Resource.ResourceAnimation.DocumentElement;

			r.Animation = AnimationGroup.CreateFromXMLElement(resourceAnimation, Resource.Textures);

			return r;
		}

		private void LoadResourceData(XmlElement element)
		{
			// A root element not named Resource leaves every default in place.
			if ( element.LocalName != "Resource" ) return; // タグが違う

			for ( int i = 0; i < element.ChildNodes.Count; i++ )
			{
				XmlNode child = element.ChildNodes[i];

				string name = child.LocalName;
				// Each child is read as the text of its first node. Unknown names are ignored, and
				// numeric values go through Parse, which throws on malformed text.
				string value = child.ChildNodes.Item(0).Value;
				if ( name == "Name" ) this.Name = value;
				else if ( name == "Type" ) this.type = sbyte.Parse(value);
				else if ( name == "HP" ) this.rHP = int.Parse(value);
				else if ( name == "LengthX" ) this.LengthX = int.Parse(value);
				else if ( name == "LengthY" ) this.LengthY = int.Parse(value);
				else if ( name == "SelectedWidth" ) this.SelectedWidth = int.Parse(value);
				else if ( name == "SelectedHeight" ) this.SelectedHeight = int.Parse(value);
				else if ( name == "Size" ) this.Size = int.Parse(value);
			}
		}

	}
}
