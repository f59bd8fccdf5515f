/*
 * The battle UI scene draws the minimap, bars, command buttons, messages and the drawn user's
 * overlay. The minimap uses two texture pairs in turn. One pair is locked for writing through
 * MiniMapInfo and MiniMapSelectedInfo, while the other is exposed as MiniMapLocked and
 * MiniMapSelectedLocked for display. OnDraw has the map, resource, building, unit and civilization
 * layers write into the locked pair, then calls FlipMiniMap to show what was just written and to
 * lock the other pair. OnDestruct unlocks whichever pair is still locked.
 */
using DorsaNia.Game.Main;
using DorsaNia.Scene;

namespace DorsaNia.Game
{
	/// <summary>
	/// 戦闘画面のインターフェース（ボタン、バー、メッセージ、ミニマップ）を描くシーン
	/// </summary>
	class ScnUI : umw.Scene2D
	{
		const string MenuButtonPath = "System/battle_menu.png";
		const string MenuButtonSelectedPath = "System/battle_menu_selected.png";
		const string MessageBoxPath = "System/battle_messagebox.png";

		public ScnGame Game { get; private set; }

		/// <summary>メニューを開くボタン</summary>
		public ButtonActor MenuButton { get; private set; }
		/// <summary>チャット入力欄の背景</summary>
		public umw.Texture MessageBoxTex { get; private set; }

		/// <summary>表示するミニマップ（書き終わった側）</summary>
		public umw.Texture MiniMapLocked { get; private set; }
		public umw.Texture MiniMapSelectedLocked { get; private set; }
		/// <summary>書き込み中のミニマップ</summary>
		public umw.TextureLockInfo MiniMapInfo;
		public umw.TextureLockInfo MiniMapSelectedInfo;

		// ミニマップは2枚ずつ交互に書き込む(frame % 2 が書き込み中)
		umw.Texture[] miniMaps = new umw.Texture[2];
		umw.Texture[] miniMapsSelected = new umw.Texture[2];
		int frame = 0;

		public ScnUI(ScnGame game)
		{
			this.Priority = 7;
			this.Game = game;

			umw.Point2D size = new umw.Point2D(SystemData.MiniMap_XR - SystemData.MiniMap_X, SystemData.MiniMap_YD - SystemData.MiniMap_Y);
			for (int i = 0; i < 2; i++)
			{
				miniMaps[i] = umw.GraphicsManager.CreateTexture(size);
				miniMapsSelected[i] = umw.GraphicsManager.CreateTexture(size);
			}
			// At the start, pair 1 is displayed and pair 0 is locked for writing, matching frame
			// 0.
			MiniMapLocked = miniMaps[1];
			MiniMapSelectedLocked = miniMapsSelected[1];
			miniMaps[0].Lock(ref MiniMapInfo);
			miniMapsSelected[0].Lock(ref MiniMapSelectedInfo);

			MessageBoxTex = umw.GraphicsManager.CreateTexture(MessageBoxPath);

			umw.Texture menu = umw.GraphicsManager.CreateTexture(MenuButtonPath);
			MenuButton = new ButtonActor(menu, umw.GraphicsManager.CreateTexture(MenuButtonSelectedPath));
			MenuButton.CenterPosition = umw.CenterPosition.UpperLeft;
			// The menu button is placed at the top-right corner with a 2-pixel margin.
			MenuButton.Position = new umw.Vector2D(umw.Core.DisplaySize.X - menu.Size.X - 2, 2);
			MenuButton.DrawingPriority = 2;
			AddActor(MenuButton);
		}

		public override void OnDraw()
		{
			GameMain main = Game.Main;
			// When the early return is taken, no flip happens, and the same pair stays locked for
			// writing.
			if (main == null || main.m_MiniMap == null)
			{
				return;
			}
			int n = main.DrawnUserNumber;

			// ミニマップ：地形、資源、建物、ユニット、選択中のものを書いてから表示側と入れ替える
			main.MapActor.DrawMiniMap(this);
			main.resourceManager.DrawMinimap();
			main.m_BuildingManager.DrawMinimap();
			main.m_UnitManager.DrawMinimap();
			main.Civilizations[n].DrawMiniMap(main, n, frame);
			FlipMiniMap();

			Game.m_Bars.Draw(n, main, this);
			Game.m_Button.Draw(n, main, this);
			main.messageManager.Draw(n, this);
			if (Game.DrawnUser != null)
			{
				Game.DrawnUser.Draw(n, main, this);
			}
		}

		public override void OnDestruct()
		{
			base.OnDestruct();

			// At frame % 2, the pair is the one still locked from the last flip, or from the
			// constructor.
			miniMaps[frame % 2].Unlock();
			miniMapsSelected[frame % 2].Unlock();
		}

		void FlipMiniMap()
		{
			// The pair must be unlocked before it is displayed. For example, at frame 0, pair 0 is
			// unlocked and shown, frame becomes 1, and pair 1 is locked for the next draw.
			miniMaps[frame % 2].Unlock();
			miniMapsSelected[frame % 2].Unlock();
			MiniMapLocked = miniMaps[frame % 2];
			MiniMapSelectedLocked = miniMapsSelected[frame % 2];
			frame++;
			miniMaps[frame % 2].Lock(ref MiniMapInfo);
			miniMapsSelected[frame % 2].Lock(ref MiniMapSelectedInfo);
		}

		public void _DrawSquare(float x, float y, float src_x, float src_y, float width, float height, umw.Texture texture, umw.AlphaBlend alphaBlend, int drawingPriority = 10)
		{
			base.DrawRectangle(new umw.Vector2D(x, y), new umw.Vector2D(0, 0), umw.CenterPosition.UpperLeft, 0, new umw.Vector2D(1, 1), new umw.RectF(src_x, src_y, width, height), texture, new umw.Color[] { umw.Color.White, umw.Color.White, umw.Color.White, umw.Color.White }, alphaBlend, drawingPriority);
		}

		public void _DrawSquare(float x, float y, float src_x, float src_y, float width, float height, umw.Color color, umw.AlphaBlend alphaBlend, int drawingPriority = 10)
		{
			base.DrawRectangle(new umw.Vector2D(x, y), new umw.Vector2D(0, 0), umw.CenterPosition.UpperLeft, 0, new umw.Vector2D(1, 1), new umw.RectF(src_x, src_y, width, height), null, color, alphaBlend, drawingPriority);
		}

		/// <summary>画像全体を描く</summary>
		public void _DrawSquare(float x, float y, float scale, int drawingPriority, umw.Texture texture, umw.AlphaBlend alphaBlend)
		{
			// This overload draws nothing for a null texture.
			if (texture == null)
			{
				return;
			}
			base.DrawRectangle(new umw.Vector2D(x, y), new umw.Vector2D(0, 0), umw.CenterPosition.UpperLeft, 0, new umw.Vector2D(scale, scale), new umw.RectF(0, 0, texture.Size.X, texture.Size.Y), texture, new umw.Color[] { umw.Color.White, umw.Color.White, umw.Color.White, umw.Color.White }, alphaBlend, drawingPriority);
		}

		public void _DrawText(int x, int y, string text, float r, float g, float b, int fontSize = 0)
		{
			// A fontSize of 0 or less falls back to the common font size. Text is always drawn at
			// priority 20.
			base.DrawText(new umw.Vector2D(x, y), new umw.Vector2D(0, 0), umw.CenterPosition.UpperLeft, text, fontSize > 0 ? fontSize : CommonResource.Font.FontSize, new umw.Color(r, g, b, 1), CommonResource.Font, 20);
		}
	}
}
