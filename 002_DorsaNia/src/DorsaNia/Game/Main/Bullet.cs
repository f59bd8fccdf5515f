/*
 * A reusable projectile actor identified by Index. It counts as alive only while DeathTime is 0:
 * Die sets DeathTime to 2 and HP to 0, and Reset hides and disables it with DeathTime 1. OnUpdate
 * hides the bullet when it is invisible or outside the viewer's sight, unless its category is
 * always visible. Otherwise it raises the sprite by its height, picks a priority and a frame, and
 * rotates it from Rotation when the category asks for that.
 */
using System;
using System.Collections.Generic;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
	public class Bullet : GameObj
	{
		public int Index { get; private set; }
		public const float DrawZ = 0.8660254f;
		
		public byte DeathTime = 1;
		
		public bool IsVisible = true;
		public byte Direction;
		
		public int ATK = 2;
		public int HP;

		public bool IsHitEnable = true;
		public float Radius = 6;
		
		public float LengthX;
		public float LengthY;
		
		public float Rotation;
		public float PlusRot;
		
		public float PositionZ;
		
		public float RotateCenterX;
		
		internal List<WorkObj> Hit = new List<WorkObj>();
		
		public float TargetX;
		public float TargetY;
		
		public BulletCategory Category;

		public BulletKind Kind;

		public WorkObj o;
		public Bonus bonus;

		internal Unit Targetu;
		internal Building Targetb;
		
		public int pnum = -1;

		public int time;

		public Ability spell;
		internal float MoveLength;

		public float AT;
		public float Range;


		public float VectorX;
		public float VectorY;
		public float VectorZ;
		public float Speed;

		public float[] ScriptStatus = new float[5];
		
		internal bool[] isHit = new bool[8];

		internal Bullet( byte priority , ScnGame gg , int ind ) : base( priority )
		{
			Index = ind;
			main = gg.Main;

			gg.SceneField.AddActor( this );

			SetDrawingPriority( 0 , 1277 );
		}

		/// <summary>
		/// DeathTime is a byte, so this is true only when it is exactly 0.
		/// </summary>
		public bool Alives()
		{
			return DeathTime <= 0;
		}

		/// <summary>
		/// Acts only on a live bullet, so a bullet already dying keeps its current DeathTime.
		/// </summary>
		public void Die()
		{
			if ( Alives() )
			{
				DeathTime = 2;
				HP = 0;
			}
		}

		public override void OnUpdate()
		{
			if ( DeathTime != 0 )
				return;

			// A negative height leaves the shown state as it was without drawing.
			if ( PositionZ < 0 )
				return;

			if ( !IsVisible )
			{
				IsShown = false;
				SetTexture( 0 , null );
				return;
			}

			if ( !Utls.SeeObj( MX , MY , main.DrawnUserNumber , main.map ) && !Category.AlwaysVisible )
			{
				IsShown = false;
				SetTexture( 0 , null );
				return;
			}

			IsShown = true;

			IsHalfHeight = Kind.HalfHeight; 
			if(IsHalfHeight)
			{
				//弧射はHalfHeightを無効化、IsHalfHeight2、高さ連動回転を有効化する
				if(PlusRot != 0)
				{
					IsHalfHeight2 = true;
				}else
				{
					IsHalfHeight2 = false;
				}
			 }

			int ScrX; int ScrY;
			Utls.MapPostoScreenPos( out ScrX , out ScrY , PositionX , PositionY );

			int rank = Category.rank;
			if ( rank < 0 )
				rank = 0;

			float tx = ScrX - main.XinAllScreen[main.DrawnUserNumber];
			// Height is scaled by DrawZ and subtracted from screen Y; PositionZ 100 lifts the
			// sprite by about 86.6 pixels.
			float ty = ScrY - main.YinAllScreen[main.DrawnUserNumber] - PositionZ * DrawZ;

			// Ground bullets use priority 20, and all others use 1277.
			if(Kind.Ground)
				SetDrawingPriority( 0 , 20 );
			else
				SetDrawingPriority( 0 , 1277 );

			AnimationGroup anime = Kind.Animation;

			SetTexture( 0 , anime.Tex );
			int i = 0;
			int Dir = 0;

			int UTime = 0;

			// Frame and row selection follows the same rules as Building.OnDraw.
			if ( !anime.NoDirection )
			{
				i = time / anime.FrameLength;
				if ( anime.FrameType == AnimationGroup.AnimationType.Loop )
					i %= anime.FrameCount;
				else if ( anime.FrameType == AnimationGroup.AnimationType.Stop && i >= anime.FrameCount )
					i = anime.FrameCount - 1;

				Dir = Direction;
			}
			else if ( anime.FrameType == AnimationGroup.AnimationType.Loop )
			{
				UTime = time / anime.FrameLength;
				UTime %= anime.FrameCount;
				i = UTime % anime.XNumbers;
				Dir = UTime / anime.XNumbers;
			}
			else if ( anime.FrameType == AnimationGroup.AnimationType.SemiLoop )
			{
				if ( !anime.Done )
				{
					UTime = time / anime.FrameLength;
					UTime %= anime.FrameCount;

					if ( UTime >= anime.SemiLoopStart && !anime.Done )
					{
						anime.Done = true;
					}
				}
				else
				{
					UTime = time / anime.FrameLength;
					UTime %= anime.FrameCount - anime.SemiLoopStart;
					UTime += anime.SemiLoopStart;
				}
				i = UTime % anime.XNumbers;
				Dir = UTime / anime.XNumbers;
			}
			else if ( anime.FrameType == AnimationGroup.AnimationType.Stop )
			{
				UTime = time / anime.FrameLength;
				if ( UTime >= anime.FrameCount )
				{
					UTime = anime.FrameCount - 1;
					i = anime.LastNumbers - 1;
					Dir = anime.YNumbers - 1;
				}
				else
				{
					UTime %= anime.FrameCount;
					i = UTime % anime.XNumbers;
					Dir = UTime / anime.XNumbers;
				}
			}
			
			// Rotation is in radians. For Rotation π/2 this gives an Angle of -45 - 90 = -135.
			if ( Category.UseRot )
				Angle = -45 - Rotation / (float)Math.PI * 180;

			Position.X = tx;
			Position.Y = ty;

			SetCenterX( 0 , anime.CenterX );
			SetCenterY( 0 , anime.CenterY );

			SetTexturePosX( 0 , anime.StartX + anime.LengthX * i );
			SetTexturePosY( 0 , anime.StartY + anime.LengthY * Dir );

			SetTextureSizeW( 0 , anime.LengthX );
			SetTextureSizeH( 0 , anime.LengthY );

			SetAlphaBlend( 0 , anime.AlphaBlend );
		}

		/// <summary>
		/// Clearing Hit lets a reused bullet strike the same objects again. Resetting Done on the
		/// kind's AnimationGroup restarts SemiLoop playback, so Kind must be set.
		/// </summary>
		public void Reset()
		{
			DeathTime = 1;
			Hit.Clear();
			Hide();

			Enable = false;

			time = 0;

			Angle = 0;
			Rotation = 0;

			this.Kind.Animation.Done = false;

			Ability.Disable( this );

			this.bonus = null;

			Scale.X = 1;
			Scale.Y = 1;

			ScaleX = 1;
			ScaleY = 1;

			IsHalfHeight = false;
		}
	}

}
