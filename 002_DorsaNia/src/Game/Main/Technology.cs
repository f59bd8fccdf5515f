using System;
using System.Collections.Generic;
using System.Xml;

using umw;
using Collision2D;

using DorsaNia.Game;

namespace DorsaNia.Game.Main
{
	class Technology
    {
	    public int kind;			// 技術の種類(技術/ユニット/建物/弾)
	    public int ID;              // TimeLine を走りつつ、この技術の ID を持つユニットを生成したい
		public Scope TScope;
		public float percent;		// 開発率(%)

		public string Name = "";	// 技術の名前
		public string Load = "";	// ローディング画面に表示する文字列
		string HotKeyName_ = "";
		public string HotKeyName // ショートカットキー変換前の文字列
		{
			get { return HotKeyName_; }
			private set { HotKeyName_ = value; }
		} 
		public string Pre = "";
		public string Category = "";
		public string Tag;
        public int Age = 1;
        public String Building = "";
        public List<String> ETag = new List<String>();
		public int Button;			// どの位置に配置するボタンか
		bool IsFinished_;
		public bool IsFinished	// 開発済みか
		{
			get {	return IsFinished_;	}
			private set {	IsFinished_ = value;	}
		}
		bool IsBasic_;
		public bool IsBasic		// Basic(変更不可)か
		{
			get {	return IsBasic_;	}
			private set {	IsBasic_ = value;	}
		}
		public MakeValue mv = new MakeValue();	// コスト
		public List<string> Description = new List<string>();	// 開発完了時に表示するメッセージ

		public Technology()
		{
			IsFinished = false;
			IsBasic = false;
		}

		/// <summary> 開発を進め、完了したときに true を返します </summary>
		public bool Update(Civilization c)
		{
			// Once finished, this keeps returning true on every later call, because percent stays
			// at or above 100.
			percent += mv.Speed * GameSetting.WorkSpeed;
			if(percent >= 100)
			{
				percent = 100;
				IsFinished = true;
				return true;
			}
			return false;
		}
		
		public void SetScope(Civilization c)
		{
			TScope = Scope.Create();
			TScope.SetVariable("Tec", c.NowTec);
			TScope.SetVariable("make", mv);
			TScope.SetVariable("BuildingCategories", c.BuildingCategories);
			TScope.SetVariable("UnitCategories", c.UnitCategories);
			TScope.SetVariable("BulletCategories", c.BulletCategories);
		}
		public void TStatusUpdate(Civilization c)
		{
			c.TCode.Execute(TScope);
		}

		// ---------------------------
		// 以下、 XML 解析のメソッド群
		// ---------------------------

		/// <summary> XML から Technology の配列を読み取ります </summary> 
		static public Technology[] CreateFromXMLDocument(XmlDocument doc)
		{
			// A null document gives an empty array, but a malformed one gives null, so callers
			// must handle both.
			if(doc == null)
			{
				Technology[] tech = new Technology[0];
				return tech;
			}

			XmlElement root = doc.DocumentElement;
			// The array has one slot per child node, comments included. Any node that is not one
			// of the five element names makes the whole result null, not just that entry.
			Technology[] ts = new Technology[root.ChildNodes.Count];
			for(int i=0; i<ts.Length; i++)
			{
				XmlNode Child = root.ChildNodes[i];
				if(	Child.LocalName != "Technology" &&
					Child.LocalName != "Unit" &&
					Child.LocalName != "Build" &&
					Child.LocalName != "Bullet" &&
					Child.LocalName != "Advance" )
				{
					return null;
				}

				Technology t = new Technology();
				t.HotKeyName = "";

				// Kind codes are 0, 1, 2, 3 and 5, and Finish branches on these same values.
				if(Child.LocalName == "Technology")	{	t.kind = 0;	}
				if(Child.LocalName == "Unit")		{	t.kind = 1;	}
				if(Child.LocalName == "Build")		{	t.kind = 2;	}
				if(Child.LocalName == "Bullet")		{	t.kind = 3;	}
				if(Child.LocalName == "Advance")	{	t.kind = 5;	}
					
				for(int j=0; j<Child.ChildNodes.Count; j++)
				{
					XmlNode ChildChild = Child.ChildNodes[j];
					// Each parameter element must hold exactly one child node, its text. An empty
					// element or nested markup rejects the whole document.
					if(ChildChild.ChildNodes.Count != 1)	// 子要素には必ず一つのテキストが対応します
					{
						return null;
					}
					string Param = ChildChild.LocalName;
					String str = ChildChild.ChildNodes.Item(0).Value;

					if(Param == "Name")				{	t.Name = str;		continue;	}
					if(Param == "HotKeyName")		{	t.HotKeyName = str;		continue;	}
					if(Param == "Load")				{	t.Load = str;		continue;	}
					// int.Parse throws on non-integer text instead of returning null.
					if(Param == "Button")			{	t.Button = int.Parse(str);		continue;	}
					if(Param == "Pre")				{	t.Pre = str;		continue;	}
					if(Param == "Age")				{	t.Age = int.Parse(str);		continue;	}
					if(Param == "Building")			{	t.Building = str;		continue;	}
					if(Param == "ECategory")			{	t.Category = str;		continue;	}
					if(Param == "ETag")				{	t.ETag.Add(str);		continue;	}
					if(Param == "Tag")				{	t.Tag = str;		continue;	}
					if(Param == "MadeTime")			{
						float SecondTime = ChildChild.GetTextAsFloat();
						t.mv.SetMakingTime(SecondTime);		continue;
					}
					if(Param == "Description")		{	t.Description.Add(str);		continue;	}
					if(Param == "Basic")
					{
						// Any nonzero integer counts as true.
						if(int.Parse(str) == 0)	{	t.IsBasic = false;	}
						else					{	t.IsBasic = true;	}
						continue;
					}

					// Cost0 to Cost3 fill mv.Cost[0..3]. Any other unknown name falls through and
					// is ignored.
					for(int k=0; k<4; k++)
					{
						if(Param == "Cost" + k.ToString())	{	t.mv.Cost[k] = int.Parse(str);	}
					}
				}
				ts[i] = t;
			}
			return ts;
		}

		/// <summary> 技術が開発された時の処理 </summary> 
		public void Finish(GameMain g, Civilization c)
		{
			IsFinished = true;
			percent = 100;

			// A category whose Name equals Category and whose Tag is also in ETag is updated more
			// than once.
			if(kind == 0)	// 技術
			{
				c.NowTec.Namae = Name;	// 文明名変更
				foreach(KeyValuePair<String, UnitCategory> kvp in c.UnitCategories)
				{
					UnitCategory uc = kvp.Value;
					if(uc.Name == Category)	{	uc.TCStatusUpdate(g, c);	}
					foreach(String TTag in ETag)
					{
						if(uc.Tag == TTag)	{	uc.TCStatusUpdate(g, c);	}
					}
				}
				foreach(KeyValuePair<String, BuildingCategory> kvp in c.BuildingCategories)
				{
					if(kvp.Value.Name == Category)	{	kvp.Value.TStatusUpdate(g, c);	}
					foreach(String TTag in ETag)
					{
						if(kvp.Value.Tag == TTag)	{	kvp.Value.TStatusUpdate(g, c);	}
					}
				}
				foreach(Technology t in c.Technologys)
				{
					if(t.Name == Category)	{	t.TStatusUpdate(c);	}
					foreach(String TTag in ETag)
					{
						if(t.Tag == TTag)	{	t.TStatusUpdate(c);	}
					}
				}
				foreach(KeyValuePair<String, BulletCategory> kvp in c.BulletCategories)
				{
					if(kvp.Value.Name == Category)	{	kvp.Value.TStatusUpdate(g, c);	}
					foreach(String TTag in ETag)
					{
						if(kvp.Value.Tag == TTag)	{	kvp.Value.TStatusUpdate(g, c);	}
					}
				}
				// CheckTec is skipped only for items finished at time 0 while still in age 1.
				if(g.Time != 0 || c.Age != 1)
				{
					c.CheckTec(g); //技術表用
				}
			}
			else if(kind == 1)	// ユニット
			{
				foreach(KeyValuePair<String, UnitCategory> kvp in c.UnitCategories)
				{
					UnitCategory uc = kvp.Value;
					if(uc.Name == Category)
					{
						// Rank stops at the last index of Kinds, so finishing again at the top
						// rank changes nothing.
						uc.rank++;
						if(uc.Kinds.Count <= uc.rank)
						{
							uc.rank--;
						}
						//技術が変化したら、変化させる
						foreach(Unit u in g.m_UnitManager.Units)
						{
							if(c.pnum == u.pnum && u.SpellTime <= 0)
							{
								Ability.Disable(u);
								if(u.Category == uc)
								{
									// Copy may overwrite HP. The saved value is put back only for
									// units whose DeathTime is above 0.
									float sHP = u.HP;

									g.m_UnitManager.Copy(u, uc.Kinds[uc.rank]);
									if(u.DeathTime > 0)
									{
										u.HP = sHP;
									}
								}
							}
						}
						//アビリティークール解除問題
						//ランクが上がってたら
						if(1 <= uc.rank)	{
							// Charge carries over in proportion. Old 30 of 60 with a new max of 90
							// gives 45. If the old max is 0, the new kind starts fully charged.
							if(uc.Kinds[uc.rank-1].spell.ChargeTimeMAX != 0)
								{uc.GetKind().spell.ChargeTime =
									uc.GetKind().spell.ChargeTimeMAX
									* uc.Kinds[uc.rank-1].spell.ChargeTime
									/ uc.Kinds[uc.rank-1].spell.ChargeTimeMAX;
								uc.Kinds[uc.rank-1].spell.ChargeTime = 0;
							}
							else	{uc.GetKind().spell.ChargeTime
									= uc.GetKind().spell.ChargeTimeMAX;}
							if(uc.Kinds[uc.rank-1].spell.CoolTime != 0)
								{uc.GetKind().spell.CoolTime =
										uc.Kinds[uc.rank-1].spell.CoolTime;}
						}
						if(g.Time != 0 || c.Age != 1)
						{
							c.CheckTec(g); //技術表用
						}
						break;
					}
				}
			}
			else if(kind == 2)	// 建物
			{
				foreach(KeyValuePair<String, BuildingCategory> kvp in c.BuildingCategories)
				{
					if(kvp.Value.Name == Category)
					{
						kvp.Value.rank++;
						if(kvp.Value.Kinds.Count <= kvp.Value.rank)
						{
							kvp.Value.rank--;
						}
						//技術が変化したら、変化させる
						foreach(Building b in g.m_BuildingManager.Buildings)
						{
							if(c.pnum == b.pnum && b.SpellTime <= 0)
							{
								if(b.Category == kvp.Value)
								{
									float sHP = b.HP;

									g.m_BuildingManager.Copy(b, kvp.Value.Kinds[kvp.Value.rank]);
									if(b.DeathTime != 0)
									{
										b.HP = sHP;
									}
								}
							}
						}

						if(g.Time != 0 || c.Age != 1)
						{
							c.CheckTec(g); //技術表用
						}
						break;
					}
				}
			}
			else if(this.kind == 3)	// 弾丸
			{
				foreach(KeyValuePair<String, BulletCategory> kvp in c.BulletCategories)
				{
					if(kvp.Value.Name == Category)
					{
						kvp.Value.rank++;
						if(kvp.Value.Kinds.Count <= kvp.Value.rank)
						{
							kvp.Value.rank--;
						}
						if(g.Time != 0 || c.Age != 1)
						{
							c.CheckTec(g); //技術表用
						}
						break;
					}
				}
			}
			else if(this.kind == 5)	// 時代と移行
			{
				c.Age++;
				c.CheckTec(g);
			}

			if(this.Building == "間欠泉")
			{
				Building[] Buildings = g.m_BuildingManager.GetBuildings
										(b => b.pnum == c.pnum 
										 && b.Category.Name=="間欠泉"
										 && b.IsCompleted());
				UnitCategory uc = c.UnitCategories["ゾンビフェアリー"];
				foreach(Building group in Buildings)
				{
					float x = 0f;
					float y = 0f;
					// Team is a bit flag: team 1 gives 1, team 2 gives 2, team 3 gives 4.
					Team team = (Team)(int)Math.Pow(2, c.team-1);	// team is 1-origin in this file.
					// Population is checked before each spawn, so spawning stops at the cap.
					if(c.pop >= c.maxpop)	{	break; }

					if(Utls.GetUnitGetOutPosition(group,
											ref x, ref y, uc.Radius,
											group.UnitSpace, g.map, g.map.MapSize,
											team))
					{
						Unit units = g.m_UnitManager.AddUnit(x, y, c.pnum, uc);

						//そのまま集合！
						Event.GatherAction(group, units, g.Civilizations);
					}
				}
			}
			// Score is added for every finished item, whatever its kind.
			c.AddCreateScore(mv);
		}
	}
}
