/*
 * A harvestable map object whose rHP counts down as units gather from it. When rHP reaches zero,
 * the resource is queued with the resource manager, and Die later removes its collision and all
 * civilization references to it. UpdateThis runs each tick and decides visibility, dimming and
 * screen position for the drawn player. Draw then sets the texture frame from the kind's
 * animation. BeginCol registers a fixed obstacle rectangle, and EndCol, Destruct and OnDestruct
 * release it.
 */
using System;
using System.Collections.Generic;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 資源。採取されて残量が無くなると消える。
	/// </summary>
	class Resource : GameObj
	{
		private const int check_shown = 30;
		public int rHP;

		public ResourceKind Kind;

		/// <summary>
		/// 隣接する同じ種類の資源の群れ。
		/// </summary>
		public ResourceGroup Group { get; set; }

		public int Index { get; private set; }

		public int time;
		public bool IsHitEnable = true;
		public ObjectRectangle col;

		/// <summary>
		/// 採取に来るユニットが予約した位置。
		/// </summary>
		public LinkedList<Point> ReserveUnitPoints = new LinkedList<Point>();

		internal int check_shown_count = 0;
		bool is_shown = false, is_shown_half = false;

		public bool Alives
		{
			get { return this.rHP > 0; }
		}

		public Resource(Byte priority, ScnGame gg, int ind)
			: base(priority)
		{
			this.Index = ind;
			gg.SceneField.AddActor(this);
			this.main = gg.Main;
			this.SetDrawingPriority(0, 19);
		}

		public void ResetShown()
		{
			this.check_shown_count = 0;
		}

		/// <summary>
		/// 資源の当たり判定を作る。
		/// </summary>
		public void BeginCol()
		{
			// Kinds with LengthY 0 get no collision, so col stays null.
			if (this.Kind.LengthY == 0)
			{
				return;
			}

			this.col = ScnGame.Collision2DManager.CreateRectangle(this.Kind.LengthX * 2, this.Kind.LengthY * 2, ColMask, AllMask);
			this.col.PosX = this.PositionX;
			this.col.PosY = this.PositionY;
			this.SetCenterX(0, this.Kind.Animation.CenterX);
			this.SetCenterY(0, this.Kind.Animation.CenterY);

			this.col.IsFixed = true;
			this.col.IsNoContactResponse = true;
			this.col.IsHit = true;
			this.col.UserData = this;
			//map情報に書き込み
			this.col.MyTeam = Team.Obstacle;
			this.col.TeamMask = Team.Obstacle;
			// The obstacle team mask is copied into the pathfinding grid, so the pathfinding grid
			// treats this resource as an obstacle.
			this.col.PathfindingGridAttribute = (ushort)this.col.TeamMask;
		}

		public void EndCol()
		{
			if (this.col != null)
			{
				this.col.IsNoContactResponse = true;
				this.col.IsHit = false;
				this.col.Release();
				this.col = null;
			}
		}

		public void CheckShow()
		{
			is_shown = Utls.SeeObj(MX, MY, main.DrawnUserNumber, main.map);
			is_shown_half = Utls.SearchedObj(MX, MY, main.DrawnUserNumber, main.map);
		}

		/// <summary>
		/// 採取されて残量を減らす。無くなったら死亡処理待ちにする。
		/// </summary>
		public void DecreaseHP(int amount)
		{
			this.rHP -= amount;
			if (this.rHP <= 0)
			{
				// Once rHP is at or below zero, the resource is handed to the resource manager for
				// removal, not destroyed here.
				this.main.resourceManager.AddDyingResource(this);
			}
		}

		/// <summary>
		/// 枯渇した資源を片付ける。
		/// </summary>
		public void Die(Civilization[] civs)
		{
			this.EndCol();
			this.Hide();
			this.SetTexture(0, null);
			foreach (Civilization c in civs)
			{
				// Clearing these references keeps any civilization from holding a selection or
				// target on a depleted resource.
				if (c.SResource == this) c.SResource = null;
				if (c.TargetObj == this) c.TargetObj = null;
			}
		}

		public void Destruct()
		{
			this.EndCol();
		}

		public override void OnDestruct()
		{
			if (this.col != null)
			{
				col.Release();
			}
		}

		/// <summary>
		/// 探索済みならミニマップに表示
		/// </summary>
		public void DrawMinimap()
		{
			if (Utls.SearchedObj(MX, MY, main.DrawnUserNumber, main.map))
			{
				main.m_MiniMap.civ[9 + Kind.type].ResourceDraw(PositionX, PositionY, Kind.Size);
			}
		}

		/// <summary>
		/// 見えるかどうかと画面上の位置を決める。ResourceManager のワーカーで呼ばれる。
		/// </summary>
		public void UpdateThis()
		{
			time++;

			// Visibility is rechecked only every 30 calls, starting with the first call.
			// ResetShown sets the counter to 0, which forces a check on the next update.
			if (check_shown_count % check_shown == 0)
			{
				CheckShow();
			}
			check_shown_count++;

			// A resource in view is drawn at full colour. One that is only explored is dimmed to
			// 0.5, and one that is neither is hidden.
			if (!is_shown)
			{
				if (!is_shown_half)
				{
					IsShown = false;
					return;
				}
				SetColorR(0, 0.5f);
				SetColorG(0, 0.5f);
				SetColorB(0, 0.5f);
			}
			else
			{
				SetColorR(0, 1f);
				SetColorG(0, 1f);
				SetColorB(0, 1f);
			}
			// This is a coarse cull on PositionX+PositionY against a 1600-wide band, done before
			// the exact screen-space check below.
			if (this.PositionX + this.PositionY < main.XYinAllMap[main.DrawnUserNumber]
				|| this.PositionX + this.PositionY > main.XYinAllMap[main.DrawnUserNumber] + 1600)
			{
				IsShown = false;
				return;
			}

			int x, y;
			Utls.MapPostoScreenPos(out x, out y, PositionX, PositionY);
			int ix = x - main.XinAllScreen[main.DrawnUserNumber];
			int iy = y - main.YinAllScreen[main.DrawnUserNumber];
			// The 160-pixel margin around the 800x600 view area keeps large sprites visible while
			// they are partly on screen.
			if (ix < -160 || ix > 960 || iy < -160 || iy > 760)
			{
				IsShown = false;
				return;
			}

			IsShown = true;
			this.Position.X = ix;
			this.Position.Y = iy;
			this.SetDrawingPriority(0, Utls.GetFieldDrawingPriority(main, main.DrawnUserNumber, PositionX, PositionY));
		}

		/// <summary>
		/// 表示する資源のアニメーションを設定する。
		/// </summary>
		public void Draw()
		{
			AnimationGroup animation = Kind.Animation;

			// Unlike AnimationGroup.Draw, there are only two cases here. Loop wraps, and every
			// other type, SemiLoop included, holds the last frame. Only the row at StartY is used.
			int frameX = time / animation.FrameLength;
			//ループさせる
			if (animation.FrameType == AnimationGroup.AnimationType.Loop)
			{
				frameX %= animation.FrameCount;
			}
			else if (frameX >= animation.FrameCount)
			{
				frameX = animation.FrameCount - 1;
			}

			this.SetTexture(0, animation.Tex);
			this.SetCenterX(0, animation.CenterX);
			this.SetCenterY(0, animation.CenterY);
			this.SetTexturePosX(0, animation.StartX + animation.LengthX * frameX);
			this.SetTexturePosY(0, animation.StartY);
			this.SetTextureSizeW(0, animation.LengthX);
			this.SetTextureSizeH(0, animation.LengthY);
			this.SetAlphaBlend(0, animation.AlphaBlend);
		}
	}
}
