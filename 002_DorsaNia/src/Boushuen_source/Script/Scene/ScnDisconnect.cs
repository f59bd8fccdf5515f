/*
 * Shows a disconnection screen: a background picture, a fixed heading and the reason text passed
 * to the constructor, all fading in together. After a short delay it waits for a left, right or
 * wheel mouse press, vanishes, and on vanishing queues a new Title scene.
 */
using umw;

namespace DorsaNia.Scene
{
    internal class ScnDisconnect : Scene2D
    {
        private Texture disconnectTex;
        private int count;

        /// <summary>
        /// <param name="text">切断原因。</param>
        /// </summary>
        public ScnDisconnect(string text)
        {
            this.text = text;
            this.Priority = 20;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the reason passed in replaces
        /// this empty default before OnFirstSync puts it on screen as the lower text line.
        /// </summary>
        private string text = string.Empty;

        public override void OnFirstSync()
        {
            disconnectTex = GraphicsManager.CreateTexture("System/Disconnect.png");

            Actor2DSprite backA = new Actor2DSprite();
            backA.Texture = disconnectTex;
            backA.CenterPosition = CenterPosition.LeftOrTop;
            backA.Color.A = 0;
            // All three actors start at alpha 0 and get the same 5-frame fade to full alpha
            // starting at frame 0, so they appear together.
            backA.AddMover(Actor2DMover.EaseAlphaTo(1), 0, 5, null);
            AddActor(backA);

            Actor2DText titleTextA = new Actor2DText();
            titleTextA.Font = CommonResource.BigFont;
            titleTextA.Text = "ネットワークが切断されました。";
            titleTextA.CenterPosition = CenterPosition.Center;
            titleTextA.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y * 0.25f);
            titleTextA.Color.A = 0;
            titleTextA.AddMover(Actor2DMover.EaseAlphaTo(1), 0, 5, null);
            this.AddActor(titleTextA);

            // 切断理由
            Actor2DText textA = new Actor2DText();
            textA.Font = CommonResource.Font;
            textA.Text = this.text;
            textA.CenterPosition = CenterPosition.Center;
            textA.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y * 0.6f);
            textA.Color.A = 0;
            textA.AddMover(Actor2DMover.EaseAlphaTo(1), 0, 5, null);
            this.AddActor(textA);
        }

        public override void OnUpdated()
        {
            // チラつき防止のため。
            count++;
            // Input is ignored until more than 60 updates have passed, so it is first checked on
            // the 61st update.
            if (count > 60)
            {
                if (Mouse.LeftState == MouseState.Push ||
                    Mouse.WheelState == MouseState.Push ||
                    Mouse.RightState == MouseState.Push)
                {
                    BeVanished();
                }
            }
        }

        public override void OnVanish()
        {
            // Vanishing through the input check above is followed by a new Title scene.
            Core.AddScene(new Title());
        }
    }
}
