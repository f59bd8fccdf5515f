/*
 * Draws the game field through the main field scene at priority 2 and four extra scenes at
 * priorities 3 to 6. The extra scenes hold unit depth writes, translucent items, obstacles and the
 * sky; they are created on first sync and vanished together on destruct. Each frame, OnDraw draws
 * the civilization of the viewing player, offset by that player's screen scroll, and can add an
 * animation marker at a map point.
 */
using Color = umw.Color;
using VectorW = umw.Vector2D;
using Point = umw.RectF;
using DorsaNia.Game.Main;

namespace DorsaNia.Game
{
	class ScnField : umw.Scene2D
	{
		public umw.Scene2D ScnWriteUnitDepths { get; private set; }
		public umw.Scene2D ScnTranslucent { get; private set; }
		public umw.Scene2D ScnObstacles { get; private set; }
		public SceneSky ScnSky { get; private set; }

		ScnGame game;

		/// <summary>
		/// Map coordinates of the marker drawn while DrawsPoint is true.
		/// </summary>
		public VectorW PointPosition = new umw.Vector2D();
		public bool DrawsPoint = false;

		public ScnField(ScnGame game)
		{
			this.Priority = 2;
			this.game = game;
		}

		public override void OnFirstSync()
		{
			base.OnFirstSync();

			// The unit-depth scene tests and writes depth at 0, and the obstacle scene at 0.5.
			this.ScnWriteUnitDepths = new umw.Scene2D();
			this.ScnWriteUnitDepths.Priority = 3;
			umw.Core.AddScene(this.ScnWriteUnitDepths);

			this.ScnWriteUnitDepths.Depth = 0;
			this.ScnWriteUnitDepths.DepthBufferTest = true;
			this.ScnWriteUnitDepths.DepthBufferWrite = true;

			this.ScnTranslucent = new umw.Scene2D();
			this.ScnTranslucent.Priority = 4;
			umw.Core.AddScene(this.ScnTranslucent);

			this.ScnObstacles = new umw.Scene2D();
			this.ScnObstacles.Priority = 5;
			umw.Core.AddScene(this.ScnObstacles);
			this.ScnObstacles.Depth = 0.5f;

			this.ScnObstacles.DepthBufferTest = true;
			this.ScnObstacles.DepthBufferWrite = true;


			this.ScnSky = new SceneSky();
			this.ScnSky.Priority = 6;
			umw.Core.AddScene(this.ScnSky);
		}

		public override void OnDestruct()
		{
			base.OnDestruct();

			this.ScnWriteUnitDepths.BeVanished();
			this.ScnTranslucent.BeVanished();
			this.ScnObstacles.BeVanished();
			this.ScnSky.BeVanished();
		}

		public override void OnDraw()
		{
			// XinAllScreen and YinAllScreen hold each player's scroll offset and are indexed by
			// the viewing player.
			game.Main.Civilizations[game.Main.DrawnUserNumber].Draw(game.Main.XinAllScreen[game.Main.DrawnUserNumber],
				game.Main.YinAllScreen[game.Main.DrawnUserNumber], game.Main.Time,
				game.Main, game.Main.DrawnUserNumber);

			if (DrawsPoint)
			{
				int X, Y;
				// The map point is converted to screen position, then shifted by the viewer's
				// scroll before drawing.
				Utls.MapPostoScreenPos(out X, out Y, this.PointPosition.X, this.PointPosition.Y);
				int DrawingPriority = Utls.GetFieldDrawingPriority(game.Main, game.Main.DrawnUserNumber, this.PointPosition.X, this.PointPosition.Y);
				// The marker animations come from civilization 0 whichever player is viewing.
				AnimationGroup.Draw(game.Main.Civilizations[0].Animations, X - game.Main.XinAllScreen[game.Main.DrawnUserNumber],
					Y - game.Main.YinAllScreen[game.Main.DrawnUserNumber],
					1, game.Main.Time, 0, false, game.SceneField,
					DrawingPriority);
			}
		}

		public void _DrawSquare(float x, float y, float src_x, float src_y, float width, float height, umw.Texture texture, umw.AlphaBlend alphaBlend, int drawingPriority = 10)
		{
			// Draws the texture region at (src_x, src_y) with the given width and height, anchored
			// at its left, unscaled and unrotated. White corner colors leave the texture's own
			// colors unchanged.
			base.DrawRectangle(new umw.Vector2D(x, y), new umw.Vector2D(0, 0), umw.CenterPosition.Left, 0, new umw.Vector2D(1, 1), new umw.RectF(src_x, src_y, width, height), texture, new umw.Color[] { umw.Color.White, umw.Color.White, umw.Color.White, umw.Color.White }, alphaBlend, drawingPriority);
		}
	}


	class SceneSky : umw.Scene2D
	{

		public void _DrawText(int x, int y, string text, int drawingPriority)
		{
			// Text is drawn in white at the common font's own size, anchored at its left.
			base.DrawText(new umw.Vector2D(x, y), new umw.Vector2D(0, 0), umw.CenterPosition.Left, text, CommonResource.Font.FontSize, umw.Color.White, CommonResource.Font, drawingPriority);
		}

		public void _DrawSquare(float x, float y, float src_x, float src_y, float width, float height, umw.Texture texture, umw.AlphaBlend alphaBlend, int drawingPriority = 10)
		{
			base.DrawRectangle(new umw.Vector2D(x, y), new umw.Vector2D(0, 0), umw.CenterPosition.Left, 0, new umw.Vector2D(1, 1), new umw.RectF(src_x, src_y, width, height), texture, new umw.Color[] { umw.Color.White, umw.Color.White, umw.Color.White, umw.Color.White }, alphaBlend, drawingPriority);
		}
	}
}
