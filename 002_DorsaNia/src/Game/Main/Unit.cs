/*
 * Units are the field objects that animate, move and take orders. Each holds its movement and AI
 * state, a queue of Order objects in which only the front order engages the unit, and a circular
 * collision shape. BeginCol needs Radius, the position and Kind set first, and EndCol or
 * OnDestruct releases the shape. Each frame OnUpdate decides visibility and picks the sprite cell,
 * then OnDraw adds work or idle icons over the drawn player's own units. UnitKindValue holds the
 * per-kind stats that units read, such as RSPD in OnDraw.
 */
using System;
using System.Collections.Generic;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
    /// <summary> フィールド上でアニメーションを行うオブジェクトのクラス(WorkObjから派生) </summary>
	public class Unit : WorkObj
	{
        public const int PathTimeMax = 140;
        public int RFrame;     //与える、喰らうダメージを確定させるフレーム

        //Unit Attribute
        public int ATK = 11;

        /// <summary>
        /// BeginCol passes this to CreateCircle, so it must be set before BeginCol; changing it
        /// later does not resize the shape.
        /// </summary>
        public float Radius;                         // 円の衝突形状の半径

        public float VectorX; // Walk() でのため
        public float VectorY; // Walk() でのため
        public float PositionZ;

        public ushort[] StationFrame = new ushort[4];
        public int Sight = 150;        //161204 単位[1/32]マス
        public int SightonMap = 9;     //単位[タイル]

        public Collision2D.CollisionObject TargetCollision;
        public WorkObj beforeo;

        public Collision2D.Point[] pointarray = new Collision2D.Point[256];

        //TC実装用CollisionInfo
        public float AIX;
        public float AIY;
        public int AITime;
        public int GetPathTime;
        /// <summary>
        /// Zeroed together with GetPathTime both in ResetPath and in TransitionGoalOrReject.
        /// </summary>
        public int CollisionExistsOnPathCount;

        /// <summary>
        /// nowpoint and maxpoint are cleared together by ResetPath, so any order reset also drops
        /// the current path position.
        /// </summary>
        public int nowpoint;
        public int maxpoint;
        public int prepoint;

        public byte stoptime;
        public byte newstoptime;
        //1ならそのまま超えてよしactor2Dとの衝突で０を返す
        public sbyte repeat = 1;
        public bool hitObstacle;
        public bool prestop;
        public int blockedtime;

        public sbyte AISquare;    //an integer which show grids at the square horicreateal to front and back direction
        public float AISquareX;
        public float AISquareY;

        public int free;   //アイドルタイムを計測

        public int EscapingFromBuildingTime;//退却時の処理

        public byte ComType;
        public const byte BABA_9 = 9, BABA_10 = 10, BABA_11 = 11, BABA_12 = 12, BABA_13 = 13, BABA_14 = 14; // ComType の値(COMの行動段階)
        public float ComTX;
        public float ComTY;
        public float ComAttackX;
        public float ComAttackY;
        public float ComTID = -1;
        public bool ComIsWaitingUnit = false;

        public float TargetX;
        public float TargetY;

        public bool ToCenter = true;

        public bool Reverse = false;

        public UnitCategory Category;
        public UnitKind Kind;
		/// <summary>
		/// Backing field of Targetr; its setter keeps a resource target exclusive of unit and
		/// building targets.
		/// </summary>
		private Resource targetr;
        /// <summary>
        /// -1 is the value ResetMove restores when the unit has no resource target.
        /// </summary>
        public sbyte TargetrType = -1;
		public Building StatingBuilding;

		internal WorkObj Geto = null;
		public short Gettime = 0;
        public short EscapeTime = 0;

        public float Speed = 2.4f;

        public int ArrayID = 0;

        public bool IsControl=true;
        internal CommandType Command;

        /// <summary>
        /// Null until BeginCol and again after EndCol, which is why CollisionPtr and SetColGroup
        /// check it before use.
        /// </summary>
        public Collision2D.ObjectCircle col;

        /// <summary> orders の先頭の Order を処理し終えたときに呼ぶ(動作完了などのタイミングで呼ばれることを想定) </summary>
        internal void TransitionGoalOrReject()
        {
            // NextOrder pops the front order and engages the next one; action then goes to None,
            // so OnUpdate plays the idle animation at its slower rate. The path timing counters
            // restart from zero for the next order.
            NextOrder();
            action = Action.Type.None;
            GetPathTime = 0;
            CollisionExistsOnPathCount = 0;
        }


        /// <summary> if you change order, Call this method. </summary>
        public void AIReset()
        {
            // Unlike MoveAIReset, this also zeroes free, the idle counter that shows the "zzz"
            // icon in OnDraw once it passes 135.
            MoveAIReset();
            free = 0;
        }

        public void MoveAIReset()
        {
            // Returns every movement AI counter to its starting value, including repeat back to 1,
            // and through ResetPath clears the path indices as well.
            hitObstacle = false;
            prestop = false;
            AITime = 0;
            stoptime = 0;
            newstoptime = 0;
            blockedtime = 0;
            repeat = 1;

            //Target動かないから
            AIX = 0;
            AIY = 0;
            //AISquareの初期化
            AISquare = 0;
            AISquareX = 0;
            AISquareY = 0;
            EscapingFromBuildingTime = 0;

            //最後の経路もクリアされてるはず
            ResetPath();
        }


        /// <summary> ユニットが定めた採収目標 </summary>
        internal Resource Targetr 
		{
			get { return targetr;}
			set
			{
				// Assigning a resource drops Targetu and Targetb; assigning null leaves those two
				// untouched.
				if(value != null)
				{
                    Targetu = null;
                    Targetb = null;
				}
                targetr = value;
			}
		}

        /// <summary> あるオブジェクトへの入口でキューに格納されたノード </summary>
        public LinkedListNode<Collision2D.Point> ReservePoint { get; set; }
        /// <summary>
        /// Yields IntPtr.Zero while no collision shape exists, so callers get a null pointer rather
        /// than an exception.
        /// </summary>
        public IntPtr CollisionPtr{
            get{
                if (this.col != null) {
                    return this.col.CollisionPtr;
                } else {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary> 経路関連フィールドのリセット </summary>
        internal void ResetPath()
        {
            nowpoint = 0;
            maxpoint = 0;
            CollisionExistsOnPathCount = 0;
            GetPathTime = 0;
        }

        /// <summary>
        /// The front entry is the current order. The unit sits in the Units list of every queued
        /// order, but it is registered with AddEngagingUnit only on the first.
        /// </summary>
        private LinkedList<Order> orders = new LinkedList<Order>();

        internal Order GetOrder()
        {
            // Returns null on an empty queue rather than throwing on First.
            if (IsOrderEmpty())
            {
                return null;
            }
            return this.orders.First.Value;
        }
        //ユニットの命令を表示する際用
        internal IEnumerable<Order> GetOrders()
        {
            return this.orders;
        }

        /// <summary> このユニットが割り当てられている orders に命令がないとき true を返す </summary>
        internal bool IsOrderEmpty()
        {
            return this.orders.Count == 0;
        }

        internal void AddOrder(Order order)
        {
            //命令者の命令がなければ
            if (this.orders.Count == 0)
            {
                // The flag is raised only when the queue was empty; an appended order waits behind
                // the current one and does not change what the unit is doing.
                this.BeSettedNewOrder = true;
            }
            order.Units.Add(this);
            this.orders.AddLast(order);
            //命令者の命令ある時
            if (this.orders.Count == 1)
            {
                // A count of 1 after the add means the new order is now the front one, so only
                // then does it engage the unit. With one order already queued the count becomes 2
                // and engagement stays on the old front.
                order.AddEngagingUnit(this);
            }
        }

        /// <summary>
        /// Returns false when there is nothing to clear. Otherwise it detaches the unit from each
        /// order's Units and engagement before emptying the queue.
        /// </summary>
        internal bool ClearOrder()
        {
            if (this.orders.Count == 0)
            {
                return false;
            }
            foreach (Order order in this.orders)
            {
                order.Units.Remove(this);
                order.RemoveEngagingUnit(this);
            }
            this.orders.Clear();
            return true;
        }

        internal void SetNewOrder(Order order)
        {
            // Replaces the whole queue. Setting BeSettedNewOrder again also covers the case where
            // ClearOrder left the flag unchanged.
            this.ClearOrder();
            this.AddOrder(order);
            this.BeSettedNewOrder = true;
        }

        internal void NextOrder()
        {
            // Popping an empty queue is a no-op and leaves BeSettedNewOrder as it was.
            if (this.IsOrderEmpty())
            {
                return;
            }

            //命令者BeSettedNewOrderをtrueに
            this.BeSettedNewOrder = true;

            Order order = this.orders.First.Value;
            this.orders.RemoveFirst();
            //命令者のリストから
            order.Units.Remove(this);
            order.RemoveEngagingUnit(this);

            //命令者にユニットが存在する時
            if (!this.IsOrderEmpty())
            {
                // The order that moves to the front takes over the engagement released just above.
                this.GetOrder().AddEngagingUnit(this);
            }
        }

        /// <summary>
        /// Pushes an order ahead of the current one. The old front loses its engagement but stays
        /// queued, and regains it through NextOrder once the inserted order is popped.
        /// </summary>
        internal void InsertOreder(Order order)
        {
            this.BeSettedNewOrder = true;
            if (this.orders.Count > 0)
            {
                this.orders.First.Value.RemoveEngagingUnit(this);
            }
            order.Units.Add(this);
            this.orders.AddFirst(order);
            if (this.orders.Count >= 1)
            {
                order.AddEngagingUnit(this);
            }
        }


		/// <summary> Set parameters for not moving in feild </summary>
		internal void ResetMove(bool resetGroup=true)
		{
			Targetb = null;
			Targetu = null;
			Targetr = null;
            TargetrType = -1;
			// Passing false keeps the current collision group, for example a non-zero group set
			// earlier.
			if (resetGroup) SetColGroup(0);
			AIReset();
			Geto = null;
            Gettime = 0;
            EscapeTime = 0;
            EscapingFromBuildingTime = 0;
        }

        public bool IsEscaping()
        {
            // Units whose category has Pattern[1] set are never treated as escaping, whatever
            // EscapeTime holds.
            if (this.Category.Pattern[1]) { return false; } // 逃げないカテゴリー

            if (this.EscapeTime <= 0) return false;

            // 逃げる必要性が出た人に絞る
            return true;
        }

        //Policies
        internal bool BeSettedNewOrder;

        /// <summary>
        /// Registers with the field scene before main and GameID are assigned.
        /// </summary>
        internal Unit(byte priority, GameMain gm, int id) : base(priority)
		{
            gm.G.SceneField.AddActor(this);
			main = gm;
			GameID = id;
		}

		/// <summary>
        /// 生成判定形状を生成し、初期設定を行う
        /// </summary>
		public void BeginCol()
		{
			col = ScnGame.Collision2DManager.CreateCircle(Radius, 3, 3);
			col.PosX = PositionX;
			col.PosY = PositionY;
			SetCenterX(0, Kind.Animation.CenterX);
			SetCenterY(0, Kind.Animation.CenterY);

			col.IsFixed = true;
			col.IsNoContactResponse = true;
			col.IsHit = true;
			col.UserData = this;
			// Turns the team number into a single bit: team 1 gives 2^0 = 1 and team 3 gives 4.
			// The mask of 255 covers the first eight such bits.
			col.MyTeam = (Team)(int)Math.Pow(2, main.Civilizations[pnum].team-1);	//team is 1-origin in this file.
			col.TeamMask = (Team)255;
			SetColGroup(0); //通常のグループに属させる

			//ColAttribute
			ColAttribute.Team = col.MyTeam;
			// ColAttribute mirrors the shape's team data and keeps the shape's own pointer. It
			// outlives col, and EndCol resets that pointer to IntPtr.Zero.
			ColAttribute.TeamMask = col.TeamMask;
			ColAttribute.ExceptionSelf = col.CollisionPtr;


			// The pathfinding grid marks this unit with the same team bit as MyTeam.
			col.PathfindingGridAttribute = (ushort)col.MyTeam;
			col.UseAsDotInPathfindingGrid = true;
        }

		/// <summary>
        /// 生成判定形状を削除し、終端処理を行う
        /// </summary>
		public void EndCol()
		{
			// Safe to call twice: the shape is released only while col is non-null, and col is set
			// to null afterwards.
			if (col != null)
			{
				col.IsNoContactResponse = true;
				col.IsHit = false;
				col.Release();
				col = null;
			}

            // LinkedListNode.List is non-null only while the node is still in a list, so a node
            // that was already removed is skipped.
            if (ReservePoint != null && ReservePoint.List != null) ReservePoint.List.Remove(ReservePoint);
            ColAttribute.ExceptionSelf = IntPtr.Zero;
		}

		/// <summary> Set which group this object belongs </summary>
		public void SetColGroup(uint group)
		{
			if (col != null)
			{
				col.Group = group;
			}
			ColAttribute.Group = group;
		}

		//デストラクタに書くとGCに勝手に壊されてしまう
		public override void OnDestruct()
		{
			//前の処理では有効なポインタだったが、もしかすると消えている可能性あり
			if (this.col != null)
			{
				// Releases the shape only if EndCol has not already released it and set col to
				// null.
				col.Release();
			}
		}

        public ObjectAttribute ColAttribute = new ObjectAttribute(2);

		/// <summary>
		/// Clamps the shape's position into the square from 0 to MapSize*32 on each axis; with
		/// MapSize 64 both coordinates end up between 0 and 2048.
		/// </summary>
		public void inMap(CollisionObject self, CollisionObject target, float posX, float posY, float normalX, float normalY)
		{
			if (this.col.PosX < 0)
			{
				this.col.PosX = 0;
			}
			if (this.col.PosY < 0)
			{
				this.col.PosY = 0;
			}
			if (this.col.PosX > this.main.map.MapSize * 32)
			{
				this.col.PosX = this.main.map.MapSize * 32;
			}
			if (this.col.PosY > this.main.map.MapSize * 32)
			{
				this.col.PosY = this.main.map.MapSize * 32;
			}
		}

        internal void DrawMinimap()
        {
            // Units with a non-zero DeathTime never appear on the minimap.
            if (DeathTime != 0) return;

            // When the drawn player's civilization shows all enemy units, the dot is drawn without
            // checking sight. Otherwise the tile must be seen, and invisible units of other teams
            // are left out.
            if(this.main.Civilizations[this.main.DrawnUserNumber].DrawAllEnemyUnitsOnMinimap)
            {
                this.main.m_MiniMap.civ[this.pnum].ObjDraw(this.PositionX, this.PositionY);
            }
            else if (Utls.SeeObj(this.MX, this.MY, this.main.DrawnUserNumber, this.main.map))
            {
                if (this.IsInvisible && !Utls.SameTeam(this.pnum, this.main.DrawnUserNumber, this.main.Civilizations)) return;

		        if(!main.Civilizations[this.main.DrawnUserNumber].DrawAllEnemyUnitsOnMinimap)
		        {
                    this.main.m_MiniMap.civ[this.pnum].ObjDraw(this.PositionX, this.PositionY);
                }
            }

        }

		public override void OnUpdate()
		{
            const float invisibleAlpha = 0.5f;
            // Units with a non-zero DeathTime keep whatever textures they had and are not updated
            // here.
            if (DeathTime != 0) return;

			// Clearing both layers hides the sprite and its shadow whenever the drawn player
			// cannot see the unit's tile.
			if (!Utls.SeeObj(MX, MY, main.DrawnUserNumber, main.map))
			{
				SetTexture(0, null);
				SetTexture(1, null);
				IsShown = false;
				return;
			}
                // Invisible units of other teams are hidden. IsInvisible is cleared both here and
                // further below, so the flag lasts only for the frame in which it was set.
                if (IsInvisible == true && !Utls.SameTeam(pnum, main.DrawnUserNumber, main.Civilizations))
                {
                    SetTexture(0, null);
                    SetTexture(1, null);
                    IsShown = false;
                    IsInvisible = false;
                    return;
                }

			// Culls on the diagonal sum PositionX+PositionY. With XYinAllMap at 1000, only sums
			// from 1000 to 2600 go on to be drawn.
			if (PositionX + PositionY < main.XYinAllMap[main.DrawnUserNumber] ||
				 PositionX + PositionY > main.XYinAllMap[main.DrawnUserNumber] + 800 * 2)
			{
				SetTexture(0, null);
				SetTexture(1, null);
				IsShown = false;
				return;
			}

			IsShown = true;
			int screenPosX, screenPosY;
			Utls.MapPostoScreenPos(out screenPosX, out screenPosY, PositionX, PositionY);

            int drawX = screenPosX - main.XinAllScreen[main.DrawnUserNumber];
            // Height raises the sprite by PositionZ*0.8660254, truncated to int; PositionZ 10
            // lifts it by 8 pixels.
            int drawY = (int)(screenPosY - main.YinAllScreen[main.DrawnUserNumber] - PositionZ*0.8660254f);
            AnimationGroup animation = this.Kind.Animation;
            SetTexture(0, animation.Tex);
            SetColor(0, Color.White);
            // Only sprites whose draw position lies within -160..960 horizontally and -160..760
            // vertically get a drawing priority; all others are hidden.
            if (drawX >= -160 && drawX <= 960 && drawY >= -160 && drawY <= 760)
            {
                SetDrawingPriority(0, Utls.GetFieldDrawingPriority(main, main.DrawnUserNumber, PositionX, PositionY));
            }
            else
            {
                SetTexture(0, null);
                SetTexture(1, null);
                IsShown = false;
                return;
            }

			// A shadow texture on the kind takes precedence over one on the category. If neither
			// has one, layer 1 is left as it was.
			if (Kind.ShadowTexture != null)
			{
                SetTexture(1, Kind.ShadowTexture);
				//影量・強度・距離の計算
				SetDrawingPriority(1, 18);
				SetCenterX(1, Kind.ShadowOffsetX);
                SetCenterY(1, Kind.ShadowOffsetY - (int)(PositionZ * 0.8660254f));
                SetColor(1, GameSetting.PlayerColors[pnum]);
			}
            else if (Kind.category.ShadowTexture != null)
            {
                SetTexture(1, Kind.category.ShadowTexture);
                //影量・強度・距離の計算
                SetDrawingPriority(1, 18);
                SetCenterX(1, Kind.category.ShadowOffsetX);
                SetCenterY(1, Kind.category.ShadowOffsetY - (int)(PositionZ * 0.8660254f));
                SetColor(1, GameSetting.PlayerColors[pnum]);
            }

			int count = 0;
			int wayframenum = 0;

			if (action == Action.Type.None)
			{
				// Idle units animate at a third of the speed: with FrameLength 5 and time 30,
				// count is 2 when idle and 6 when acting.
				count = time / (animation.FrameLength * 3);
			}
			else
			{
				count = time / animation.FrameLength;
			}

			// Loop wraps count and Stop holds it on the last frame; any other frame type leaves
			// count unbounded.
			if (animation.FrameType == AnimationGroup.AnimationType.Loop)
			{
				count %= animation.FrameCount;	// 枚数まで回す
			}
			else if (animation.FrameType == AnimationGroup.AnimationType.Stop)
			{
				if (count >= animation.FrameCount)
				{
					count = animation.FrameCount - 1;
				}
			}

			// The texture row follows Direction only for categories that use direction; otherwise
			// row 0 is used.
			if (Category.UseDirection)
			{
				wayframenum = Direction;	// Direction は Unit.Walk でset
			}
			else
			{
				wayframenum = 0;
			}

			Position.X = drawX;
			Position.Y = drawY;
			SetCenterX(0, animation.CenterX);
			SetCenterY(0, animation.CenterY);
			// The source cell is column count and row wayframenum, each measured in units of the
			// animation's frame size.
			SetTexturePosX(0, animation.StartX + animation.LengthX * count);
			SetTexturePosY(0, animation.StartY + animation.LengthY * wayframenum);
			SetTextureSizeW(0, animation.LengthX);
			SetTextureSizeH(0, animation.LengthY);
			SetAlphaBlend(0, animation.AlphaBlend);

            // Alpha starts fully opaque each frame. A still-flagged invisible unit, which can only
            // be an own-team unit at this point, is drawn at half alpha and the flag is then
            // cleared.
            SetColorA(0, 1);
            if (IsInvisible == true)
            {
                SetColorA(0, invisibleAlpha);
                IsInvisible = false;
            }

        }
        public override void OnDraw()
        {
            int count = 0;
		    int workFrame = 0;
            // Overlay icons are drawn only over the drawn player's own units whose category has
            // Pattern[0] set.
            if (main.DrawnUserNumber == pnum)
            {
                if (Category.Pattern[0])
                {
                    // Gathering shows the work icon only when the kind's RSPD[0] is below 1000;
                    // building always shows it.
                    if ((action == Action.Type.Get && (Kind.v.RSPD[0] < 1000))
                         || action == Action.Type.Build)
                    {
                        AnimationGroup groupw = CommonResource.m_Animes["OverUnit"];
                        // frameTime cycles from 0 to 29, and the icon shows only while it is below
                        // FrameCount*FrameLength. With 2 frames of length 5, that is 10 of every
                        // 30 frames, so the icon blinks.
                        int frameTime = main.Time % 30;
                        count = frameTime / groupw.FrameLength;
                        if (frameTime < groupw.FrameCount * groupw.FrameLength)
                        {
                            if (groupw.FrameType == AnimationGroup.AnimationType.Loop) { count %= groupw.FrameCount; }
                            else if (groupw.FrameType == AnimationGroup.AnimationType.Stop)
                            {
                                if (count >= groupw.FrameCount) { count = groupw.FrameCount - 1; }
                            }
                            // The icon column is the target resource's Kind.type, or column 4 when
                            // there is no resource target such as while building.
                            if (Targetr != null)
                            {
                                workFrame = Targetr.Kind.type;
                            }
                            else
                            {
                                workFrame = 4;
                            }

                            Color myColor = new Color(1f, 1f, 1f, 0.8f);
                            (Scene as ScnField).ScnSky.DrawRectangle(
                            new Vector2D(
                               this.Position.X - groupw.CenterX,
                            this.Position.Y - 17 * 2 - groupw.CenterY),
                         new Vector2D(),
                         CenterPosition.LeftTop,
                         this.Angle, this.Scale,
                         new RectF(
                             groupw.StartX + groupw.LengthX * workFrame, groupw.StartY,
                             groupw.LengthX, groupw.LengthY),
                         groupw.Tex, new Color[] { myColor, myColor, myColor, myColor },
                         groupw.AlphaBlend, 20 * 64 - 1 - 2);
                        }
                    }
                    // Non-unique units that have had no action for more than 135 frames get the
                    // looping "zzz" icon.
                    if (!this.Category.Unique && this.action == Action.Type.None && this.free > 135)
                    {
                        AnimationGroup groupb = CommonResource.m_Animes["zzz"];
                        // The frame index comes from the idle count itself, so the icon animation
                        // restarts whenever AIReset zeroes free.
                        count = this.free / groupb.FrameLength;
                        count %= groupb.FrameCount;
                        Color myColor = new Color(1f, 1f, 1f, 0.8f);
                        (Scene as ScnField).ScnSky.DrawRectangle(
                          new Vector2D(
                             this.Position.X - groupb.CenterX,
                             this.Position.Y - 17 * 2 - groupb.CenterY),
                          new Vector2D(),
                          CenterPosition.LeftTop,
                          this.Angle, this.Scale,
                          new RectF(
                             groupb.StartX + groupb.LengthX * count, groupb.StartY,
                             groupb.LengthX, groupb.LengthY),
                          groupb.Tex, new Color[] { myColor, myColor, myColor, myColor },
                          groupb.AlphaBlend, 20 * 64 - 1 - 2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-kind stat block: a Unit reaches its kind's values through Kind.v, as OnDraw does with
    /// RSPD. The field defaults apply to any value a kind leaves unset.
    /// </summary>
    public class UnitKindValue
	{
		public float HP = 20;
		public float ATK = 2;
		public float DEF;
        public float BATK = 2;		// 建物への攻撃力
		public float BDEF;
		public bool Shot;
        public int ShortestRange;
		public float AreaRadius;
		public int Through;
		public bool AttackBuilding;
        public float ASPD = 5;
        public float ADLY = 20;	// 与ダメージ発生フレーム時間
		public float[] RSPD = new float[4];	// 採取スピード
		public int Range = 13;
		public float Speed = 1.5f;
		public float AreaDamage = 1;    // 被弾時の範囲ダメージ
		public int Max = -1;

		public Bonus bonus = new Bonus( );

		internal int SightReal=150;
		public int Sight = 9;			// タイル単位で入力(161204)

		internal UnitKindValue()
		{
			// Every RSPD entry starts at the same large value, which is far above 1000. A kind
			// that never overwrites RSPD[0] therefore fails OnDraw's RSPD[0] < 1000 test and shows
			// no gathering icon.
			for(int i=0; i<RSPD.Length; i++)
			{
				RSPD[i] = 1.1342745e+36f;
			}

		}
	}
}
