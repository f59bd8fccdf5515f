/*
 * Field obstacle that ObstacleManager activates by setting DeathTime to 0. After that, each update
 * recomputes fog-of-war visibility every 30 updates, hides the obstacle outside the drawn player's
 * view band or screen window, and otherwise picks the animation frame from its kind. Its optional
 * fixed collision rectangle is created by BeginCol and released by EndCol or OnDestruct. Textures
 * are cleared whenever it is hidden and set again on each visible update.
 */
using System;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 障害物。
	/// </summary>
	class Obstacle : GameObj
	{
		/// <summary>
		/// CheckShow runs when check_shown_count is a multiple of this; ObstacleManager staggers
		/// the starting count so obstacles do not all check on the same update.
		/// </summary>
		private const int check_shown = 30;
		/// <summary>
		/// Nonzero means inactive, so OnUpdate returns at once; AddObstacle sets this to 0 as its
		/// last step.
		/// </summary>
		public byte DeathTime = 1;
		public byte Direction;
		public int rHP;

		public ObstacleKind Kind;

		public int Index { get; private set; }

		public int time;
		public bool IsHitEnable = true;
		public ObjectRectangle col;

		internal int check_shown_count = 0;
		bool is_shown = false, is_shown_half = false;
		public int pnum = -1;

		public Obstacle(Byte priority, ScnGame gg, int ind)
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
		/// 障害物の当たり判定を作る。
		/// </summary>
		public void BeginCol()
		{
			if (this.Kind.LengthY == 0)
			{
				return;
			}

			// The collider is twice LengthX by twice LengthY, e.g. 32 by 32 for the default 16; a
			// kind with LengthY 0 gets none, and col stays null.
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
			this.col.PathfindingGridAttribute = (ushort)this.col.TeamMask;
		}

		public void EndCol()
		{
			//最後に削除しないとデカくなるので気をつける
			if (this.col != null)
			{
				this.col.IsNoContactResponse = true;
				this.col.IsHit = false;
				this.col.Release();
				this.col = null;
			}
		}


		public void Reset()
		{
			is_shown_half = false;
			check_shown_count = 0;
			is_shown = false;
		}

		public void CheckShow()
		{
			is_shown = Utls.SeeObj(MX, MY, main.DrawnUserNumber, main.map);
			is_shown_half = Utls.SearchedObj(MX, MY, main.DrawnUserNumber, main.map);

		}
		public override void OnDestruct()
		{

			if (this.col != null)
			{
				col.Release();
			}

		}


		public override void OnUpdate()
		{
			if (Kind == null) return;

			if (DeathTime != 0) return;

			// Reset or ResetShown sets the count to 0, which forces a check on the next update.
			if (check_shown_count % check_shown == 0)
			{
				CheckShow();
			}
			check_shown_count++;

			// Seen: full color; only searched: RGB at 0.5; neither: hidden with textures cleared.
			if (!is_shown)
			{
				if (!is_shown_half)
				{
					IsShown = false;

					this.SetTexture(0, null);
					this.SetTexture(1, null);
					return;
				}
				else
				{
					SetColorR(0, 0.5f);
					SetColorG(0, 0.5f);
					SetColorB(0, 0.5f);
				}
			}
			else
			{
				SetColorR(0, 1f);
				SetColorG(0, 1f);
				SetColorB(0, 1f);
			}
			// Hides obstacles whose PositionX + PositionY falls outside the band of width 1600
			// that starts at the drawn player's XYinAllMap value.
			if (this.PositionX + this.PositionY < main.XYinAllMap[main.DrawnUserNumber]
				|| this.PositionX + this.PositionY > main.XYinAllMap[main.DrawnUserNumber] + 1600)
			{
				IsShown = false;
				this.SetTexture(0, null);
				this.SetTexture(1, null);
				return;
			}

			IsShown = true;

			int x, y;
			Utls.MapPostoScreenPos(out x, out y, PositionX, PositionY);
			// Screen offsets within -160..960 horizontally and -160..760 vertically keep the
			// obstacle shown and refresh its drawing priority; anything outside is hidden.
			int ix = x - main.XinAllScreen[main.DrawnUserNumber];
			int iy = y - main.YinAllScreen[main.DrawnUserNumber];
			//1つ前に表示
			if (ix >= -160 && ix <= 960 && iy >= -160 && iy <= 760)
			{
				this.SetDrawingPriority(0, Utls.GetFieldDrawingPriority(main, main.DrawnUserNumber, PositionX, PositionY));
			}
			else
			{
				IsShown = false;
				this.SetTexture(0, null);
				this.SetTexture(1, null);
				return;
			}

			AnimationGroup animation = Kind.Animation;

			// SetTexture resets the source size, so the frame size is set again further down,
			// after this call.
			this.SetTexture(0, animation.Tex);
			if (Kind.ShadowTexture != null)
			{
				this.SetTexture(1, Kind.ShadowTexture);
				this.SetDrawingPriority(1, 18);
				this.SetCenterX(1, Kind.ShadowOffsetX);
				this.SetCenterY(1, Kind.ShadowOffsetY);
			}

			int frameX = 0;
			int frameY = 0;

			// FrameLength 4, FrameCount 3 and time 14 give frameX 3, which Loop wraps to 0 and
			// Stop clamps to 2; other frame types keep 3.
			frameX = time / animation.FrameLength;
			//ループさせる
			if (animation.FrameType == AnimationGroup.AnimationType.Loop)
			{
				frameX %= animation.FrameCount;
			}
			else if (animation.FrameType == AnimationGroup.AnimationType.Stop)
			{
				if (frameX >= animation.FrameCount)
				{
					frameX = animation.FrameCount - 1;
				}
			}
			// Rows of the sheet are directions and columns are frames.
			frameY = Direction;

			this.Position.X = ix;
			this.Position.Y = iy;
			this.SetCenterX(0, animation.CenterX);
			this.SetCenterY(0, animation.CenterY);
			this.SetTexturePosX(0, animation.StartX + animation.LengthX * frameX);
			this.SetTexturePosY(0, animation.StartY + animation.LengthY * frameY);
			this.SetTextureSizeW(0, animation.LengthX);
			this.SetTextureSizeH(0, animation.LengthY);
			this.SetAlphaBlend(0, animation.AlphaBlend);
		}
	}
}
