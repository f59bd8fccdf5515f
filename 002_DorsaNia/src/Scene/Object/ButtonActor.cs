/*
 * A clickable sprite that shows its selected texture while the mouse is strictly inside its
 * bounds, it is enabled, and no child scene is alive. Each update rebuilds the hit rectangle from
 * Position and CenterPosition. A press inside fires MouseDown with a click sound, then blocks
 * further presses for 12 updates. MouseUp fires once on the next release after such a press,
 * wherever the mouse is.
 */
using System;

using umw;

namespace DorsaNia.Scene
{
    class ButtonActor : Actor2DSprite
    {
        public event Action MouseDown;
        public event Action MouseUp;

        public Texture DisableButtonTexture { get; set; }
        public Texture MouseOverTexture { get; set; }
        public bool Enabled { get; set; }
        /// <summary>開いている子シーン。生きている間は入力を受け付けない</summary>
        public Scene2D ChildScene { get; set; }

        /// <summary>
        /// Updates left before another press may fire. It is set to 12 after MouseDown and counted
        /// down once per update.
        /// </summary>
        int restTime = 0;
        /// <summary>
        /// True from a fired MouseDown until the next Release state, so MouseUp only follows
        /// presses this button handled.
        /// </summary>
        bool pressed = false;

        RectF rect = new RectF();

        Texture texture;
        Texture textureSelected;

        public ButtonActor(Texture texture, Texture textureSelected)
        {
            this.texture = texture;
            this.textureSelected = textureSelected;

            // Both textures must exist and share one size, because the hit rectangle takes its
            // size from texture alone.
            if (texture == null || textureSelected == null)
            {
                throw new Exception();
            }

            if (texture.Size != textureSelected.Size)
            {
                throw new Exception();
            }

            rect.Width = texture.Size.X;
            rect.Height = texture.Size.Y;
            Enabled = true;
        }

        public override void OnUpdate()
        {
            if (restTime > 0)
            {
                restTime--;
            }

            Point2D mpos = Mouse.Position;

            // Any other anchor leaves the rectangle where it last was, which starts at (0,0).
            if (CenterPosition == CenterPosition.UpperLeft)
            {
                rect.X = Position.X;
                rect.Y = Position.Y;
            }
            else if (CenterPosition == CenterPosition.Center)
            {
                // A 100x40 texture at (300,200) gives a rectangle starting at (250,180).
                rect.X = Position.X - rect.Width / 2;
                rect.Y = Position.Y - rect.Height / 2;
            }

            //ボタン内にマウスがある場合
            if (rect.X + rect.Width > mpos.X && mpos.X > rect.X
                && rect.Y + rect.Height > mpos.Y && mpos.Y > rect.Y
                && Enabled && (ChildScene == null || !ChildScene.IsAlive))
            {
                Texture = textureSelected;

                //マウスが押されているとき
                if (Mouse.LeftState == MouseState.Press && restTime == 0)
                {
                    // With no MouseDown handler, a press plays no sound, starts no cooldown and
                    // never arms MouseUp.
                    if (MouseDown != null)
                    {
                        CommonResource.StaticSounds.GetSound("Click").Play();
                        MouseDown();
                        restTime = 12;
                        pressed = true;
                    }
                }
            }
            else
            {

                Texture = texture;

            }

            //押したボタンが離されたとき
            if (pressed && Mouse.LeftState == MouseState.Release)
            {
                pressed = false;
                if (MouseUp != null)
                {
                    MouseUp();
                }
            }
        }

        protected override void DrawActor()
        {
            base.DrawActor();

            // The optional overlays are drawn after the base sprite with its angle, scale, color,
            // blend and priority, whether or not the button is enabled or hovered.
            if (DisableButtonTexture!= null)
            {
                DrawRectangle(
        new umw.Vector2D(), umw.Vector2D.Zero,
            umw.CenterPosition.UpperLeft, Angle, Scale, umw.RectF.Zero,
            DisableButtonTexture.Size,
            DisableButtonTexture, new umw.Color[] { Color, Color, Color, Color }, AlphaBlend, DrawingPriority);
            }

            if (MouseOverTexture != null)
            {
                DrawRectangle(
        new umw.Vector2D(), umw.Vector2D.Zero,
        umw.CenterPosition.UpperLeft, Angle, Scale, umw.RectF.Zero,
        MouseOverTexture.Size,
        MouseOverTexture, new umw.Color[] { Color, Color, Color, Color }, AlphaBlend, DrawingPriority);
            }
        }

        /// <summary>
        /// This skips the constructor's null and size checks, and rect keeps the old size.
        /// </summary>
        public void SetTextures(Texture texture, Texture textureSelected)
        {
            this.texture = texture;
            this.textureSelected = textureSelected;
        }
    }
}
