/*
 * Draws a mouse cursor sprite above everything else and counts how long the mouse stays still.
 * Once the mouse has been idle for 20 updates and Text holds lines, OnDraw shows them as a tooltip
 * box beside the cursor. Any movement or button state clears Text, so tooltip text must be set
 * again after each move.
 */
using System;
using System.Linq;
using umw;

namespace DorsaNia.Scene
{
    class CursorActor : Actor2DSprite
    {
        public bool ShowMessage { get; set; }

        public string[] Text{ get; set; }

        /// <summary>
        /// Number of consecutive updates with no movement and no button activity; reset to 0 on
        /// activity.
        /// </summary>
        public int SleepingTime { get; private set; }

        Color[] backColors = new Color[4];

        const int shownTime = 20;

        Point2D mousePos;


        public CursorActor()
        {
            Texture = umw.GraphicsManager.CreateTexture("System/Cursor.png");

            this.CenterPosition = CenterPosition.Upper_Left;

            DrawingPriority = int.MaxValue;

            ShowMessage = true;

            for (int i = 0; i < 4; ++i)
            {
                // Every corner of the tooltip background is black at 0.7 alpha.
                backColors[i] = new Color(0f, 0f, 0f, 0.7f);
            }
        }


        public override void OnUpdate()
        {

            bool down = false;
            // Any non-Free state of the left, right or wheel button counts as activity.
            if (umw.Mouse.LeftState != umw.MouseState.Free) down = true;
            if (umw.Mouse.RightState != umw.MouseState.Free) down = true;
            if (umw.Mouse.WheelState != umw.MouseState.Free) down = true;

            if (mousePos == umw.Mouse.Position && !down)
            {
                SleepingTime += 1;
            }
            else
            {
                mousePos = umw.Mouse.Position;
                Position.X = mousePos.X;
                Position.Y = mousePos.Y;
                CenterOffset.X = 2f;
                CenterOffset.Y = 2f;
                SleepingTime = 0;
                // The tooltip text is dropped on every movement or button press.
                Text = null;
            }

            // The cursor is tinted LightGray on a click and White otherwise.
            if (umw.Mouse.ClickedLeft || umw.Mouse.ClickedWheel || umw.Mouse.ClickedRight)
            {
                Color = umw.Color.LightGray;
            }
            else
            {
                Color = umw.Color.White;
            }
                
        }
        public override void OnDraw()
        {
            
            

            if (!ShowMessage) return;
            // Nothing is drawn until 20 idle updates have passed, or when there is no text.
            if (SleepingTime < shownTime) return;
            if (Text == null) return;
            if (Text.Length == 0) return;
            umw.Font font = CommonResource.Font;

            // テキスト表示初期位置
            Vector2D vec = new Vector2D(25.0f, 5.0f);
            float width = 0.0f;
            float height = 0.0f;
            int length = 0;
            int ii = 0;
            foreach (string tex in Text)
            {
                length = System.Math.Max(length, font.GetTextLength(tex));
                ++ii;
            }


            // The box is the widest line plus 2 px of padding on each side. Its height is 4 plus
            // (FontSize + 2) per line; two lines at size 12 give 32.
            width = 2.0f + (float)length + 2.0f;
            height = 2.0f + (font.FontSize + 2.0f) * (float)ii + 2.0f;

            // In the right or bottom half of the display the box flips to the other side of the
            // cursor. A 104-px-wide box gives X = 25 - 134 = -109.
            if (Position.X > umw.Core.DisplaySize.X / 2)
            {
                vec.X -= (width + 30f);
            }

            if (Position.Y > umw.Core.DisplaySize.Y / 2)
            {
                vec.Y -= (height + 10f);
            }


            DrawRectangle(vec, umw.Vector2D.Zero,  umw.CenterPosition.Upper_Left, 0f, new umw.Vector2D(1f, 1f), new umw.RectF(0f, 0f, width, height), null, backColors,  AlphaBlend.LogicalButNotMinus, int.MaxValue);
            float x = vec.X + 2.0f;
            // y starts one line height above the first row, so the first increment puts it at
            // vec.Y + 2.
            float y = vec.Y + 2.0f - font.FontSize - 2.0f;
            foreach (string text in Text)
            {
                y += font.FontSize + 2.0f;
                DrawText(new umw.Vector2D(x, y), text, umw.Color.LightGray);
            }
        }

        /// <summary>
        /// Draws at the highest priority so tooltip text appears above every other actor.
        /// </summary>
        void DrawText(umw.Vector2D pos, string text, umw.Color color)
        {
            base.DrawText(pos, umw.Vector2D.Zero, umw.CenterPosition.Upper_Left, text, CommonResource.Font.FontSize, color, CommonResource.Font, int.MaxValue);
        }
    }
}
