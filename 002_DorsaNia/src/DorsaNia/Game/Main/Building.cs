/*
 * Holds a placed structure on the field and the per-kind data it is built from. Building owns a
 * fixed collision rectangle, which BeginCol creates (calling it twice without EndCol throws). It
 * sums a station attack from the units in slist, and on each OnUpdate it decides whether to show
 * itself from sight, exploration, team and screen bounds before picking a construction-site
 * texture or an animation frame. OnDraw then adds fire overlays chosen by HP thresholds.
 * BuildingKind loads its stats from XML, building any "Inheritance" parents first, and
 * TStatusUpdate runs the civilization's script on those stats with Range briefly converted to
 * tiles.
 */
using System;
using System.Collections.Generic;
using umw;
using Collision2D;

namespace DorsaNia.Game.Main
{
	public class Building : WorkObj
	{
		public float Radius;

		public BuildingKind Kind;

		public int LengthX = 32;
		public int LengthY = 32;

		public float StationAtk { get; private set; }

		public BuildingCategory Category { get; internal set; }

		public int Sight = 170;
		public int SightonMap = 9;

		internal GameObj Gathero;

		public bool GatherPoint = false;

		public float GatherX = -1;
		public float GatherY = -1;

		public int newID = -1;

		/// <summary>
		/// Fifteen slots; the constructor sets each to an empty string, so none is null after
		/// construction.
		/// </summary>
		public string[] makeID = new string[15];

		public enum ButtonOrder : byte
		{
			None,
			Studying,
			Making
		}

		public ButtonOrder buttonorder;

		public int makeamount;

		public float unitpercent = 0;
		public float madepercent = 0;

		public float[] repairgauge = new float[4];

		public byte UnitSpace = 0;

		public bool attaking = false;

		public bool Shot = true;

		/// <summary>
		/// Units held in the building. OnUpdate adds up the StationATK of the non-null entries, and
		/// slistcount treats the first null as the end of the used part.
		/// </summary>
		internal List<Unit> slist;

		/// <summary>
		/// Returns the index of the first null entry, or Count when there is none. For [u, u, null,
		/// u] this gives 2, so entries after a gap are not counted. slist must be assigned before
		/// this is called.
		/// </summary>
		public int slistcount()
		{
			for (int i = 0; i < slist.Count; i++)
				if (slist[i] == null)
					return i;
			return slist.Count;
		}

		/// <summary>
		/// The building is added to the scene field's actors before main and GameID are set.
		/// </summary>
		internal Building( byte priority , GameMain gm , int id )
			: base( priority )
		{
			gm.G.SceneField.AddActor( this );

			main = gm;
			GameID = id;

			for (int i = 0; i < makeID.Length; i++)
				makeID[i] = string.Empty;
		}

		public Collision2D.ObjectRectangle col;

		/// <summary>
		/// Gives IntPtr.Zero while no collision rectangle exists, so callers can test for zero
		/// instead of null.
		/// </summary>
		public nint CollisionPtr
		{
			get
			{
				if ( col != null )
					return col.CollisionPtr;

				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// The rectangle is twice Category.LengthX by twice Category.LengthY. Kind.Animation must
		/// already be set, because the centre is taken from it.
		/// </summary>
		public void BeginCol( bool hit )
		{
			if ( col != null )
				throw new Exception();

			if ( hit )
			{
				if ( Category.pass <= 1 )
				{
					col = ScnGame.Collision2DManager.CreateRectangle( Category.LengthX * 2 , Category.LengthY * 2 , (ushort)Collision2D.Team.Team1 , (ushort)Collision2D.Team.Team1 );
				}
				else
				{
					col = ScnGame.Collision2DManager.CreateRectangle( Category.LengthX * 2 , Category.LengthY * 2 , (ushort)Collision2D.Team.Team2 , (ushort)Collision2D.Team.Team1 );
				}
			}
			else
				col = ScnGame.Collision2DManager.CreateRectangle( Category.LengthX * 2 , Category.LengthY * 2 , (ushort)Collision2D.Team.Team4 , (ushort)Collision2D.Team.Team7 );

			col.PosX = PositionX;
			col.PosY = PositionY;
			SetCenterX( 0 , Kind.Animation.CenterX );
			SetCenterY( 0 , Kind.Animation.CenterY );

			col.IsFixed = true;
			col.IsNoContactResponse = true;
			col.IsHit = true;
			col.UserData = this;
			// MyTeam and TeamMask are set here whatever team pair the rectangle was created with.
			col.MyTeam = (Collision2D.Team)0XFF;
			col.TeamMask = (Collision2D.Team)0XFF;

			// For pass 1 the owner's team bit is cleared from the mask, with team numbers starting
			// at 1. Team 1 gives 0XFF - 1 = 0xFE, and team 3 gives 0XFF - 4 = 0xFB.
			if ( Category.pass == 1 )
			{
				col.TeamMask = (Collision2D.Team)( 0XFF - Math.Pow( 2 , main.Civilizations[pnum].team - 1 ) );
			}

			if ( hit )
			{
				// The pathfinding attribute is 0 for pass 2 and the owner's team bit for pass 1
				// (team 2 gives 2). For pass 0 it is the mask, still 0XFF because the pass-1
				// change did not run. Other pass values leave it unassigned here.
				if ( Category.pass == 2 )
				{
					col.PathfindingGridAttribute = 0;
				}
				else if ( Category.pass == 1 )
				{
					col.PathfindingGridAttribute = (ushort)( (ushort)Math.Pow( 2 , main.Civilizations[pnum].team - 1 ) );
				}
				else if ( Category.pass == 0 )
				{
					col.PathfindingGridAttribute = (ushort)col.TeamMask;
				}
			}
			else
				col.PathfindingGridAttribute = 0;
		}

		/// <summary>
		/// Does nothing when no rectangle is held. Clearing col lets BeginCol run again without
		/// throwing.
		/// </summary>
		public void EndCol()
		{
			if ( col != null )
			{
				col.IsNoContactResponse = true;
				col.IsHit = false;

				col.Release();
				col = null;
			}
		}

		public override void OnDestruct()
		{
			if ( col != null )
				col.Release();
		}



		/// <summary>
		/// Restarts the time counter that OnUpdate and OnDraw divide by FrameLength to pick frames.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			time = 0;
		}

		/// <summary>
		/// A madepercent of 100 or more counts as finished. This switches OnUpdate from the site
		/// texture and additive blend to the animated body, and lets OnDraw add fire.
		/// </summary>
		public bool IsCompleted()
		{
			if ( madepercent >= 100 )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Dead buildings and buildings without a collision rectangle are never plotted. A building
		/// out of the viewer's current sight is still plotted if it has already been explored.
		/// </summary>
		internal void DrawMinimap()
		{
			if ( DeathTime != 0 )
				return;


			//視界外ならば描画しない
			if ( col == null )
				return;

			bool see = Utls.SeeBuilding( this , main.DrawnUserNumber , main.map );
			if ( !see )
			{//探索済みで無いならば描画しない
				bool search = Utls.SearchedBuilding( this , main.DrawnUserNumber , main.map );

				if ( !search )
					return;
			}

			// Once construction has started, any viewer who passed the sight checks gets a dot. An
			// unstarted site is shown only to the owner's team.
			if ( madepercent > 0 )
			{
				main.m_MiniMap.civ[pnum].ObjDraw( PositionX , PositionY );
			}
			else if ( Utls.SameTeam( main.DrawnUserNumber , pnum , main.Civilizations ) )
				main.m_MiniMap.civ[pnum].ObjDraw( PositionX , PositionY );
		}

		/// <summary>
		/// StationAtk is recomputed before any visibility return, so it stays current even while
		/// the building is hidden.
		/// </summary>
		public override void OnUpdate()
		{
			if ( DeathTime != 0 )
				return;

			// Without a station category with a positive StationCount and an assigned slist, the
			// station attack is forced to 0.
			if ( Category != null && Category.Station && Category.StationCount > 0 && slist != null )
			{
				StationAtk = 0;
				foreach ( var item in slist )
				{
					if ( item != null )
					{
						StationAtk += item.Kind.StationATK;
					}
				}
			}
			else
				StationAtk = 0;

			//視界外ならば描画しない
			if ( col == null )
				return;

			bool see = Utls.SeeBuilding( this , main.DrawnUserNumber , main.map );
			// In current sight the body is drawn at full brightness. Explored but unseen dims it
			// to half. Never explored clears both texture layers and hides it.
			if ( see )
			{
				SetColorR( 0 , 1 );
				SetColorG( 0 , 1 );
				SetColorB( 0 , 1 );
			}
			else
			{//探索済みで無いならば描画しない
				bool search = Utls.SearchedBuilding( this , main.DrawnUserNumber , main.map );
				if ( search )
				{
					SetColorR( 0 , 0.5f );
					SetColorG( 0 , 0.5f );
					SetColorB( 0 , 0.5f );
				}
				else
				{
					SetTexture( 0 , null );
					SetTexture( 1 , null );

					IsShown = false;

					return;
				}
			}

			// An invisible building is hidden from other teams. The flag is cleared in each
			// update, so something must set it again every frame to keep the effect.
			if ( IsInvisible && !Utls.SameTeam( pnum , main.DrawnUserNumber , main.Civilizations ) )
			{
				SetTexture( 0 , null );
				SetTexture( 1 , null );

				IsShown = false;

				IsInvisible = false;

				return;
			}

			//非描画範囲ならば
			if ( PositionX + PositionY < main.XYinAllMap[main.DrawnUserNumber] || PositionX + PositionY > main.XYinAllMap[main.DrawnUserNumber] + 1600 )
			{
				// Reached when PositionX + PositionY falls outside the band from the viewer's
				// XYinAllMap value to 1600 above it.
				SetTexture( 0 , null );
				SetTexture( 1 , null );

				IsShown = false;

				return;
			}

			IsShown = true;

			int ScrX;
			int ScrY;
			Utls.MapPostoScreenPos( out ScrX , out ScrY , PositionX , PositionY );

			int rank = Category.rank;
			if ( rank < 0 )
				rank = 0;

			// tx and ty are screen offsets relative to the viewer's scroll. Only offsets from -160
			// to 960 across and -160 to 760 down are kept; tx = 1000, for example, hides the
			// building.
			int tx = ScrX - main.XinAllScreen[main.DrawnUserNumber];
			int ty = ScrY - main.YinAllScreen[main.DrawnUserNumber];

			if ( tx >= -160 && tx <= 960 && ty >= -160 && ty <= 760 )
			{
				SetDrawingPriority( 0 , Utls.GetFieldDrawingPriority( main , main.DrawnUserNumber , PositionX , PositionY ) );
			}
			else
			{
				SetTexture( 0 , null );
				SetTexture( 1 , null );
				IsShown = false;
				return;
			}

			// Buildings with pass 2 or more use fixed priority 19 in place of the depth-based
			// field priority.
			if ( Category.pass >= 2 )
			{
				SetDrawingPriority( 0 , 19 );
			}

			//影
			if ( Kind.ShadowTexture != null )
			{
				// The kind's own shadow takes precedence over the category's. Either one is tinted
				// with the player colour at priority 18 on layer 1. With neither, layer 1 is left
				// as it was.
				SetTexture( 1 , Kind.ShadowTexture );
				SetDrawingPriority( 1 , 18 );
				SetCenterX( 1 , Kind.ShadowOffsetX );
				SetCenterY( 1 , Kind.ShadowOffsetY );
				SetColor( 1 , GameSetting.PlayerColors[pnum] );
			}
			else if ( Kind.category.ShadowTexture != null )
			{
				SetTexture( 1 , Kind.category.ShadowTexture );
				SetDrawingPriority( 1 , 18 );
				SetCenterX( 1 , Kind.category.ShadowOffsetX );
				SetCenterY( 1 , Kind.category.ShadowOffsetY );
				SetColor( 1 , GameSetting.PlayerColors[pnum] );
			}

			int i = 0;
			int Dir = 0;

			AnimationGroup anime = null;

			i = 0;
			Dir = 0;
			anime = Kind.Animation;
			SetTexture( 0 , anime.Tex );
			// For viewers who pass the team check, invisibility only halves the alpha. The flag is
			// then cleared in the same way.
			if ( IsInvisible )
			{
				SetColorA( 0 , 0.5f );
				IsInvisible = false;
			}
			else
				SetColorA( 0 , 1 );

			//建設中ならば
			if ( madepercent < 100 )
			{
				// A site whose construction has not started is hidden from other teams.
				if ( madepercent <= 0 && !Utls.SameTeam( main.DrawnUserNumber , pnum , main.Civilizations ) )
				{
					SetTexture( 0 , null );
					SetTexture( 1 , null );
					IsShown = false;
					return;
				}

				// Sizes 1 to 4 pick the civilization's site texture Site[Size - 1], so Size 3 uses
				// Site[2]. Other sizes keep the animation texture set above.
				if ( Category.Size <= 4 && Category.Size >= 1 )
				{
					SetTexture( 0 , main.Civilizations[pnum].Site[Category.Size - 1] );
					SetTexture( 1 , null );
				}

				SetDrawingPriority( 0 , 17 );
				// The current layer-0 texture is centred horizontally, and its bottom is lined up
				// with the animation's foot. For a texture height of 64, LengthY 96 and CenterY
				// 80, the Y centre is 64 - 16 + 1 = 49.
				SetCenterX( 0 , GetTexture( 0 ).Size.X / 2 );
				SetCenterY( 0 , GetTexture( 0 ).Size.Y - ( anime.LengthY - anime.CenterY ) + 1 );
				SetTextureSizeW( 0 , GetTexture( 0 ).Size.X );
				SetTextureSizeH( 0 , GetTexture( 0 ).Size.Y );
				SetTexturePosX( 0 , 0 );
				SetTexturePosY( 0 , 0 );
			}
			else
			{
				// The frame index is time / FrameLength. Loop wraps it and Stop clamps it to the
				// last frame; for FrameLength 5, FrameCount 4 and time 23, i is 4, which Loop
				// makes 0 and Stop makes 3. Direction selects the row.
				i = time / anime.FrameLength;
				if ( anime.FrameType == AnimationGroup.AnimationType.Loop )
					i %= anime.FrameCount;
				else if ( anime.FrameType == AnimationGroup.AnimationType.Stop && i >= anime.FrameCount )
					i = anime.FrameCount - 1;

				Dir = Direction;

				SetCenterX( 0 , anime.CenterX );
				SetCenterY( 0 , anime.CenterY );
				SetTextureSizeW( 0 , anime.LengthX );
				SetTextureSizeH( 0 , anime.LengthY );
				SetTexturePosX( 0 , anime.StartX + anime.LengthX * i );
				SetTexturePosY( 0 , anime.StartY + anime.LengthY * Dir );
			}

			Position.X = tx;
			Position.Y = ty;

			SetAlphaBlend( 0 , anime.AlphaBlend );

			// Unfinished buildings are drawn additively, overriding the animation's own blend
			// mode.
			if ( !IsCompleted() )
				SetAlphaBlend( 0 , AlphaBlend.Add );
		}

		/// <summary>
		/// Fire overlays appear only when the category defines Fire and the building is finished.
		/// Each entry is drawn when HP is at or below v.HP × item.HP / 100, so several entries can
		/// show at once. For v.HP 1000 and item.HP 50 the limit is 500, so HP 400 draws it.
		/// </summary>
		public override void OnDraw()
		{
			if ( Kind == null )
				return;

			int i = 0;
			int Dir = 0;

			AnimationGroup anime = null;

			//火災描画
			if ( Kind.category.Fire != null && IsCompleted() )
			{
				foreach ( var item in Kind.category.Fire.m_Fire )
				{
					if ( HP <= Kind.v.HP * item.HP / 100f )
					{
						anime = item.anime;
						int UTime = 0;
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
							// SemiLoop plays from frame 0 until SemiLoopStart is reached, then
							// sets Done on the AnimationGroup itself rather than on the building.
							// After that it cycles only from SemiLoopStart to FrameCount - 1; for
							// FrameCount 10, SemiLoopStart 6 and 13 elapsed frames this gives 13 %
							// 4 + 6 = 7.
							if(!anime.Done)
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
							// Past the end, Stop holds the final cell: column LastNumbers - 1 of
							// row YNumbers - 1.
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

						float see = 1;
						if ( !Utls.SeeBuilding( this , main.DrawnUserNumber , main.map ) )
							see = 0.5f;

						// This local col is a draw colour, distinct from the collision field of
						// the same name. It is dimmed to half when the building is out of current
						// sight.
						umw.Color col = new umw.Color( see , see , see , 1 );

						( base.Scene as ScnField ).ScnObstacles.DrawRectangle(
							new Vector2D( Position.X + item.x - anime.CenterX , Position.Y + item.y - anime.CenterY ) , Vector2D.Zero , CenterPosition.CenterCenter , Angle , Scale ,
							new RectF( anime.StartX + anime.LengthX * i , anime.StartY + anime.LengthY * Dir , anime.LengthX , anime.LengthY ) ,
							anime.Tex ,
							new umw.Color[] { col , col , col , col } ,
							anime.AlphaBlend , 1277
							);
					}
				}
			}
		}

	}



	public class BuildingKindValue
	{
		private int existsMax = 0;
		/// <summary>
		/// When GameSetting.EnableUnique is off, the getter returns Int32.MaxValue / 2 (1073741823)
		/// whatever was stored. The setter always stores the value.
		/// </summary>
		public int MAX
		{
			get
			{
				if ( GameSetting.EnableUnique )
				{
					return existsMax;
				}
				else
				{
					return System.Int32.MaxValue / 2;
				}
			}
			set
			{
				existsMax = value;
			}
		}

		public float HP = 100;

		public float BATK;
		public float DEF;
		public float BDEF;
		public float ASPD = 5;
		public float ADLY = 20;

		/// <summary>
		/// Range is held in pixels at 32 per tile, with 13 standing for a range of 0 tiles.
		/// </summary>
		public int Range = 5 * 32;
		public byte BulletCount = 1;

		public float[] RSPD = new float[4];

		public Bonus bonus = new Bonus();

		/// <summary>
		/// SightReal is set to (Sight + 2) × 32 by the loader and by TStatusUpdate, so Sight 9
		/// gives 352.
		/// </summary>
		internal int SightReal = 150;
		public int Sight = 9;
	}

	public class BuildingKind
	{
		public int MakeExp { get; private set; }

		public int SuicideExp { get; private set; }

		public int BreakExp { get; private set; }

		public int BrokenExp { get; private set; }

		public int ID;

		public string Name = string.Empty;

		public float RepairStatedUnits { get; private set; }

		public int SelectedWidth;
		public int SelectedHeight;

		public string Load = string.Empty;

		public List<string> Description = new List<string>();

		public BuildingCategory category;

		public BuildingKindValue v = new BuildingKindValue();

		public AnimationGroup Animation;

		public int bHP = 100;

		public bool Shot = true;

		public string ShadowTextureName = string.Empty;

		public umw.Texture ShadowTexture;

		public int ShadowOffsetX;
		public int ShadowOffsetY;

		public float StationAttackBulletCount;
		public float StationAttackBulletDelayDec;
		public int StationAttackBulletCountMax;

		internal Scope TScope;

		/// <summary>
		/// Binds the script variables. "make" refers to category.mv only for the category's first
		/// kind; other kinds get the shared MakeValue.mv, which is reset here. category and its
		/// Kinds must be set first.
		/// </summary>
		public void SetScope( Civilization c )
		{
			TScope = Scope.Create();
			TScope.SetVariable( "Tec" , c.NowTec );
			TScope.SetVariable( "obj" , v );
			TScope.SetVariable( "BuildingCategories" , c.BuildingCategories );
			TScope.SetVariable( "UnitCategories" , c.UnitCategories );
			if ( category.Kinds[0] == this )
			{
				TScope.SetVariable( "make" , category.mv );
			}
			else
			{
				TScope.SetVariable( "make" , MakeValue.mv );
				MakeValue.mv.Reset();
			}
		}

		/// <summary>
		/// Range is turned into tiles for the script and back afterwards. Values of 13 or less,
		/// including the 13 that stands for zero, become 0 and come back as 13. Division drops
		/// remainders, so 170 becomes 5 and returns as 160. SetScope must have run so that TScope
		/// exists.
		/// </summary>
		public void TStatusUpdate( Civilization c )
		{
			if ( v.Range <= 13 )
				v.Range = 0;
			else
				v.Range = v.Range / 32;

			c.TCode.Execute( TScope );

			if ( v.Range == 0 )
				v.Range = 13;
			else
				v.Range *= 32;

			v.SightReal = ( v.Sight + 2 ) * 32;
		}

		/// <summary>
		/// Each Inheritance parent is built first into the same kind object, and this entry's own
		/// elements then overwrite it. A parent is looked up in the given dictionary unless its
		/// name equals this entry's, and otherwise in the common dictionary. The method throws if
		/// kind is still null after an Inheritance element.
		/// </summary>
		internal static BuildingKind CreateFromData( BuildingKind kind , Dictionary<string , CivilizationData.BuildingKindData> buildings , string name , CivilizationData civ_data )
		{
			CivilizationData.BuildingKindData bd = buildings[name];

			System.Xml.XmlDocument doc = civ_data.Replace( bd.BuildingData );

			System.Xml.XmlElement[] elements = doc.DocumentElement.GetElements( "Inheritance" );

			foreach ( var element in elements )
			{
				string ename = element.GetText();
				if ( ename != name && buildings.ContainsKey( ename ) )
				{
					kind = CreateFromData( kind , buildings , ename , civ_data );
				}
				else if ( CommonResource.GetBuildingDictionary().ContainsKey( ename ) )
				{
					kind = CreateFromData( kind , CommonResource.GetBuildingDictionary() , ename , civ_data );
				}

				if ( kind == null )
					throw new Exception( "Not found BuildingKind.Inheritance : " + ename );
			}

			if ( kind == null )
				kind = new BuildingKind();

			kind.LoadBuildingData( doc.DocumentElement );

			// An animation of its own replaces the inherited one. Otherwise the inherited
			// animation has its textures swapped for this entry's.
			if ( bd.BuildingAnimation != null )
			{
				kind.Animation = null;
				System.Xml.XmlElement element = bd.BuildingAnimation.DocumentElement;

				kind.Animation = AnimationGroup.CreateFromXMLElement( element , bd.Textures );
			}
			else if ( kind.Animation != null )
			{
				kind.Animation.SwapTexture( bd.Textures );
			}

			// The shadow is looked up among this entry's textures first, then in the common
			// resources. If neither has it, the earlier value is kept.
			if ( kind.ShadowTextureName != String.Empty )
			{
				if ( bd.Textures.ContainsKey( kind.ShadowTextureName ) )
					kind.ShadowTexture = bd.Textures[kind.ShadowTextureName];
				else if ( CommonResource.HasTexture( kind.ShadowTextureName ) )
					kind.ShadowTexture = CommonResource.GetTexture( kind.ShadowTextureName );
			}

			return kind;
		}

		/// <summary>
		/// Elements not named Building are ignored. A Description in this element clears the
		/// inherited lines rather than appending to them. Only children that have child nodes are
		/// read, and only the value of their first child.
		/// </summary>
		private void LoadBuildingData( System.Xml.XmlElement element )
		{
			if ( element.LocalName != "Building" )
				return;

			if ( element["Description"] != null )
				Description.Clear();

			element.TryGet( "ShadowTextureName" , ref ShadowTextureName );
			element.TryGet( "ShadowOffsetX" , ref ShadowOffsetX );
			element.TryGet( "ShadowOffsetY" , ref ShadowOffsetY );

			for ( int i = 0; i < element.ChildNodes.Count; i++ )
			{
				System.Xml.XmlNode node = element.ChildNodes[i];
				if ( node.ChildNodes.Count == 0 )
					continue;
				string str = node.LocalName;
				string value = node.ChildNodes.Item( 0 ).Value;

				if ( str == "Name" )
				{
					Name = value;
				}
				else if ( str == "Load" )
				{
					Load = value;
				}
				else if ( str == "HP" )
				{
					v.HP = float.Parse( value , GameSetting.nfi );
					bHP = (int)v.HP;
				}
				else if ( str == "ATK" )
				{
					v.BATK = float.Parse( value , GameSetting.nfi );
				}
				else if ( str == "BATK" )
				{
				}
				else if ( str == "DEF" )
				{
					v.DEF = float.Parse( value , GameSetting.nfi );
				}
				else if ( str == "BDEF" )
				{
					v.BDEF = float.Parse( value , GameSetting.nfi );
				}
				else if ( str == "ASPD" )
				{
					// Time values are multiplied by 30 on load, so 1.5 is stored as 45.
					v.ASPD = float.Parse( value , GameSetting.nfi ) * 30.0f;
				}
				else if ( str == "ADLY" )
				{
					v.ADLY = float.Parse( value , GameSetting.nfi ) * 30.0f;
				}
				else if ( str == "Range" )
				{
					// A range of 0 is stored as 13. Any other value is stored as tiles × 32, so 5
					// becomes 160.
					if ( int.Parse( value ) == 0 )
						v.Range = 13;
					else
						v.Range = int.Parse( value ) * 32;
				}
				else if ( str == "Sight" )
				{
					v.Sight = int.Parse( value );
					v.SightReal = ( int.Parse( value ) + 2 ) * 32;
				}
				else if ( str == "Shot" )
				{
					if ( int.Parse( value ) == 0 )
						Shot = false;
					else
						Shot = true;
				}
				else if ( str == "BulletCount" )
				{
					v.BulletCount = byte.Parse( value );
				}
				else if ( str == "RSPD0" )
				{
					v.RSPD[0] = float.Parse( value , GameSetting.nfi ) * 30.0f;
				}
				else if ( str == "RSPD1" )
				{
					v.RSPD[1] = float.Parse( value , GameSetting.nfi ) * 30.0f;
				}
				else if ( str == "RSPD2" )
				{
					v.RSPD[2] = float.Parse( value , GameSetting.nfi ) * 30.0f;
				}
				else if ( str == "RSPD3" )
				{
					v.RSPD[3] = float.Parse( value , GameSetting.nfi ) * 30.0f;
				}
				else if ( str == "BonusName" )
				{
					// Each BonusName adds a damage of 0 as a placeholder, which the following
					// BonusDamage overwrites. A BonusDamage before any BonusName indexes -1 and
					// throws.
					v.bonus.name.Add( value );
					v.bonus.damage.Add( 0 );
				}
				else if ( str == "BonusDamage" )
				{
					v.bonus.damage[v.bonus.name.Count - 1] = float.Parse( value , GameSetting.nfi );
				}
				else if ( str == "Description" )
				{
					Description.Add( value );
				}
				else if ( str == "MakeExp" )
				{
					MakeExp = int.Parse( value , GameSetting.nfi );
				}
				else if ( str == "SuicideExp" )
				{
					SuicideExp = int.Parse( value , GameSetting.nfi );
				}
				else if ( str == "BreakExp" )
				{
					BreakExp = int.Parse( value , GameSetting.nfi );
				}
				else if ( str == "BrokenExp" )
				{
					BrokenExp = int.Parse( value , GameSetting.nfi );
				}

				else if ( str == "MAX" )
				{
					v.MAX = int.Parse( value , GameSetting.nfi );
				}
				else if ( str == "SelectedWidth" )
				{
					SelectedWidth = int.Parse( value );
				}
				else if ( str == "SelectedHeight" )
				{
					SelectedHeight = int.Parse( value );
				}
				else if ( str == "RepairStatedUnits" )
				{
					RepairStatedUnits = float.Parse( value , GameSetting.nfi );
				}
				else if ( str == "StationAttackBulletCount" )
				{
					StationAttackBulletCount = float.Parse( value , GameSetting.nfi );
				}
				else if ( str == "StationAttackBulletDelayDec" )
				{
					StationAttackBulletDelayDec = float.Parse( value , GameSetting.nfi ) * 30.0f;
				}
				else if ( str == "StationAttackBulletCountMax" )
				{
					StationAttackBulletCountMax = int.Parse( value );
				}
			}
		}

		/// <summary>
		/// Picks the frame the same way as Building.OnUpdate. The frame is drawn twice, once as a
		/// field square and once on the obstacle layer, both additive and white.
		/// </summary>
		internal void Draw( int x , int y , int animation_number , int time , byte direction , ScnField scnField , int drawingPriority )
		{
			int i = 0;
			int Dir = 0;

			i = time / Animation.FrameLength;
			if ( Animation.FrameType == AnimationGroup.AnimationType.Loop )
				i %= Animation.FrameCount;
			else if ( Animation.FrameType == AnimationGroup.AnimationType.Stop && i >= Animation.FrameCount )
				i = Animation.FrameCount - 1;

			Dir = direction;

			scnField._DrawSquare( x - Animation.CenterX , y - Animation.CenterY , Animation.StartX + Animation.LengthX * i , Animation.StartY + Animation.LengthY * Dir , Animation.LengthX , Animation.LengthY , Animation.Tex , AlphaBlend.Add , drawingPriority );
			scnField.ScnObstacles.DrawRectangle(
				new Vector2D( x - Animation.CenterX , y - Animation.CenterY ) , Vector2D.Zero , CenterPosition.CenterCenter ,
				0 , new Vector2D( 1 , 1 ) , new RectF( Animation.StartX + Animation.LengthX * i , Animation.StartY + Animation.LengthY * Dir , Animation.LengthX , Animation.LengthY ) ,
				Animation.Tex , new Color[] { Color.White , Color.White , Color.White , Color.White } ,
				AlphaBlend.Add , drawingPriority );
		}
	}
}
