/*
 * Shows the logo screen. It starts the latest-version check, fades in and plays the Logo stream,
 * and draws the logo under a full-screen black cover. The cover fades out in a mover starting at 0
 * with length 15, then fades back in from 45. When that second fade ends, the scene vanishes, and
 * OnVanish queues Title and stops the sound.
 */
using System;
using umw;

namespace DorsaNia.Scene {
	/// <summary>ロゴ画面</summary>
	internal class Logo:Scene2D {
		static Texture logo;

		public override void OnFirstSync() {
            Version.StartGettingLatestVersion();

			logo = GraphicsManager.CreateTexture("System/Logo.png");
            StreamSound sound = ResourceSound.GetStreamSound("Logo");
            // A missing sound stops the logo screen with an exception instead of running silently.
            if (sound == null) {
                throw new Exception("ロゴ画面のBGMが読み込めません。");
            }
			sound.FadeIn(2, 1);
			sound.Play(0);

			// 挿絵
            var insertion = new Actor2DSprite {
                Texture = logo,
                CenterPosition = CenterPosition.LEFT_UP
            };
            AddActor(insertion);

			// フェード
            var fade = new Actor2DSprite {
                Src = new RectF(0, 0, 800, 600),
                CenterPosition = CenterPosition.LEFT_UP,
                Color = Color.Black
            };
			fade.AddMover(
				Actor2DMover.EaseAlphaTo(0.0f, EasingStart.MAX, EasingEnd.MAX),
				0, 15, null
			);
			fade.AddMover(
				Actor2DMover.EaseAlphaTo(1.0f, EasingStart.MAX, EasingEnd.MAX),
				45, 15, delegate(Actor2D a) { BeVanished(); }
			);
			AddActor(fade);
		}

		public override void OnVanish() {
			Core.AddScene(new Title());
            
            // The sound is looked up again by name because OnFirstSync kept it only in a local
            // variable.
            ResourceSound.GetStreamSound("Logo").Stop();
		}

		public override void OnDestruct() {
			base.OnDestruct();
		}
	}
}
