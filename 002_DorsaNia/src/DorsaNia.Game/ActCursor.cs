/*
 * Drives the in-game mouse cursor sprite. Each update it follows the mouse, looks up the unit,
 * building or resource under it, and picks a cursor texture. That choice depends on the drawn
 * player's first selected unit and on the hovered object's team. OnUpdate stores the looked-up
 * object and a Drawn classification in fields. OnDraw reads those fields to draw an info box at
 * (30, 5) once the mouse has stayed still for five updates, so OnUpdate must run before OnDraw for
 * the box to match the cursor. While the game is recording, the cursor and box are hidden and a
 * left double-click locks the view onto a unit instead.
 */
using System;

namespace DorsaNia.Game
{
	internal class ActCursor : umw.Actor2DSprite
	{
		/// <summary>
		/// Classification of the hovered object made in OnUpdate. OnDraw picks its info box from
		/// it, and None falls back to a plain description of whatever is under the cursor.
		/// </summary>
		private enum Drawn
		{
			None,
			GetResource,
			EnemyUnit,
			EnemyBuilding,
			SelfIn,
			SelfBuilding
		}

		/// <summary>
		/// Same value as the number of still updates OnDraw waits for before showing the box.
		/// </summary>
		private const int shownTime = 5;

		/// <summary>
		/// Screen y limit: when the cursor's y is above 420, both methods skip cursor
		/// classification and the hover box.
		/// </summary>
		private const int battleFieldBottom = 420;

		private ScnGame game;

		private umw.Point2D mousePos;

		/// <summary>
		/// Object type and index found under the cursor on the latest update. The index is looked
		/// up in Units, Buildings or Resources depending on the type.
		/// </summary>
		private SelectedObjectType searchedObj;

		private int searchedObjID;

		/// <summary>
		/// Count of consecutive updates with an unmoved mouse and no active button. Any movement or
		/// button state resets it to 0.
		/// </summary>
		private int sleepingTime;

		/// <summary>
		/// Object picked by a left double-click while recording. It is followed only while
		/// isFocusMode is set and the type is Unit.
		/// </summary>
		private SelectedObjectType focusObjType;

		private int focusObjID;

		private bool isFocusMode;

		/// <summary>
		/// Four identical 70%-opaque black colours passed to DrawRectangle as the background of
		/// every hover box.
		/// </summary>
		private umw.Color[] backColors = new umw.Color[4];

		private ActCursor.Drawn drawn;

		private umw.Texture cursor;

		private umw.Texture cursorAlcohol;

		private umw.Texture cursorMagic;

		private umw.Texture cursorFaith;

		private umw.Texture cursorAttack;

		private umw.Texture cursorIn;

		private umw.Texture cursorBuild;

		public bool ShowMessage
		{
			get;
			set;
		}

		/// <summary>
		/// Loads all seven cursor textures once and starts with the plain one. DrawingPriority is
		/// int.MaxValue, so the cursor uses the top priority.
		/// </summary>
		public ActCursor(ScnGame game)
		{
			this.game = game;
			this.ShowMessage = true;
			this.cursor = umw.GraphicsManager.CreateTexture("System/Cursor.png", new string[0]);
			this.cursorAlcohol = umw.GraphicsManager.CreateTexture("System/CursorAlcohol.png", new string[0]);
			this.cursorMagic = umw.GraphicsManager.CreateTexture("System/CursorMagic.png", new string[0]);
			this.cursorFaith = umw.GraphicsManager.CreateTexture("System/CursorFaith.png", new string[0]);
			this.cursorAttack = umw.GraphicsManager.CreateTexture("System/CursorAttack.png", new string[0]);
			this.cursorIn = umw.GraphicsManager.CreateTexture("System/CursorIn.png", new string[0]);
			this.cursorBuild = umw.GraphicsManager.CreateTexture("System/CursorBuild.png", new string[0]);
			base.Texture = this.cursor;
			this.CenterPosition = umw.CenterPosition.UpperLeft;
			base.DrawingPriority = 2147483647;
			for (int i = 0; i < 4; i++)
			{
				this.backColors[i] = new umw.Color(0f, 0f, 0f, 0.7f);
			}
		}

		public override void OnUpdate()
		{
			this.IsShown = !this.game.IsRecording;
			if (this.game.IsRecording)
			{
				// The focus target is looked up at the stored mousePos, which still holds the
				// previous update's position because it is refreshed further below.
				if (umw.Mouse.DoubleClickedLeft)
				{
					this.isFocusMode = true;
					if (this.isFocusMode)
					{
						this.game.Main.Calculator.GetPositionObject(this.mousePos.X + this.game.DrawnUser.AllScreenX, this.mousePos.Y + this.game.DrawnUser.AllScreenY, this.game.Main.DrawnUserNumber, out this.focusObjType, out this.focusObjID, true);
					}
				}
				// A wheel push ends focus mode.
				if (umw.Mouse.WheelState == umw.MouseState.Push)
				{
					this.isFocusMode = false;
				}
				// While focused on a living unit, sight 0 is set to its position on every update.
				// A dead unit is skipped, but focus stays on until the wheel is pushed.
				if (this.isFocusMode && this.focusObjType == SelectedObjectType.Unit)
				{
					DorsaNia.Game.Main.Unit unit = this.game.Main.m_UnitManager.Units[this.focusObjID];
					if (unit.Alives())
					{
						this.game.SetSight(0, unit.PositionX, unit.PositionY);
					}
				}
			}
			// Any non-None state of the three buttons counts as activity, so holding a button
			// keeps sleepingTime at 0 even without movement.
			bool isButtonActive = false;
			if (umw.Mouse.LeftState != umw.MouseState.None)
			{
				isButtonActive = true;
			}
			if (umw.Mouse.RightState != umw.MouseState.None)
			{
				isButtonActive = true;
			}
			if (umw.Mouse.WheelState != umw.MouseState.None)
			{
				isButtonActive = true;
			}
			// Example: the mouse rests at (100, 200) with no button for five updates, so
			// sleepingTime reaches 5 and OnDraw starts drawing the hover box.
			if (this.mousePos == umw.Mouse.Position && !isButtonActive)
			{
				this.sleepingTime++;
			}
			else
			{
				this.mousePos = umw.Mouse.Position;
				this.Position.X = this.mousePos.X;
				this.Position.Y = this.mousePos.Y;
				// The sprite is repositioned with a fixed 2-pixel centre offset on each axis
				// whenever the mouse moves or a button is active.
				this.CenterOffset.X = 2f;
				this.CenterOffset.Y = 2f;
				this.sleepingTime = 0;
			}
			// The screen position is offset by the drawn user's AllScreenX and AllScreenY before
			// the lookup. The result fills searchedObj and searchedObjID for both this method and
			// OnDraw.
			this.game.Main.Calculator.GetPositionObject(this.mousePos.X + this.game.DrawnUser.AllScreenX, this.mousePos.Y + this.game.DrawnUser.AllScreenY, this.game.Main.DrawnUserNumber, out this.searchedObj, out this.searchedObjID, true);
			// Texture and classification are reset on every update, so an attack or gather cursor
			// does not persist after the mouse leaves an object.
			base.Texture = this.cursor;
			this.drawn = ActCursor.Drawn.None;
			// Below y 420 the plain cursor and None are kept, and the click tint at the end is not
			// updated either.
			if (this.Position.Y > 420f)
			{
				return;
			}
			// Only the first entry of the drawn player's selection decides the cursor, and it must
			// exist and belong to that player.
			DorsaNia.Game.Main.Unit selectedUnit = this.game.DrawnUser.main.Civilizations[this.game.Main.DrawnUserNumber].SUnit[0];
			if (selectedUnit != null && this.game.Main.DrawnUserNumber == selectedUnit.pnum)
			{
				// Both pattern blocks can run. Pattern[1] rewrites only the attack and garrison
				// cases with identical results, so when both flags are set the outcome equals
				// Pattern[0]'s.
				if (selectedUnit.Category.Pattern[0])
				{
					if (this.searchedObj == SelectedObjectType.Unit)
					{
						DorsaNia.Game.Main.Unit unit = this.game.Main.m_UnitManager.Units[this.searchedObjID];
						if (!DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, unit.pnum, this.game.Main.Civilizations))
						{
							base.Texture = this.cursorAttack;
							this.drawn = ActCursor.Drawn.EnemyUnit;
						}
					}
					if (this.searchedObj == SelectedObjectType.Building)
					{
						DorsaNia.Game.Main.Building building = this.game.Main.m_BuildingManager.Buildings[this.searchedObjID];
						if (DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, building.pnum, this.game.Main.Civilizations))
						{
							// A finished Station owned by the drawn player gives the garrison
							// cursor, and an unfinished allied building gives the build cursor.
							// Any other allied building keeps the plain cursor and None.
							if (building.IsCompleted() && building.Category.Station && building.pnum == this.game.Main.DrawnUserNumber)
							{
								base.Texture = this.cursorIn;
								this.drawn = ActCursor.Drawn.SelfIn;
							}
							else if (!building.IsCompleted())
							{
								base.Texture = this.cursorBuild;
								this.drawn = ActCursor.Drawn.SelfBuilding;
							}
						}
						else
						{
							base.Texture = this.cursorAttack;
							this.drawn = ActCursor.Drawn.EnemyBuilding;
						}
					}
					if (this.searchedObj == SelectedObjectType.Resource)
					{
						DorsaNia.Game.Main.Resource resource = this.game.Main.resourceManager.Resources[this.searchedObjID];
						// Resource kinds 0, 1 and 2 each have their own cursor. Any other kind
						// keeps the plain texture but is still classified GetResource.
						if (resource.Kind.type == 0)
						{
							base.Texture = this.cursorMagic;
						}
						else if (resource.Kind.type == 1)
						{
							base.Texture = this.cursorAlcohol;
						}
						else if (resource.Kind.type == 2)
						{
							base.Texture = this.cursorFaith;
						}
						this.drawn = ActCursor.Drawn.GetResource;
					}
				}
				if (selectedUnit.Category.Pattern[1])
				{
					if (this.searchedObj == SelectedObjectType.Unit)
					{
						DorsaNia.Game.Main.Unit unit = this.game.Main.m_UnitManager.Units[this.searchedObjID];
						if (!DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, unit.pnum, this.game.Main.Civilizations))
						{
							base.Texture = this.cursorAttack;
							this.drawn = ActCursor.Drawn.EnemyUnit;
						}
					}
					if (this.searchedObj == SelectedObjectType.Building)
					{
						DorsaNia.Game.Main.Building building = this.game.Main.m_BuildingManager.Buildings[this.searchedObjID];
						if (DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, building.pnum, this.game.Main.Civilizations))
						{
							if (building.IsCompleted() && building.Category.Station && building.pnum == this.game.Main.DrawnUserNumber)
							{
								base.Texture = this.cursorIn;
								this.drawn = ActCursor.Drawn.SelfIn;
							}
						}
						else
						{
							base.Texture = this.cursorAttack;
							this.drawn = ActCursor.Drawn.EnemyBuilding;
						}
					}
				}
			}
			// A click this update tints the cursor LightGray; otherwise it is White.
			if (umw.Mouse.ClickedLeft || umw.Mouse.ClickedWheel || umw.Mouse.ClickedRight)
			{
				this.Color = umw.Color.LightGray;
				return;
			}
			this.Color = umw.Color.White;
		}

		public override void OnDraw()
		{
			// The box needs all of these: not recording, ShowMessage set, at least five still
			// updates, and the cursor at or above y 420.
			if (this.game.IsRecording)
			{
				return;
			}
			if (!this.ShowMessage)
			{
				return;
			}
			if (this.sleepingTime < 5)
			{
				return;
			}
			if (this.Position.Y > 420f)
			{
				return;
			}
			umw.Font font = CommonResource.Font;
			umw.Vector2D boxPosition = new umw.Vector2D(30f, 5f);
			float boxWidth = 0f;
			float boxHeight = 0f;
			// Box layout: 2-pixel padding on each side, and each line is FontSize + 2 high. With
			// FontSize 12, the four-line box is 2 + 14*4 + 2 = 60 high and maxTextLength + 4 wide.
			if (this.drawn == ActCursor.Drawn.EnemyUnit)
			{
				DorsaNia.Game.Main.Unit unit = this.game.Main.m_UnitManager.Units[this.searchedObjID];
				string name = unit.Kind.Name;
				// HP is rounded up, so a unit at 0.3 HP shows 1 rather than 0. The kind's maximum
				// HP follows after the slash.
				string hpText = ((int)Math.Ceiling(unit.HP)).ToString() + "/" + unit.Kind.v.HP.ToString();
				string hintText = "右クリックで敵を攻撃します";
				int maxTextLength = 0;
				// The team line's width counts toward the box width even though it is drawn last.
				maxTextLength = Math.Max(maxTextLength, this.GetTeamTextLength(unit.pnum));
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(name));
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(hpText));
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(hintText));
				boxWidth = 2f + maxTextLength + 2f;
				boxHeight = 2f + (font.FontSize + 2f) * 4f + 2f;
				base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float textX = boxPosition.X + 2f;
				float textY = boxPosition.Y + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), name, umw.Color.White);
				textY += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), hpText, umw.Color.White);
				textY += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), hintText, umw.Color.LightGray);
				textY += font.FontSize + 2f;
				this.DrawTeam(textX, textY, unit.pnum);
			}
			// Same four-line layout as the enemy-unit box, filled from the building.
			if (this.drawn == ActCursor.Drawn.EnemyBuilding)
			{
				DorsaNia.Game.Main.Building building = this.game.Main.m_BuildingManager.Buildings[this.searchedObjID];
				string name = building.Kind.Name;
				string hpText = ((int)Math.Ceiling(building.HP)).ToString() + "/" + building.Kind.v.HP.ToString();
				string hintText = "右クリックで敵を攻撃します";
				int maxTextLength = 0;
				maxTextLength = Math.Max(maxTextLength, this.GetTeamTextLength(building.pnum));
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(name));
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(hpText));
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(hintText));
				boxWidth = 2f + maxTextLength + 2f;
				boxHeight = 2f + (font.FontSize + 2f) * 4f + 2f;
				base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float textX = boxPosition.X + 2f;
				float textY = boxPosition.Y + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), name, umw.Color.White);
				textY += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), hpText, umw.Color.White);
				textY += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), hintText, umw.Color.White);
				textY += font.FontSize + 2f;
				this.DrawTeam(textX, textY, building.pnum);
			}
			if (this.drawn == ActCursor.Drawn.SelfBuilding)
			{
				string hintText = "右クリックで建築物の建設を行います。";
				int maxTextLength = 0;
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(hintText));
				boxWidth = 2f + maxTextLength + 2f;
				boxHeight = 2f + (font.FontSize + 2f) * 1f + 2f;
				base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float textX = boxPosition.X + 2f;
				float textY = boxPosition.Y + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), hintText, umw.Color.LightGray);
			}
			// SelfIn and GetResource return after drawing. The earlier branches fall through, but
			// no later check matches because drawn holds a single value.
			if (this.drawn == ActCursor.Drawn.SelfIn)
			{
				string hintText = "右クリックで建築物に駐留します。";
				int maxTextLength = 0;
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(hintText));
				boxWidth = 2f + maxTextLength + 2f;
				boxHeight = 2f + (font.FontSize + 2f) * 1f + 2f;
				base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float textX = boxPosition.X + 2f;
				float textY = boxPosition.Y + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), hintText, umw.Color.LightGray);
				return;
			}
			if (this.drawn == ActCursor.Drawn.GetResource)
			{
				DorsaNia.Game.Main.Resource resource = this.game.Main.resourceManager.Resources[this.searchedObjID];
				// A kind other than 0 to 2 leaves the hint empty, giving a box 4 pixels wide.
				string hintText = string.Empty;
				if (resource.Kind.type == 0)
				{
					hintText = "右クリックで魔力を回収します";
				}
				if (resource.Kind.type == 1)
				{
					hintText = "右クリックで酒を回収します";
				}
				if (resource.Kind.type == 2)
				{
					hintText = "右クリックで信仰を回収します";
				}
				int maxTextLength = 0;
				maxTextLength = Math.Max(maxTextLength, font.GetTextLength(hintText));
				boxWidth = 2f + maxTextLength + 2f;
				boxHeight = 2f + (font.FontSize + 2f) * 1f + 2f;
				base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float textX = boxPosition.X + 2f;
				float textY = boxPosition.Y + 2f;
				this.DrawText(new umw.Vector2D(textX, textY), hintText, umw.Color.LightGray);
				return;
			}
			// With no action classification, a description box is shown for whatever is under the
			// cursor, including own units and allied buildings. Nothing is drawn if the lookup
			// matched no listed type.
			if (this.drawn == ActCursor.Drawn.None)
			{
				if (this.searchedObj == SelectedObjectType.Unit)
				{
					DorsaNia.Game.Main.Unit unit = this.game.Main.m_UnitManager.Units[this.searchedObjID];
					string name = unit.Kind.Name;
					int maxTextLength = 0;
					// lineCount covers the team line, the name and each description line. Example:
					// two description lines give 4 lines, so with FontSize 12 the box is 2 + 14*4
					// + 2 = 60 high.
					int lineCount = 0;
					maxTextLength = Math.Max(maxTextLength, this.GetTeamTextLength(unit.pnum));
					lineCount++;
					maxTextLength = Math.Max(maxTextLength, font.GetTextLength(name));
					lineCount++;
					foreach (string line in unit.Kind.Description)
					{
						maxTextLength = Math.Max(maxTextLength, font.GetTextLength(line));
						lineCount++;
					}
					boxWidth = 2f + maxTextLength + 2f;
					boxHeight = 2f + (font.FontSize + 2f) * lineCount + 2f;
					base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
					float textX = boxPosition.X + 2f;
					float textY = boxPosition.Y + 2f;
					this.DrawText(new umw.Vector2D(textX, textY), name, umw.Color.White);
					foreach (string line in unit.Kind.Description)
					{
						textY += font.FontSize + 2f;
						this.DrawText(new umw.Vector2D(textX, textY), line, umw.Color.LightGray);
					}
					textY += font.FontSize + 2f;
					this.DrawTeam(textX, textY, unit.pnum);
				}
				if (this.searchedObj == SelectedObjectType.Building)
				{
					DorsaNia.Game.Main.Building building = this.game.Main.m_BuildingManager.Buildings[this.searchedObjID];
					string name = building.Kind.Name;
					int maxTextLength = 0;
					int lineCount = 0;
					maxTextLength = Math.Max(maxTextLength, this.GetTeamTextLength(building.pnum));
					lineCount++;
					maxTextLength = Math.Max(maxTextLength, font.GetTextLength(name));
					lineCount++;
					foreach (string line in building.Kind.Description)
					{
						maxTextLength = Math.Max(maxTextLength, font.GetTextLength(line));
						lineCount++;
					}
					boxWidth = 2f + maxTextLength + 2f;
					boxHeight = 2f + (font.FontSize + 2f) * lineCount + 2f;
					base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
					float textX = boxPosition.X + 2f;
					float textY = boxPosition.Y + 2f;
					this.DrawText(new umw.Vector2D(textX, textY), name, umw.Color.White);
					foreach (string line in building.Kind.Description)
					{
						textY += font.FontSize + 2f;
						this.DrawText(new umw.Vector2D(textX, textY), line, umw.Color.LightGray);
					}
					textY += font.FontSize + 2f;
					this.DrawTeam(textX, textY, building.pnum);
				}
				// Resources show only a name and a type label, with no team line.
				if (this.searchedObj == SelectedObjectType.Resource)
				{
					DorsaNia.Game.Main.Resource resource = this.game.Main.resourceManager.Resources[this.searchedObjID];
					string name = resource.Kind.Name;
					string typeText = string.Empty;
					if (resource.Kind.type == 0)
					{
						typeText = "魔力源";
					}
					if (resource.Kind.type == 1)
					{
						typeText = "酒源";
					}
					if (resource.Kind.type == 2)
					{
						typeText = "信仰源";
					}
					int maxTextLength = 0;
					maxTextLength = Math.Max(maxTextLength, font.GetTextLength(name));
					maxTextLength = Math.Max(maxTextLength, font.GetTextLength(typeText));
					boxWidth = 2f + maxTextLength + 2f;
					boxHeight = 2f + (font.FontSize + 2f) * 2f + 2f;
					base.DrawRectangle(boxPosition, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, boxWidth, boxHeight), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
					float textX = boxPosition.X + 2f;
					float textY = boxPosition.Y + 2f;
					this.DrawText(new umw.Vector2D(textX, textY), name, umw.Color.White);
					textY += font.FontSize + 2f;
					this.DrawText(new umw.Vector2D(textX, textY), typeText, umw.Color.LightGray);
				}
			}
		}

		/// <summary>
		/// Measures the player name and team suffix as one string. This matches the width DrawTeam
		/// covers by drawing the two pieces side by side.
		/// </summary>
		private int GetTeamTextLength(int pnum)
		{
			string playerName = this.game.Main.Civilizations[pnum].PlayerName;
			string teamText = "(チーム" + this.game.Main.Civilizations[pnum].team.ToString() + ")";
			return CommonResource.Font.GetTextLength(playerName + teamText);
		}

		/// <summary>
		/// The name uses the player's light colour from GameSetting, indexed by pnum. The team
		/// suffix sits just past the measured name width and is White for the drawn player's team,
		/// Red otherwise.
		/// </summary>
		private void DrawTeam(float x, float y, int pnum)
		{
			string playerName = this.game.Main.Civilizations[pnum].PlayerName;
			string teamText = "(チーム" + this.game.Main.Civilizations[pnum].team.ToString() + ")";
			int playerNameLength = CommonResource.Font.GetTextLength(playerName);
			this.DrawText(new umw.Vector2D(x, y), playerName, GameSetting.PlayerLightColors[pnum]);
			if (DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, pnum, this.game.Main.Civilizations))
			{
				this.DrawText(new umw.Vector2D(x + playerNameLength, y), teamText, umw.Color.White);
				return;
			}
			this.DrawText(new umw.Vector2D(x + playerNameLength, y), teamText, umw.Color.Red);
		}

		/// <summary>
		/// Draws at the shared font's size, anchored top-left, at the top drawing priority.
		/// </summary>
		private void DrawText(umw.Vector2D pos, string text, umw.Color color)
		{
			base.DrawText(pos, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, text, CommonResource.Font.FontSize, color, CommonResource.Font, 2147483647);
		}
	}
}
