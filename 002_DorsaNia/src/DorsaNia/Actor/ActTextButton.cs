/*
 * A text actor that, on each update, hit-tests the mouse against the box around its text. It
 * recolors the text and fires MouseDown on a left press, then ignores presses for 12 updates.
 */
using System;
using umw;

namespace DorsaNia.Actor
{
    /// <summary>
    /// 文字列のボタン（ButtonActor の文字版）。マウスが乗ると ColorOver の色になる
    /// </summary>
    class ActTextButton : Actor2DText
    {
        public event Action MouseDown;

        public bool Enabled { get; set; }
        public Color ColorNormal { get; set; }
        public Color ColorOver { get; set; }
        /// <summary>開いている子シーン。生きている間は入力を受け付けない</summary>
        public Scene2D ChildScene { get; set; }

        /// <summary>
        /// Cooldown counted in updates. A click sets it to 12 and each OnUpdate lowers it by one,
        /// so holding the button fires at most once every 12 updates.
        /// </summary>
        int restTime = 0;

        public ActTextButton()
        {
            CenterPosition = CenterPosition.Center;
            ColorNormal = Color.White;
            ColorOver = Color.White;
            Enabled = true;
        }

        public override void OnUpdate()
        {
            if (restTime > 0)
            {
                restTime--;
            }

            Point2D mpos = Mouse.Position;
            float width = Font.GetTextLength(Text);
            float height = Font.FontSize;
            float x = Position.X;
            float y = Position.Y;
            // Position is the text's center unless UpperLeft is set. Text 80 wide and 16 high at
            // (100, 50) gets a box from (60, 42) to (140, 58).
            if (CenterPosition != CenterPosition.UpperLeft)
            {
                x -= width / 2;
                y -= height / 2;
            }

            //文字列の上にマウスがある場合
            if (x + width > mpos.X && mpos.X > x
                && y + height > mpos.Y && mpos.Y > y
                && Enabled && (ChildScene == null || !ChildScene.IsAlive))
            {
                Color = ColorOver;

                //マウスが押されているとき
                if (Mouse.LeftState == MouseState.Press && restTime == 0)
                {
                    // With no handler attached, no sound plays and the cooldown does not start.
                    if (MouseDown != null)
                    {
                        CommonResource.StaticSounds.GetSound("Click").Play();
                        MouseDown();
                        restTime = 12;
                    }
                }
            }
            else
            {
                Color = ColorNormal;
            }
        }
    }

    /// <summary>ActTextButton の別名（OnlineLounge）</summary>
    class TextButtonActor : ActTextButton
    {
    }
}
