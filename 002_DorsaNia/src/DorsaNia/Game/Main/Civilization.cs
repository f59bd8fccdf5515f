/*
 * Holds one player's civilization: resources, score, selection, population counts and the kind,
 * category, bullet and technology tables built from its initialization data. CreateFromInitialize
 * builds the kinds first, merges common and civilization-specific category documents, links each
 * kind to the category listing its name, resolves bullet references by name, and merges
 * technologies after dropping forbidden ones. During play, Update drops selections the player can
 * no longer see and refreshes building categories, while Draw and DrawMiniMap render the gather
 * arrow, order markers, selection marks and life gauges. The score and population methods keep
 * running counters.
 */
namespace DorsaNia.Game.Main
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using umw;
    using System.Xml;
    using DorsaNia.Game.User;

    /// <summary>Civilizationクラス</summary>
    public class Civilization
    {
        /// <summary>プレイヤー番号を取得します</summary>
        public int pnum { get; private set; }

        /// <summary>表示している建物の中で最初に作成された家を表示します</summary>
        public Building FirstHomeCenter;

		/// <summary>視野出力の名称</summary>
		internal string PlayerName = "";
		/// <summary>名称</summary>
		internal string Name = "";
		/// <summary>視野レベル</summary>
		public int SightLV = 1;

		/// <summary>資源</summary>
		public int[] RS = new int[4];

        /// <summary>内部スコア</summary>
        private int internalScore;

        /// <summary>ミニマップに全ての敵ユニットを表示するか</summary>
        public bool DrawAllEnemyUnitsOnMinimap;
        /// <summary>ミニマップの緊急表示を行うか</summary>
        public bool DoDrawsMinimapEmegency;

        /// <summary>1034リプレイ解析・追加 スコアを返します。</summary>
        public int Score
        {
            // Adds a twentieth of each of the first three resource stocks, each divided separately
            // with integer division, to the accumulated internal score; RS[3] is not counted.
            // Example: internalScore 100 with RS {400, 39, 60, ...} gives 100 + 20 + 1 + 3 = 124.
            get
            {//資源保有で１／２０
                return internalScore + RS[0] / 20
                    + RS[1] / 20 + RS[2] / 20;
            }
        }

        /// <summary>1034リプレイ解析・追加 スコアをカウントします。</summary>
        public void AddUnitBreakScore(MakeValue mv)
        {
            // Each of the four cost entries is cast to int and then divided by 8 on its own, so
            // truncation happens per entry: costs {100, 50, 7, 0} add 12 + 6 + 0 + 0 = 18.
            internalScore += (int)mv.Cost[0] / 8;
            internalScore += (int)mv.Cost[1] / 8;
            internalScore += (int)mv.Cost[2] / 8;
            internalScore += (int)mv.Cost[3] / 8;
        }
        /// <summary>1034リプレイ解析・追加 スコアをカウントします。</summary>
        public void AddBuildingBreakScore(MakeValue mv)
        {
            // Destroyed buildings score half of each of the four cost entries, truncated per
            // entry: costs {100, 51, 0, 3} add 50 + 25 + 0 + 1 = 76.
            internalScore += (int)mv.Cost[0] / 2;
            internalScore += (int)mv.Cost[1] / 2;
            internalScore += (int)mv.Cost[2] / 2;
            internalScore += (int)mv.Cost[3] / 2;
        }

        /// <summary>1034リプレイ解析・追加 スコアをカウントします。</summary>
        public void AddCreateScore(MakeValue mv)
        {
            // Only the first three cost entries count here, at a tenth each; costs {150, 35, 9,
            // ...} add 15 + 3 + 0 = 18.
            internalScore += (int)mv.Cost[0] / 10;
            internalScore += (int)mv.Cost[1] / 10;
            internalScore += (int)mv.Cost[2] / 10;
        }

        /// <summary>1034リプレイ解析・追加 スコアをカウントします。</summary>
        public void RemoveCreateScore(MakeValue mv)
        {
            // Subtracts the same three truncated tenths that AddCreateScore adds, so for an
            // unchanged MakeValue the two calls cancel exactly.
            internalScore -= (int)mv.Cost[0] / 10;
            internalScore -= (int)mv.Cost[1] / 10;
            internalScore -= (int)mv.Cost[2] / 10;
        }

		/// <summary>最初に選択しているユニットを取得します。</summary>
		internal Unit[] SUnit = new Unit[40];
		/// <summary>選択しているユニットの数</summary>
		internal int SUnitCount = 0;
		/// <summary>選択している建物（複数可能)</summary>
		internal List<Building> SelectedBuildings = new List<Building>();
		/// <summary>最初に選択している建物を取得します。</summary>
		internal Building SBuilding { get { return SelectedBuildings.Count == 0 ? null : SelectedBuildings[0]; } }
		/// <summary>選択している資源</summary>
		internal Resource SResource;
		/// <summary>新規建造建物</summary>
		internal BuildingCategory SNewBuilding;

        /// <summary>壁フラグ</summary>
		internal bool wall;

        /// <summary>プレイヤー名とチームを連結した文字列を取得します</summary>
        public string PlayerNameAndTeam { get { return this.PlayerName + "(チーム" + this.team.ToString() + ")"; } }

        /// <summary>チーム番号を取得します。値が0の場合は存在しないチームを参照しています。</summary>
        internal int team;

        /// <summary>このオブジェクトが敵陣に居るかを示す真偽値です</summary>
        internal bool isInEnemysHome;

		/// <summary>ユニット種類</summary>
		internal UnitKind[] UnitKinds;
		/// <summary>ユニット大分類</summary>
		internal Dictionary<string, UnitCategory> UnitCategories;
		/// <summary>建物種類</summary>
		internal BuildingKind[] BuildingKinds;
		/// <summary>建物大分類</summary>
		internal Dictionary<string, BuildingCategory> BuildingCategories;
		/// <summary>弾の種類</summary>
		internal BulletKind[] BulletKinds;
		/// <summary>弾の大分類</summary>
		internal Dictionary<string, BulletCategory> BulletCategories;

		/// <summary>直前宣言のスキル名</summary>
		internal string SpellName = string.Empty;
		/// <summary>宣言スキル、拠点作成、建物設置を選択中です.新規</summary>
		internal int SelectAction = -1;

		/// <summary>損傷しているユニットリスト 現在未使用</summary>
		internal List<Unit> sukimalist = new List<Unit>(new Unit[40]);
		/// <summary>視野外アイコン</summary>
		internal PointMessage point = new PointMessage();

		/// <summary>現在の時代</summary>
		internal int Age = 1;

		/// <summary>現在のテクノロジー</summary>
		public NowTecnology NowTec = new NowTecnology();

		/// <summary>拠点のアイコン</summary>
		internal Texture[] Site = new Texture[4];

		/// <summary>カーソルの画像</summary>
		private Texture[] cursors = new Texture[6];

		/// <summary>攻撃ユニットが集結する場所を可視化する矢印</summary>
		internal UIObj gather = new UIObj(0, 0, 6);

		/// <summary>Civilization Technology Code 文明の科学コード</summary>
		internal Code TCode;

		/// <summary>ルール。JUDGE_ 抽象</summary>
		internal Rule Rule;
		/// <summary>ルールの状態を取得する</summary>
		internal Rule.State State;
		/// <summary>1031仕様検討 AIを取得する</summary>
		internal ComAI AI;

		/// <summary>文明が持つテクノロジー群</summary>
		internal Technology[] Technologys;

		internal ButtonEventManager mBEM;

		public bool IsLivingDead;
		//戦況表示 戦闘密度管理
		public int KillUnitsCount = 0;
		public int KillBuildingsCount = 0;

		/// <summary>現在保有している兵の数</summary>
		internal int pop;
		/// <summary>兵の上限</summary>
		internal int maxpop;
		/// <summary>兵の上限 データ値</summary>
		internal int maxpopondata;

		/// <summary>村人・攻撃兵の人数</summary>
		internal int villager, attacker;

		/// <summary>ターゲットオブジェクト</summary>
		internal GameObj TargetObj;

		/// <summary>クリック時間</summary>
		public int ClickTime = 0;

		/// <summary>アニメーション</summary>
		public AnimationGroup[] Animations;

		/// <summary>ユニットを選択しているかを取得します</summary>
		public bool DidSelectUnits()
		{
			// Only slot 0 of SUnit is examined; the unit there must be non-null and alive for this
			// to return true.
			return SUnit[0] != null && SUnit[0].Alives();
		}

		/// <summary>自分のユニットを選択しているかを取得します</summary>
		public bool DidSelectMyUnits()
		{
			// Compares only the first selected unit's owner with this civilization's pnum; unlike
			// DidSelectUnits it does not test whether that unit is alive.
			return SUnit[0] != null && SUnit[0].pnum == pnum;
		}

		/// <summary>条件に合う建物大分類を取得します</summary>
		public BuildingCategory[] GetBuildingCategories(Func<BuildingCategory, bool> match)
		{
			// Null entries are skipped before the predicate runs, so match never receives null;
			// the result is a new array in the dictionary's enumeration order.
			return BuildingCategories.Values.Where(a => a != null && match(a)).ToArray();
		}

		/// <summary>条件に合うユニット大分類を取得します</summary>
		public UnitCategory[] GetUnitCategories(Func<UnitCategory, bool> match)
		{
			// Same filtering as GetBuildingCategories, applied to the unit category table.
			return UnitCategories.Values.Where(a => a != null && match(a)).ToArray();
		}

		/// <summary>この文明の建物とユニットを全て破壊します</summary>
		internal void Suicied(GameMain gameMain)
		{
			// Buildings are destroyed before units; each object is picked out by matching its pnum
			// against this civilization's.
			foreach (Building b in gameMain.m_BuildingManager.Buildings.Where(a => a.pnum == pnum))
			{
				b.Die();
			}
			foreach (Unit u in gameMain.m_UnitManager.Units.Where(a => a.pnum == pnum))
			{
				u.Die();
			}
		}

        /// <summary>初期化データから文明オブジェクトを生成します。</summary>
        /// <param name="n">プレイヤー番号</param>
		internal static Civilization CreateFromInitialize(int n,
            CivilizationData init_civ, GameMain g, ScnGame G)
		{
			// A missing initialization record yields null rather than an exception, so callers
			// must handle an absent civilization.
			if (init_civ == null) return null;
            Civilization c = new Civilization();

            /* プレイヤー番号を設定 */
            c.pnum = n;

            /* 名称を設定 */
			c.Name = init_civ.LoadName;

			/* ユニットの種類を生成 */
			c.UnitKinds = new UnitKind[init_civ.UnitKindDatas.Count];
			// Running index that fills UnitKinds in the enumeration order of UnitKindDatas; the
			// same counter is reset and reused for buildings and technologies below.
			int i = 0;
			c.UnitKinds = new UnitKind[init_civ.UnitKindDatas.Count];
			foreach (KeyValuePair<string, CivilizationData.UnitKindData> kind in init_civ.UnitKindDatas)
			{
				c.UnitKinds[i] = UnitKind.CreateFromData(null, init_civ.UnitKindDatas, kind.Key, init_civ);
				i++;
			}
			int j, k;
			UnitCategory UC;
            /* ユニット大分類を生成 */
            Dictionary<string, UnitCategory> ucs1 =
                Main.UnitCategory.CreateFromXMLDocument(init_civ.UnitCategoryDataCommon, null);

			// The common category document is read first and passed in as the base for the
			// civilization-specific document; the dictionary returned by this second call becomes
			// the civilization's table.
			Dictionary<string, UnitCategory> ucs = Main.UnitCategory.CreateFromXMLDocument(init_civ.UnitCategoryData, ucs1);
			c.UnitCategories = ucs;

			// For every name a category lists, the first non-spell kind with that name is appended
			// to the category's Kinds and given the category as its back-reference. Names with no
			// match are skipped, spell kinds are never attached, and a kind listed by two
			// categories ends up pointing at whichever category is enumerated later.
			foreach (KeyValuePair<string, UnitCategory> kind in c.UnitCategories)
			{
				UC = kind.Value;
				for (j = 0; j < UC.Kindname.Count; j++)
				{//Check
					for (k = 0; k < c.UnitKinds.Length; k++)
					{
						if (UC.Kindname[j] == c.UnitKinds[k].Name && c.UnitKinds[k].IsSpell == false)
						{
							UC.Kinds.Add(c.UnitKinds[k]);
							c.UnitKinds[k].category = UC;
							break;
						}
					}

				}
			}

			// SetScope is called only after all unit category links exist.
			for (j = 0; j < c.UnitKinds.Length; j++)
			{//Check
				c.UnitKinds[j].SetScope(c);
			}


			/* 建物の種類を生成 */
			c.BuildingKinds = new BuildingKind[init_civ.BuildingKindDatas.Count];
			i = 0;
			foreach (KeyValuePair<string, CivilizationData.BuildingKindData> kind in init_civ.BuildingKindDatas)
			{
				c.BuildingKinds[i] = BuildingKind.CreateFromData(null, init_civ.BuildingKindDatas, kind.Key, init_civ);
				i++;
			}

            /* 建物大分類を生成 */
            Dictionary<string, BuildingCategory> bcs1 =
                Main.BuildingCategory.CreateFromXMLDocument(init_civ.BuildingCategoryDataCommon, null);

			Dictionary<string, BuildingCategory> bcs = Main.BuildingCategory.CreateFromXMLDocument(init_civ.BuildingCategoryData, bcs1);
			c.BuildingCategories = bcs;
			// Same name matching as for units, except that spell status is not checked for
			// buildings.
			foreach (KeyValuePair<string, BuildingCategory> kind in c.BuildingCategories)
			{
				for (i = 0; i < kind.Value.Kindname.Count; i++)
				{
					for (j = 0; j < c.BuildingKinds.Length; j++)
					{
                        if (kind.Value.Kindname[i] == c.BuildingKinds[j].Name)
                        {
                            kind.Value.Kinds.Add(c.BuildingKinds[j]);
                            c.BuildingKinds[j].category = kind.Value;
                            break;
                        }
                    }
                }
            }
			// Unlike unit kinds, every building kind must belong to a category; the first one left
			// without one aborts construction with an exception naming the kind and the
			// civilization.
			for (i = 0; i < c.BuildingKinds.Length; i++)
			{
				if (c.BuildingKinds[i].category == null)
				{
                    throw new Exception("Not found BuildingCategory : "
                        + c.BuildingKinds[i].Name + " in " + c.Name);
				}
			}



			for (j = 0; j < c.BuildingKinds.Length; j++)
			{//Check
				c.BuildingKinds[j].SetScope(c);
			}

			/* 弾の種類を生成 */
			c.BulletKinds = new BulletKind[init_civ.BulletKindDatas.Count];
			i = 0;
			foreach (KeyValuePair<string, CivilizationData.BulletKindData> kind in init_civ.BulletKindDatas)
			{
				c.BulletKinds[i] = BulletKind.CreateFromData(null, init_civ.BulletKindDatas, kind.Key, init_civ);
				i++;
			}
            /* 弾の大分類を生成 */
            BulletCategory[] Bullet = BulletCategory.CreateFromXMLDocument(init_civ.BulletCategoryDataCommon);
            BulletCategory[] BC = BulletCategory.CreateFromXMLDocument(init_civ.BulletCategoryData);

            Dictionary<string, BulletCategory> bc_ = new Dictionary<string,BulletCategory>();

            // Common bullet categories go in first, keeping only the first of any duplicate name;
            // specific categories then add new names or replace the common entry of the same name.
            // Example: common {Arrow, Stone} and specific {Arrow} give Stone from the common set
            // and Arrow from the specific set.
            foreach (BulletCategory bullet in Bullet)
            {
                if (!bc_.ContainsKey(bullet.Name))
                {
                    bc_.Add(bullet.Name, bullet);
                }
            }
            foreach (BulletCategory bullet in BC)
            {
                if (!bc_.ContainsKey(bullet.Name))
                {
                    bc_.Add(bullet.Name, bullet);
                }else{
                    bc_[bullet.Name] = bullet;
                }
            }

            c.BulletCategories = bc_;

			// Links bullet kinds to bullet categories by name, with the same first-match-and-break
			// rule used for units and buildings.
			foreach (KeyValuePair<string, BulletCategory> BCk in c.BulletCategories)
			{
				for (j = 0; j < BCk.Value.Kindname.Count; j++)
				{
					for (k = 0; k < c.BulletKinds.Length; k++)
					{
						if (BCk.Value.Kindname[j] == c.BulletKinds[k].Name)
						{
							BCk.Value.Kinds.Add(c.BulletKinds[k]);
							c.BulletKinds[k].category = BCk.Value;
							break;
						}
					}
				}
			}
			// Every bullet kind must have found a category; otherwise construction stops with an
			// exception.
			for (k = 0; k < c.BulletKinds.Length; k++)
			{
				if (c.BulletKinds[k].category == null)
				{
                    throw new Exception("Not found BulletCategory : "+ c.BulletKinds[k].Name + " in " + c.Name);
				}
			}

			// Bullet kinds receive their scope only after the category check has passed.
			for (k = 0; k < c.BulletKinds.Length; k++)
			{
				c.BulletKinds[k].SetScope(c);
			}


			// Resolves each unit category's bullet name to a bullet category, stores it on the
			// category and copies it to every unit kind already attached to that category, then
			// clears the stored name.
			foreach (KeyValuePair<string, BulletCategory> BCk in c.BulletCategories)
			{
				foreach (KeyValuePair<string, UnitCategory> UC2 in c.UnitCategories)
				{
					UC = UC2.Value;
					if (BCk.Value.Name == UC.bulletname)
					{
						UC.bullet = BCk.Value;
						UC.bulletname = string.Empty;
						for (j = 0; j < UC.Kinds.Count; j++)
						{
							UC.Kinds[j].bullet = BCk.Value;
						}
					}
				}
			}

			// Runs after the category pass, so a unit kind that names its own bullet overrides the
			// bullet it inherited from its category.
			foreach (KeyValuePair<string, BulletCategory> BCk in c.BulletCategories)
			{
				for (j = 0; j < c.UnitKinds.Length; j++)
				{
					if (BCk.Value.Name == c.UnitKinds[j].bulletname)
					{
						c.UnitKinds[j].bullet = BCk.Value;
						c.UnitKinds[j].bulletname = string.Empty;
					}
				}
			}

			// Bullet kinds can themselves name a bullet category; matches are resolved the same
			// way and the name is cleared.
			foreach (KeyValuePair<string, BulletCategory> BCk in c.BulletCategories)
			{
				for (j = 0; j < c.BulletKinds.Length; j++)
				{

					if (BCk.Value.Name == c.BulletKinds[j].bulletname)
					{
						c.BulletKinds[j].bullet = BCk.Value;
						c.BulletKinds[j].bulletname = string.Empty;
					}
				}
			}

			// Building bullets are resolved only at category level; building kinds are not given a
			// bullet here.
			foreach (KeyValuePair<string, BulletCategory> BCk in c.BulletCategories)
			{
				foreach (KeyValuePair<string, BuildingCategory> BC2 in c.BuildingCategories)
				{
                    if (BCk.Value.Name == BC2.Value.bulletname)
                    {
                        BC2.Value.bullet = BCk.Value;
                        BC2.Value.bulletname = string.Empty;
                    }
				}
			}
			/* スペル */
			int Spell, Spell3;
			// For each kind whose spell is enabled, spell.uk is set to a different kind with the
			// same Name; with several duplicates the last one found wins, and with none uk is left
			// untouched.
			for (Spell = 0; Spell < c.UnitKinds.Length; Spell++)
			{
				if (c.UnitKinds[Spell].spell.enable)
				{

					for (Spell3 = 0; Spell3 < c.UnitKinds.Length; Spell3++)
					{
						if (c.UnitKinds[Spell].Name == c.UnitKinds[Spell3].Name && Spell != Spell3)
						{
							c.UnitKinds[Spell].spell.uk = c.UnitKinds[Spell3];
						}

					}
				}
			}
			/* テクノロジーを生成 */
			Technology[] Nova = Technology.CreateFromXMLDocument(init_civ.TecData);
			// Nova holds the civilization-specific technologies and Nova2 the common ones.
			Technology[] Nova2 = Technology.CreateFromXMLDocument(init_civ.TecDataCommon);

			Dictionary<string, Technology> asd = new Dictionary<string, Technology>();

            // A technology whose Name or Load appears in ForbiddenTec is dropped from both sets.
            // Common entries use Add, so two common technologies sharing a name throw an
            // ArgumentException; specific entries replace common ones of the same name.
            foreach (Technology item in Nova2)
            {
                if (!init_civ.ForbiddenTec.Contains(item.Name) && !init_civ.ForbiddenTec.Contains(item.Load))
                {
                    asd.Add(item.Name, item);
                }
            }
            foreach (Technology item in Nova)
            {
                if (!init_civ.ForbiddenTec.Contains(item.Name) && !init_civ.ForbiddenTec.Contains(item.Load))
                {
                    if (asd.ContainsKey(item.Name))
                    {
                        asd[item.Name] = item;
                    }
                    else
                    {
                        asd.Add(item.Name, item);
                    }
                }
            }

			i = 0;
			// Technologys is filled in the dictionary's enumeration order and only then scoped, so
			// SetScope runs on the final merged set.
			c.Technologys = new Technology[asd.Count];
			foreach (KeyValuePair<string, Technology> Tec in asd)
			{
				c.Technologys[i] = Tec.Value;
				i++;
			}

			for (i = 0; i < c.Technologys.Length; i++)
			{
				c.Technologys[i].SetScope(c);
			}
			// The rule object is constructed with the civilization and game before its rule data
			// is applied through SetPy.
			c.TCode = init_civ.TStatusData; ;
            c.Rule = new Rule(c, g);
            c.Rule.SetPy(init_civ.TRuleData);

            // AI is created only when AI data exists; otherwise it stays null and code using it
            // must check.
            if (init_civ.AIData != null)
            {
                c.AI = new ComAI(c, g);
                c.AI.SetScript(init_civ.AICommon, init_civ.AIData);
            }

			// Copies four site icons, so Sites must hold at least four entries.
			c.Site[0] = init_civ.Sites[0];
			c.Site[1] = init_civ.Sites[1];
			c.Site[2] = init_civ.Sites[2];
			c.Site[3] = init_civ.Sites[3];

            /* 矢印を生成 */
            FrameTexture ft = new FrameTexture(0, c, G);

            /* アニメーション */
            XmlElement doc;
            // Builds two animation groups from the first two CivilUIDatas; Draw passes 0 for the
            // gather arrow and 1 for order and gather-target markers, and times the arrow from
            // Animations[0].
            c.Animations = new AnimationGroup[2];
            for (int i1 = 0; i1 < 2; i1++)
            {
                doc = init_civ.CivilUIDatas[i1].CivilzationUIAnimation.DocumentElement;
                c.Animations[i1] = AnimationGroup.CreateFromXMLElement
                    (doc, init_civ.CivilUIDatas[i1].Textures);
            }

            //initilize cursor*********************
            c.cursors[0] = umw.GraphicsManager.CreateTexture("System/CursorAttack.png");
            // Cursor slots: 0 attack, 1 build, 2 station, and 3 to 5 chosen in Draw as 3 +
            // OrderGet.TargetType, so TargetType must lie between 0 and 2.
            c.cursors[1] = umw.GraphicsManager.CreateTexture("System/CursorBuild.png");
            c.cursors[2] = umw.GraphicsManager.CreateTexture("System/CursorIn.png");
            c.cursors[3] = umw.GraphicsManager.CreateTexture("System/CursorMagic.png");
            c.cursors[4] = umw.GraphicsManager.CreateTexture("System/CursorAlcohol.png");
            c.cursors[5] = umw.GraphicsManager.CreateTexture("System/CursorFaith.png");
            //*************************************

			return c;
		}

		/// <summary>
		/// Button descriptions are suppressed while an action is pending (SelectAction above zero)
		/// or a new building is being placed.
		/// </summary>
		public bool CanDrawButtonDescription()
		{
			if (SelectAction > 0) return false;
			if (SNewBuilding != null) return false;
			return true;
		}


		/// <summary>テクノロジーの整理</summary>
		internal void CheckTec(GameMain g)
		{
			// Auto-completes unfinished basic technologies whose Age is at most the current Age.
			// The building requirement is met when Building is empty or some built category has
			// that name; the inner loop then finishes the technology once Pre is empty or a
			// finished technology named Pre is found.
			foreach (Technology RCT in Technologys)
			{
				if (!RCT.IsFinished && RCT.IsBasic && RCT.Age <= Age)
				{
					foreach (KeyValuePair<string, BuildingCategory> BCs in BuildingCategories)
					{
						//建立(BC.name == Building.name)
						if (RCT.Building == string.Empty || ((BCs.Value.built) && (RCT.Building == BCs.Value.Name)))
						{
							foreach (Technology preTec in Technologys)
							{
								//先行テクノロジーが不要か、確立している場合発動
								if (RCT.Pre == string.Empty || (RCT.Pre == preTec.Name && preTec.IsFinished))
								{
									RCT.Finish(g, this);
									break;
								}
							}
							// Once one category satisfies the building requirement, no further
							// categories are examined, whether or not the technology was finished.
							break;
						}
					}
				}
			}
		}


		/// <summary>無償研究を行う</summary>
		internal void ExecuteAvailableResearchWithoutResource(GameMain main)
		{
			// Passes a predicate that accepts everything, so every eligible technology is
			// considered.
			ExecuteAvailableResearchWithoutResource(main, _ => true);
		}
		/// <summary>条件付き無償研究を行う</summary>
		internal void ExecuteAvailableResearchWithoutResource(GameMain main, Func<Technology, bool> predicate)
		{
			// The filter is lazy and reads Age on each element, so a change to Age during Finish
			// affects which later technologies pass. Kind 5 technologies are left to
			// ExecuteAgeResearchWithoutResource.
			foreach (Technology tech in Technologys.Where(t => !t.IsFinished && t.Age <= Age && predicate(t)))
			{
				if (tech.kind != 5)
				{
					// && binds tighter than ||, so pre is non-null when Pre is empty (any
					// technology then matches) or when some finished technology carries the name
					// Pre.
					var pre = Technologys.FirstOrDefault(tec => tech.Pre == string.Empty || tech.Pre == tec.Name && tec.IsFinished);
					if (pre != null) tech.Finish(main, this);
				}
			}
		}

		/// <summary>無償時代研究を行う</summary>
		/// <param name="main"></param>
		internal void ExecuteAgeResearchWithoutResource(GameMain main)
		{
			// Age is copied before the loop so the lazy filter keeps comparing against the value
			// at entry even if Age changes while technologies are finished.
			int currentage = Age;
			foreach (Technology tech in Technologys.Where(t => !t.IsFinished && t.Age <= currentage))
			{
				if (tech.kind == 5)
				{
					var pre = Technologys.FirstOrDefault(tec => tech.Pre == string.Empty || tech.Pre == tec.Name && tec.IsFinished);
					if (pre != null) tech.Finish(main, this);
				}
			}
		}


		/// <summary>文明のスペルを設定する</summary>
		internal void SpellSet(GameMain g)
		{
			// Initializes spell abilities for every unit kind and bullet kind; building kinds are
			// not included.
			for (int j = 0; j < UnitKinds.Length; j++)
			{//Check
				UnitKinds[j].spell.AbilityInit(g);
			}
			for (int j = 0; j < BulletKinds.Length; j++)
			{//Check
				BulletKinds[j].spell.AbilityInit(g);
			}
		}

		/// <summary>1034FOW修正　文明の更新時間制御/// </summary>
		internal void Update(Map m, ScnUI scnUI, DorsaNia.Game.User.UserBase user)
		{
			// Reset every update, so any code that wants all enemies on the minimap must set it
			// again after this call.
			DrawAllEnemyUnitsOnMinimap = false;

			// SightLV counts down by one per update; when it reaches 1 the whole minimap is
			// repainted as unexplored, one 2x2 square per map cell. Example: SightLV 3 repaints on
			// the second update after it was set.
			if (SightLV > 1)
			{
				SightLV--;
				//FOW修正
				if (SightLV == 1)
				{
					for (int i = 0; i < m.MapSize; i++)
					{
						for (int j = 0; j < m.MapSize; j++)
						{
							scnUI.MiniMapInfo.FillRectangle(new RectI(m[i, j].minimapx, m[i, j].minimapy,
								2, 2), Game.Main.MiniMap.Unexplored);
						}
					}
				}
			}

			// Drops the first selected unit when it belongs to another player and is out of this
			// player's sight; own units are never dropped here, and only slot 0 is tested.
			if (SUnit[0] != null && SUnit[0].pnum != pnum && !Utls.SeeObj(SUnit[0].MX, SUnit[0].MY, pnum, m))
			{
				SUnit[0] = null;
				SUnitCount--;
			}

			// Every selected building owned by someone else and no longer visible is removed from
			// the selection.
			SelectedBuildings.RemoveAll(b => b.pnum != pnum && !Utls.SeeBuilding(b, pnum, m));

			// Only a Unit target is cleared when out of sight; building or resource targets stay
			// set.
			if (TargetObj is Unit && !Utls.SeeObj(TargetObj.MX, TargetObj.MY, pnum, m)) TargetObj = null;

			foreach (KeyValuePair<string, BuildingCategory> k in BuildingCategories)
				k.Value.Update();
		}


		/// <summary>選択状態や命令の目標を描画します</summary>
		internal void Draw(int x, int y, int time, GameMain g, int usernum)
		{
			// Nothing is drawn while recording.
			if (g.G.IsRecording) return;
			if (SNewBuilding != null) SNewBuilding.NewBuildDraw(x, y, time, pnum, g);
			int X, Y, Priority;

			// ClickTime counts drawn frames of the gather arrow; after one full cycle of
			// FrameLength × FrameCount frames the arrow is hidden and the counter reset. Example:
			// FrameLength 4 and FrameCount 6 show it for 24 draws.
			if (gather.enable)
			{
				Utls.MapPostoScreenPos(out X, out Y, gather.PositionX, gather.PositionY);
				Priority = Utls.GetFieldDrawingPriority(g, g.DrawnUserNumber, gather.PositionX, gather.PositionY);
				AnimationGroup.Draw(Animations, X - x, Y - y, 0, ClickTime, 0, true, g.G.SceneField, Priority);
				ClickTime++;
				if (ClickTime >= Animations[0].FrameLength * Animations[0].FrameCount)
				{
					gather.enable = false;
					ClickTime = 0;
				}
			}

			#region Draw CommandTargetSignages
			// Order target markers are drawn only for the orders of the first selected unit, and
			// only if this player owns it.
			if (DidSelectMyUnits())
			{
				Unit u = SUnit[0];
				foreach (Order o in u.GetOrders())
				{
					if (o.IsValid() && o.IsValidFor(u))
					{
						if (o is OrderMove)
						{
							OrderMove om = o as OrderMove;
							Utls.MapPostoScreenPos(out X, out Y, om.TargetPosition.X, om.TargetPosition.Y);
							Priority = Utls.GetFieldDrawingPriority(g, g.DrawnUserNumber, om.TargetPosition.X, om.TargetPosition.Y);
							AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, Priority);
						}
						else if (o is OrderAttack)
						{
							OrderAttack oa = o as OrderAttack;
							// Attack targets are marked only when visible to the user being drawn.
							if (Utls.SeeObj(oa.Target.MX, oa.Target.MY, g.DrawnUserNumber, g.map))
							{
								Utls.MapPostoScreenPos(out X, out Y, oa.Target.PositionX, oa.Target.PositionY);
								AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, 1280);
								g.G.SceneField.ScnObstacles.DrawRectangle(
								new Vector2D(X - x, Y - y), new Vector2D(2, 2), CenterPosition.UpperLeft, 0
								, new Vector2D(1, 1), new RectF(0, 0, cursors[0].Size.X, cursors[0].Size.Y), cursors[0], new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Add, 1280);

							}
						}
						else if (o is OrderBuild)
						{
							OrderBuild ob = o as OrderBuild;
							Utls.MapPostoScreenPos(out X, out Y, ob.TargetBuilding.PositionX, ob.TargetBuilding.PositionY);
							AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, 1280);
							g.G.SceneField.ScnObstacles.DrawRectangle(
							new Vector2D(X - x, Y - y), new Vector2D(2, 2), CenterPosition.UpperLeft, 0
							, new Vector2D(1, 1), new RectF(0, 0, cursors[1].Size.X, cursors[1].Size.Y), cursors[1], new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Add, 1280);
						}
						else if (o is OrderStation)
						{
							OrderStation ost = o as OrderStation;

							// The station cursor appears only for buildings whose category allows
							// stationing; other targets get just the marker.
							if (ost.TargetBuilding.Category.Station)
							{
								Utls.MapPostoScreenPos(out X, out Y, ost.TargetBuilding.PositionX, ost.TargetBuilding.PositionY);
								AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, 1280);
								g.G.SceneField.ScnObstacles.DrawRectangle(
								new Vector2D(X - x, Y - y), new Vector2D(2, 2), CenterPosition.UpperLeft, 0
								, new Vector2D(1, 1), new RectF(0, 0, cursors[2].Size.X, cursors[2].Size.Y), cursors[2], new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Add, 1280);
							}
							else
							{
								Utls.MapPostoScreenPos(out X, out Y, ost.TargetBuilding.PositionX, ost.TargetBuilding.PositionY);
								AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, 1280);
							}
						}
						else if (o is OrderGet)
						{
							OrderGet og = o as OrderGet;

							Resource target = null;
							// The unit's current resource is preferred when it is alive and
							// belongs to the order's group; in that branch nothing is drawn, and
							// only the fallback target receives a marker and a cursor.
							if (og.TargetGroup.Resources.Contains(u.Targetr) && u.Targetr.Alives)
							{
								target = u.Targetr;
							}
							else if (og.Target.Alives)
							{
								target = og.Target;

								Utls.MapPostoScreenPos(out X, out Y, target.PositionX, target.PositionY);
								AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, 1280);
								g.G.SceneField.ScnObstacles.DrawRectangle(
								new Vector2D(X - x, Y - y), new Vector2D(2, 2), CenterPosition.UpperLeft, 0
								, new Vector2D(1, 1), new RectF(0, 0, cursors[3 + og.TargetType].Size.X, cursors[3 + og.TargetType].Size.Y)
								, cursors[3 + og.TargetType], new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Add, 1280);
							}
						}
					}
				}
			}
			#endregion
			#region Draw GatherTarget
			// A gather point on the first selected building takes precedence over a gather object,
			// and object markers are drawn only while that object is alive.
			if (SBuilding != null)
			{
				if (SBuilding.GatherPoint)
				{
					Utls.MapPostoScreenPos(out X, out Y, SBuilding.GatherX, SBuilding.GatherY);
					Priority = Utls.GetFieldDrawingPriority(g, g.DrawnUserNumber, SBuilding.GatherX, SBuilding.GatherY);
					AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, Priority);
				}
				else if (SBuilding.Gathero != null)
				{
					if (SBuilding.Gathero is Building)
					{
						Building bb2 = SBuilding.Gathero as Building;
						if (bb2.Alives())
						{
							Utls.MapPostoScreenPos(out X, out Y, SBuilding.Gathero.PositionX, SBuilding.Gathero.PositionY);
							AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, 1280);
						}
					}
					else if (SBuilding.Gathero is Resource)
					{
						if ((SBuilding.Gathero as Resource).Alives)
						{
							Utls.MapPostoScreenPos(out X, out Y, SBuilding.Gathero.PositionX, SBuilding.Gathero.PositionY);
							AnimationGroup.Draw(Animations, X - x, Y - y, 1, time, 0, false, g.G.SceneField, 1280);
						}
					}
				}
			}
			#endregion


			#region Draw LifeGauge
			// All 40 slots are scanned rather than stopping at SUnitCount, skipping empty ones.
			// The gauge is 32 pixels: green width is HP × 32 / max HP and red fills the rest one
			// pixel to the right. Example: HP 30 of 80 gives 12 green and 20 red.
			for (int n = 0; n < SUnit.Length; n++)
			{
				if (SUnit[n] != null && SUnit[n].Kind != null)
				{
					int x2, y2;

					Utls.MapPostoScreenPos(out x2, out y2, SUnit[n].PositionX, SUnit[n].PositionY);
					int x3 = x2 - 16;
					int y3 = y2 - SUnit[n].Kind.Animation.LengthY + 6;
					if (y3 - y >= 0 && y3 - y < 420)
					{
						int width = (int)((SUnit[n].HP * 32) / SUnit[n].Kind.v.HP);
						g.G.SceneField.ScnSky._DrawSquare(x3 - x, y3 - y, 0, 0, width, 2, SystemData.Green, AlphaBlend.Add, 1280);
						g.G.SceneField.ScnSky._DrawSquare(x3 + width + 1 - x, y3 - y, 0, 0, (32 - width), 2, SystemData.Red, AlphaBlend.Add, 1280);
					}

					x2 -= 25;
					y2 -= 5;
					// The group number is drawn only when this player has assigned the unit a
					// group above zero.
					if (y2 - y >= -6 && y2 - y < 408)            //グループ番号の出力
					{
						if (SUnit[n].GroupNum[pnum] > 0)
						{
							g.G.SceneField.ScnSky._DrawText(x2 - x, y2 - y, SUnit[n].GroupNum[pnum].ToString()
							, 1280);
						}
					}
				}
			}

			foreach (Building building in SelectedBuildings)
			{
				if (building != null && building.Alives())
				{
					int x2, y2;

					Utls.MapPostoScreenPos(out x2, out y2, building.PositionX, building.PositionY);
					int x3 = x2 - 16;
					int y3 = y2 - building.Kind.Animation.CenterY - 12;
					if (y3 - y >= 0 && y3 - y < 420)
					{
						int width = (int)((building.HP * 32) / building.Kind.v.HP);

						// Forces a full bar when HP rounds up to the maximum; HP 99.6 of 100
						// computes 31 pixels but is shown as 32.
						if ((int)Math.Ceiling(building.HP) == building.Kind.v.HP)
						{
							width = 32;
						}

						g.G.SceneField.ScnSky._DrawSquare(x3 - x, y3 - y, 0, 0, width, 2, SystemData.Green, AlphaBlend.Add, 1280);
						g.G.SceneField.ScnSky._DrawSquare(x3 + width + 1 - x, y3 - y, 0, 0, (32 - width), 2, SystemData.Red, AlphaBlend.Add, 1280);
					}

					// The group number sits left of the building by half its animation width plus
					// 8 pixels.
					x2 -= ((building.Kind.Animation.LengthX / 2) + 8);
					y2 -= 5;
					if (y2 - y >= -6 && y2 - y < 408)            //グループ番号の出力
					{
						if (building.GroupNum[pnum] > 0)
						{
							g.G.SceneField.ScnSky._DrawText(x2 - x, y2 - y, building.GroupNum[pnum].ToString()
							, 1280);
						}
					}
				}
			}
			#endregion
		}


		/// <summary>ミニマップ表示</summary>
		internal void DrawMiniMap(GameMain g, int usernum, int frame)
		{
			// The selection layer is cleared every call, then redrawn for visible selected units,
			// living selected buildings and a visible selected resource.
			g.m_MiniMap.civ[8].SelectClear(frame);
			if (SUnit[0] != null)
			{
				// Every unit slot is checked once slot 0 is occupied, and each unit is drawn only
				// when visible to usernum.
				for (int unko = 0; unko < SUnit.Length; unko++)
				{
					if (SUnit[unko] != null && Utls.SeeObj(SUnit[unko].MX, SUnit[unko].MY, usernum, g.map))
					{
						g.m_MiniMap.civ[8].SelectDraw(SUnit[unko].PositionX, SUnit[unko].PositionY, frame);
					}
				}
			}
			if (SBuilding != null)
			{
				foreach (Building b in SelectedBuildings)
				{
					if (b.Alives())
					{
						g.m_MiniMap.civ[8].SelectDraw(b.PositionX, b.PositionY, frame);
					}
				}
			}
			if (SResource != null && Utls.SeeObj(SResource.MX, SResource.MY, usernum, g.map))
			{
				g.m_MiniMap.civ[8].SelectDraw(SResource.PositionX, SResource.PositionY, frame);
			}
		}


		/// <summary>
		/// maxpopondata keeps the uncapped total while maxpop is that total clamped to
		/// GameSetting.MAXPOP, so removing support after passing the cap lowers maxpop correctly.
		/// Example with cap 200: 190 + 20 gives data 210 and maxpop 200; then −20 gives 190 and
		/// 190.
		/// </summary>
		internal void PlusMaxPop(int support)
		{
			maxpopondata += support;
			maxpop = maxpopondata;
			if (maxpop > GameSetting.MAXPOP)
			{
				maxpop = GameSetting.MAXPOP;
			}
		}


		/// <summary> 人数を増減させる </summary>
		/// <param name="u">対象になったユニット</param>
		/// <param name="plus">増減数</param>
		internal void PlusPop(Unit u, int plus)
		{
			// Updates the total, the unit's category count and the villager and attacker tallies
			// by the same amount; a category with both pattern flags counts toward both, and a
			// negative value removes.
			pop += plus;
			u.Category.count += plus;
			if (u.Category.Pattern[0] == true) villager += plus;
			if (u.Category.Pattern[1] == true) attacker += plus;
		}



		/// <summary>
		/// Map-positioned object with an on/off flag; gather uses it to place the gather arrow, and
		/// enable starts false.
		/// </summary>
		internal class UIObj : GameObj
		{
			public bool enable;
			public UIObj(float x, float y, byte priority)
				: base(priority)
			{
				PositionX = x;
				PositionY = y;
			}
		}


		/// <summary>
		/// Holds a technology name in Namae and returns it through Name().
		/// </summary>
		public class NowTecnology
		{
			public string Namae = string.Empty;
			public string Name() { return Namae; }
		}
	}
}
