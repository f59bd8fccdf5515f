/*
 * Describes one bullet type: name, damage values in v, size, who it may hit, color, spell and
 * animation. CreateFromData builds a kind from XML bullet data. It first merges every Inheritance
 * parent into the same object, then applies this bullet's own fields, so its own values override
 * inherited ones. SetScope must run before TStatusUpdate, which runs the civilization's script
 * against that scope.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using umw;

namespace DorsaNia.Game.Main
{
	public class BulletKind
	{
		/// <summary>
		/// true: ally, too.
		/// </summary>
		public bool Toally;
		public string Name = String.Empty;
		public string bulletname;
		public BulletCategory bullet;
		public BulletKindValue v = new BulletKindValue();
		public bool Ground = false;
		public bool HalfHeight = false;
		public float Radius = 7;
		public float LengthX = 6;
		public float LengthY = 6;
		public int Again = 1;
		/// <summary>
		/// true : only enemy(default)
		/// </summary>
		public bool Toenemy = true;
		public BulletCategory category;
		/// <summary>
		/// 基本的には作った人本人か特殊な条件でしか使わないので書く必要なし
		/// メッシュごとの色を変えるのを可能にする
		/// </summary>
		public Color BulletColor = Color.White;
		public Ability spell;
		public AnimationGroup Animation;
		internal Scope TScope;

		//スクリプト用のScopeをセットする
		public void SetScope(Civilization c)
		{
			// A fresh scope replaces any earlier one. The script can change the stats in v through
			// "obj" and reads the current tec and bullet categories.
			this.TScope = Scope.Create();
			this.TScope.SetVariable("Tec", c.NowTec);
			this.TScope.SetVariable("obj", this.v);
			this.TScope.SetVariable("BulletCategories", c.BulletCategories);
		}
		public void TStatusUpdate(Civilization c)
		{
			c.TCode.Execute(this.TScope);
		}
		
		/// <summary>
		/// kind gathers inherited values and is changed in place. A parent name is looked up in
		/// bullets first and in the common dictionary second; a bullet's own name is only looked up
		/// in the common one. The exception comes only if kind is still null after a lookup fails,
		/// so an unknown name after a found parent is ignored.
		/// </summary>
		internal static BulletKind CreateFromData(BulletKind kind, Dictionary<string, CivilizationData.BulletKindData> bullets, string name, CivilizationData civ_data)
		{
			var data = bullets[name];

			var doc = civ_data.Replace(data.BulletData);

			foreach (var e in doc.DocumentElement.GetElements("Inheritance"))
			{
				var text = e.GetText();

				if (text != name && bullets.ContainsKey(text))
					kind = CreateFromData(kind, bullets, text, civ_data);
				else if (CommonResource.GetBulletDictionary().ContainsKey(text))
					kind = CreateFromData(kind, CommonResource.GetBulletDictionary(), text, civ_data);

				if (kind == null)
					throw new Exception("Not found BulletKind.Inheritance : " + text);
			}

			if (kind == null)
				kind = new BulletKind();

			// An inherited spell is kept unless this bullet has its own AbilityData; in that case
			// the spell is rebuilt from that data.
			if (kind.spell != null && data.AbilityData != null)
				kind.spell = null;
			if (kind.spell == null)
				kind.spell = Ability.CreateFromInitialize(data.AbilityData);

			// This runs after inheritance, so tags written here overwrite inherited values. A tag
			// that is missing keeps the inherited value.
			kind.LoadBulletData(doc.DocumentElement);

			// Its own animation replaces the inherited one; otherwise the inherited animation is
			// kept and given this bullet's textures.
			if (data.BulletAnimation != null)
			{
				kind.Animation = null;
				XmlDocument doc2 = data.BulletAnimation;
				System.Xml.XmlElement element = doc2.DocumentElement;
				kind.Animation = AnimationGroup.CreateFromXMLElement(element, data.Textures);
			}
			else if (kind.Animation != null)
				kind.Animation.SwapTexture(data.Textures);
			
			return kind;
		}

		/// <summary>
		/// Reads only a root named Bullet. The text of each child element is its first child node's
		/// value, or null if it has none. Unknown tags are ignored, and a repeated tag keeps its
		/// last value.
		/// </summary>
		private void LoadBulletData(XmlElement element)
		{
			if (element.LocalName != "Bullet")
				return;

			for (int j = 0; j < element.ChildNodes.Count; j++)
			{
				var data = element.ChildNodes[j];
				var localname = data.LocalName;
				// Float fields are parsed with GameSetting.nfi; integer fields use the default
				// parse.
				var text = data.ChildNodes.Count > 0 ? data.ChildNodes.Item(0).Value : null;


				switch (localname)
				{
					case "Name":
						this.Name = text;
						break;
					// ATK and BATK are two names for the same field.
					case "ATK":
						this.v.BATK = Int32.Parse(text);
						break;
					case "BATK":
						this.v.BATK = Int32.Parse(text);
						break;
					case "Speed":
						this.v.Speed = ((float)Double.Parse(text, GameSetting.nfi)) * 1.0666667f;
						break;
					case "G":
						this.v.g = ((float)Double.Parse(text, GameSetting.nfi));
						break;
					case "Time":
						this.v.LastingTime = Int32.Parse(text);
						break;
					case "Type":
						this.v.Type = Int32.Parse(text);
						break;
					case "Again":
						this.Again = Int32.Parse(text);
						break;
					case "Toally":
						// Any nonzero number counts as true.
						if (Int32.Parse(text) == 0)
							this.Toally = false;
						else
							this.Toally = true;
						break;
					case "Toenemy":
						if (Int32.Parse(text) == 0)
							this.Toenemy = false;
						else
							this.Toenemy = true;
						break;
					case "Ground":
						if (Int32.Parse(text) == 0)
							this.Ground = false;
						else
							this.Ground = true;
						break;
					case "Bullet":
						this.bulletname = text;
						break;
					case "BonusName":
						// A name is added with damage 0; a later BonusDamage sets it.
						this.v.bonus.name.Add(text);
						this.v.bonus.damage.Add(0);
						break;
					case "BonusDamage":
						// Writes the damage of the most recently added name, so it must come after
						// a BonusName.
						this.v.bonus.damage[this.v.bonus.name.Count - 1] = (float)Double.Parse(text, GameSetting.nfi);
						break;
					case "AreaRadius":
						this.v.AreaRadius = (float)Double.Parse(text, GameSetting.nfi);
						break;
					case "AreaDamage":
						this.v.AreaDamage = (float)Double.Parse(text, GameSetting.nfi);
						break;
					case "StatusEffectTime":
						this.v.StatusEffectTime = Int32.Parse(text);
						break;
					case "BulletColor":
						// Takes "R,G,B" bytes and scales them to 0–1, e.g. "255,51,0" gives 1,
						// 0.2, 0. Alpha is left as it was.
						var str = text.Split(',');
						this.BulletColor.R = Byte.Parse(str[0]) / 255F;
						this.BulletColor.G = Byte.Parse(str[1]) / 255F;
						this.BulletColor.B = Byte.Parse(str[2]) / 255F;
						break;
					case "HalfHeight":
						// The tag's presence alone sets this; its text is ignored.
						this.HalfHeight = true;
						break;
				}
			}
		}
	}
}
