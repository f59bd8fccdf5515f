using System;

namespace DorsaNia.Game
{
	internal class ActCursor : umw.Actor2DSprite
	{
		private enum Drawn
		{
			None,
			GetResource,
			EnemyUnit,
			EnemyBuilding,
			SelfIn,
			SelfBuilding
		}

		private const int shownTime = 5;

		private const int battleFieldBottom = 420;

		private ScnGame game;

		private umw.Point2D mousePos;

		private SelectedObjectType searchedObj;

		private int searchedObjID;

		private int sleepingTime;

		private SelectedObjectType focusObjType;

		private int focusObjID;

		private bool isFocusMode;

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
				if (umw.Mouse.DoubleClickedLeft)
				{
					this.isFocusMode = true;
					if (this.isFocusMode)
					{
						this.game.Main.Calculator.GetPositionObject(this.mousePos.X + this.game.DrawnUser.AllScreenX, this.mousePos.Y + this.game.DrawnUser.AllScreenY, this.game.Main.DrawnUserNumber, out this.focusObjType, out this.focusObjID, true);
					}
				}
				if (umw.Mouse.WheelState == umw.MouseState.Push)
				{
					this.isFocusMode = false;
				}
				if (this.isFocusMode && this.focusObjType == SelectedObjectType.Unit)
				{
					DorsaNia.Game.Main.Unit unit = this.game.Main.m_UnitManager.Units[this.focusObjID];
					if (unit.Alives())
					{
						this.game.SetSight(0, unit.PositionX, unit.PositionY);
					}
				}
			}
			bool flag = false;
			if (umw.Mouse.LeftState != umw.MouseState.None)
			{
				flag = true;
			}
			if (umw.Mouse.RightState != umw.MouseState.None)
			{
				flag = true;
			}
			if (umw.Mouse.WheelState != umw.MouseState.None)
			{
				flag = true;
			}
			if (this.mousePos == umw.Mouse.Position && !flag)
			{
				this.sleepingTime++;
			}
			else
			{
				this.mousePos = umw.Mouse.Position;
				this.Position.X = this.mousePos.X;
				this.Position.Y = this.mousePos.Y;
				this.CenterOffset.X = 2f;
				this.CenterOffset.Y = 2f;
				this.sleepingTime = 0;
			}
			this.game.Main.Calculator.GetPositionObject(this.mousePos.X + this.game.DrawnUser.AllScreenX, this.mousePos.Y + this.game.DrawnUser.AllScreenY, this.game.Main.DrawnUserNumber, out this.searchedObj, out this.searchedObjID, true);
			base.Texture = this.cursor;
			this.drawn = ActCursor.Drawn.None;
			if (this.Position.Y > 420f)
			{
				return;
			}
			DorsaNia.Game.Main.Unit unit2 = this.game.DrawnUser.main.Civilizations[this.game.Main.DrawnUserNumber].SUnit[0];
			if ((object)unit2 != null && this.game.Main.DrawnUserNumber == unit2.pnum)
			{
				if (unit2.Category.Pattern[0])
				{
					if (this.searchedObj == SelectedObjectType.Unit)
					{
						DorsaNia.Game.Main.Unit unit3 = this.game.Main.m_UnitManager.Units[this.searchedObjID];
						if (!DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, unit3.pnum, this.game.Main.Civilizations))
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
				if (unit2.Category.Pattern[1])
				{
					if (this.searchedObj == SelectedObjectType.Unit)
					{
						DorsaNia.Game.Main.Unit unit4 = this.game.Main.m_UnitManager.Units[this.searchedObjID];
						if (!DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, unit4.pnum, this.game.Main.Civilizations))
						{
							base.Texture = this.cursorAttack;
							this.drawn = ActCursor.Drawn.EnemyUnit;
						}
					}
					if (this.searchedObj == SelectedObjectType.Building)
					{
						DorsaNia.Game.Main.Building building2 = this.game.Main.m_BuildingManager.Buildings[this.searchedObjID];
						if (DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, building2.pnum, this.game.Main.Civilizations))
						{
							if (building2.IsCompleted() && building2.Category.Station && building2.pnum == this.game.Main.DrawnUserNumber)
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
			if (umw.Mouse.ClickedLeft || umw.Mouse.ClickedWheel || umw.Mouse.ClickedRight)
			{
				this.Color = umw.Color.LightGray;
				return;
			}
			this.Color = umw.Color.White;
		}

		public override void OnDraw()
		{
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
			umw.Vector2D vector2D = new umw.Vector2D(30f, 5f);
			float num = 0f;
			float num2 = 0f;
			if (this.drawn == ActCursor.Drawn.EnemyUnit)
			{
				DorsaNia.Game.Main.Unit unit = this.game.Main.m_UnitManager.Units[this.searchedObjID];
				string name = unit.Kind.Name;
				string text = ((int)Math.Ceiling((double)unit.HP)).ToString() + "/" + unit.Kind.v.HP.ToString();
				string text2 = "右クリックで敵を攻撃します";
				int num3 = 0;
				num3 = Math.Max(num3, this.GetTeamTextLength((int)unit.pnum));
				num3 = Math.Max(num3, font.GetTextLength(name));
				num3 = Math.Max(num3, font.GetTextLength(text));
				num3 = Math.Max(num3, font.GetTextLength(text2));
				num = 2f + (float)num3 + 2f;
				num2 = 2f + (font.FontSize + 2f) * 4f + 2f;
				base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float num4 = vector2D.X + 2f;
				float num5 = vector2D.Y + 2f;
				this.DrawText(new umw.Vector2D(num4, num5), name, umw.Color.White);
				num5 += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(num4, num5), text, umw.Color.White);
				num5 += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(num4, num5), text2, umw.Color.LightGray);
				num5 += font.FontSize + 2f;
				this.DrawTeam(num4, num5, (int)unit.pnum);
			}
			if (this.drawn == ActCursor.Drawn.EnemyBuilding)
			{
				DorsaNia.Game.Main.Building building = this.game.Main.m_BuildingManager.Buildings[this.searchedObjID];
				string name2 = building.Kind.Name;
				string text3 = ((int)Math.Ceiling((double)building.HP)).ToString() + "/" + building.Kind.v.HP.ToString();
				string text4 = "右クリックで敵を攻撃します";
				int num6 = 0;
				num6 = Math.Max(num6, this.GetTeamTextLength((int)building.pnum));
				num6 = Math.Max(num6, font.GetTextLength(name2));
				num6 = Math.Max(num6, font.GetTextLength(text3));
				num6 = Math.Max(num6, font.GetTextLength(text4));
				num = 2f + (float)num6 + 2f;
				num2 = 2f + (font.FontSize + 2f) * 4f + 2f;
				base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float num7 = vector2D.X + 2f;
				float num8 = vector2D.Y + 2f;
				this.DrawText(new umw.Vector2D(num7, num8), name2, umw.Color.White);
				num8 += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(num7, num8), text3, umw.Color.White);
				num8 += font.FontSize + 2f;
				this.DrawText(new umw.Vector2D(num7, num8), text4, umw.Color.White);
				num8 += font.FontSize + 2f;
				this.DrawTeam(num7, num8, (int)building.pnum);
			}
			if (this.drawn == ActCursor.Drawn.SelfBuilding)
			{
				string text5 = string.Empty;
				text5 = "右クリックで建築物の建設を行います。";
				int num9 = 0;
				num9 = Math.Max(num9, font.GetTextLength(text5));
				num = 2f + (float)num9 + 2f;
				num2 = 2f + (font.FontSize + 2f) * 1f + 2f;
				base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float x = vector2D.X + 2f;
				float y = vector2D.Y + 2f;
				this.DrawText(new umw.Vector2D(x, y), text5, umw.Color.LightGray);
			}
			if (this.drawn == ActCursor.Drawn.SelfIn)
			{
				string text6 = string.Empty;
				text6 = "右クリックで建築物に駐留します。";
				int num10 = 0;
				num10 = Math.Max(num10, font.GetTextLength(text6));
				num = 2f + (float)num10 + 2f;
				num2 = 2f + (font.FontSize + 2f) * 1f + 2f;
				base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float x2 = vector2D.X + 2f;
				float y2 = vector2D.Y + 2f;
				this.DrawText(new umw.Vector2D(x2, y2), text6, umw.Color.LightGray);
				return;
			}
			if (this.drawn == ActCursor.Drawn.GetResource)
			{
				DorsaNia.Game.Main.Resource resource = this.game.Main.resourceManager.Resources[this.searchedObjID];
				string text7 = string.Empty;
				if (resource.Kind.type == 0)
				{
					text7 = "右クリックで魔力を回収します";
				}
				if (resource.Kind.type == 1)
				{
					text7 = "右クリックで酒を回収します";
				}
				if (resource.Kind.type == 2)
				{
					text7 = "右クリックで信仰を回収します";
				}
				int num11 = 0;
				num11 = Math.Max(num11, font.GetTextLength(text7));
				num = 2f + (float)num11 + 2f;
				num2 = 2f + (font.FontSize + 2f) * 1f + 2f;
				base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
				float x3 = vector2D.X + 2f;
				float y3 = vector2D.Y + 2f;
				this.DrawText(new umw.Vector2D(x3, y3), text7, umw.Color.LightGray);
				return;
			}
			if (this.drawn == ActCursor.Drawn.None)
			{
				if (this.searchedObj == SelectedObjectType.Unit)
				{
					DorsaNia.Game.Main.Unit unit2 = this.game.Main.m_UnitManager.Units[this.searchedObjID];
					string text8 = unit2.Kind.Name;
					int num12 = 0;
					int num13 = 0;
					num12 = Math.Max(num12, this.GetTeamTextLength((int)unit2.pnum));
					num13++;
					num12 = Math.Max(num12, font.GetTextLength(text8));
					num13++;
					foreach (string text9 in unit2.Kind.Description)
					{
						num12 = Math.Max(num12, font.GetTextLength(text9));
						num13++;
					}
					num = 2f + (float)num12 + 2f;
					num2 = 2f + (font.FontSize + 2f) * (float)num13 + 2f;
					base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
					float x4 = vector2D.X + 2f;
					float num14 = vector2D.Y + 2f;
					this.DrawText(new umw.Vector2D(x4, num14), text8, umw.Color.White);
					foreach (string value in unit2.Kind.Description)
					{
						num14 += font.FontSize + 2f;
						this.DrawText(new umw.Vector2D(x4, num14), value, umw.Color.LightGray);
					}
					num14 += font.FontSize + 2f;
					this.DrawTeam(x4, num14, (int)unit2.pnum);
				}
				if (this.searchedObj == SelectedObjectType.Building)
				{
					DorsaNia.Game.Main.Building building2 = this.game.Main.m_BuildingManager.Buildings[this.searchedObjID];
					string text10 = building2.Kind.Name;
					int num15 = 0;
					int num16 = 0;
					num15 = Math.Max(num15, this.GetTeamTextLength((int)building2.pnum));
					num16++;
					num15 = Math.Max(num15, font.GetTextLength(text10));
					num16++;
					foreach (string text11 in building2.Kind.Description)
					{
						num15 = Math.Max(num15, font.GetTextLength(text11));
						num16++;
					}
					num = 2f + (float)num15 + 2f;
					num2 = 2f + (font.FontSize + 2f) * (float)num16 + 2f;
					base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
					float x5 = vector2D.X + 2f;
					float num14 = vector2D.Y + 2f;
					this.DrawText(new umw.Vector2D(x5, num14), text10, umw.Color.White);
					foreach (string value2 in building2.Kind.Description)
					{
						num14 += font.FontSize + 2f;
						this.DrawText(new umw.Vector2D(x5, num14), value2, umw.Color.LightGray);
					}
					num14 += font.FontSize + 2f;
					this.DrawTeam(x5, num14, (int)building2.pnum);
				}
				if (this.searchedObj == SelectedObjectType.Resource)
				{
					DorsaNia.Game.Main.Resource resource2 = this.game.Main.resourceManager.Resources[this.searchedObjID];
					string name3 = resource2.Kind.Name;
					string text12 = string.Empty;
					if (resource2.Kind.type == 0)
					{
						text12 = "魔力源";
					}
					if (resource2.Kind.type == 1)
					{
						text12 = "酒源";
					}
					if (resource2.Kind.type == 2)
					{
						text12 = "信仰源";
					}
					int num17 = 0;
					num17 = Math.Max(num17, font.GetTextLength(name3));
					num17 = Math.Max(num17, font.GetTextLength(text12));
					num = 2f + (float)num17 + 2f;
					num2 = 2f + (font.FontSize + 2f) * 2f + 2f;
					base.DrawRectangle(vector2D, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, num, num2), null, this.backColors, umw.AlphaBlend.Transparent, 2147483647);
					float x6 = vector2D.X + 2f;
					float num14 = vector2D.Y + 2f;
					this.DrawText(new umw.Vector2D(x6, num14), name3, umw.Color.White);
					num14 += font.FontSize + 2f;
					this.DrawText(new umw.Vector2D(x6, num14), text12, umw.Color.LightGray);
				}
			}
		}

		private int GetTeamTextLength(int pnum)
		{
			string playerName = this.game.Main.Civilizations[pnum].PlayerName;
			string text = "(チーム" + this.game.Main.Civilizations[pnum].team.ToString() + ")";
			return CommonResource.Font.GetTextLength(playerName + text);
		}

		private void DrawTeam(float x, float y, int pnum)
		{
			string playerName = this.game.Main.Civilizations[pnum].PlayerName;
			string text = "(チーム" + this.game.Main.Civilizations[pnum].team.ToString() + ")";
			int textLength = CommonResource.Font.GetTextLength(playerName);
			this.DrawText(new umw.Vector2D(x, y), playerName, GameSetting.PlayerLightColors[pnum]);
			if (DorsaNia.Game.Main.Utls.SameTeam(this.game.Main.DrawnUserNumber, pnum, this.game.Main.Civilizations))
			{
				this.DrawText(new umw.Vector2D(x + (float)textLength, y), text, umw.Color.White);
				return;
			}
			this.DrawText(new umw.Vector2D(x + (float)textLength, y), text, umw.Color.Red);
		}

		private void DrawText(umw.Vector2D pos, string text, umw.Color color)
		{
			base.DrawText(pos, umw.Vector2D.Zero, umw.CenterPosition.UpperLeft, text, CommonResource.Font.FontSize, color, CommonResource.Font, 2147483647);
		}
	}
}
