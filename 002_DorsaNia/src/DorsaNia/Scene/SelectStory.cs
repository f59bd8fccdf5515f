/*
 * Story selection screen. It loads its textures, fades in from a black cover and slides in one
 * button per unlocked stage and side story. The buttons stay disabled until the fade ends. Every
 * button leads to the shared `toNext` closure, which disables and slides out all buttons, fades
 * the music and the screen to black, then replaces this scene with the chosen one, or exits when
 * given null. `OnVanish` stops the selection music.
 */
using System;
using System.Linq;
using System.Media;
using umw;

namespace DorsaNia.Scene
{
    class SelectStory : Scene2D
    {
		private const int StageCount = 9;
		private const int HokouCount = 4;

		/// <summary>
		/// These static textures are reloaded on every `OnFirstSync` call, so each visit to this
		/// screen creates new textures.
		/// </summary>
		private static Texture background;

		private static Texture[] stages;
		private static Texture[] stagesOver;
		private static Texture ed;
		private static Texture edOver;

		private Texture cancel;
		private Texture cancelSelected;

		private static Texture[] hokous;
		private static Texture[] hokousOver;

		public SelectStory()
		{
		}

		public override void OnFirstSync()
		{
			Console.WriteLine("Scene:SelectStory:OnFirstSync:Start");

			cancel = GraphicsManager.CreateTexture("System/return.png");
			cancelSelected = GraphicsManager.CreateTexture("System/returnOver.png");

			background = GraphicsManager.CreateTexture("System/Story/Background.png");
			
			stages = new Texture[StageCount];
			stagesOver = new Texture[StageCount];
			for(int i = 0; i < StageCount; ++i)
			{
				stages[i] = GraphicsManager.CreateTexture("System/Story/Stage" + (i + 1).ToString() + ".png");
				stagesOver[i] = GraphicsManager.CreateTexture("System/Story/Stage" + (i + 1).ToString() + "Over.png");
			}
			hokous = new Texture[HokouCount];
			hokousOver = new Texture[HokouCount];
			for(int i = 0; i < HokouCount; ++i)
			{
				hokous[i] = GraphicsManager.CreateTexture("System/Story/Hokou" + (i + 1).ToString() + ".png");
				hokousOver[i] = GraphicsManager.CreateTexture("System/Story/Hokou" + (i + 1).ToString() + "Over.png");
			}
			ed = GraphicsManager.CreateTexture("System/Story/ED.png");
			edOver = GraphicsManager.CreateTexture("System/Story/EDOver.png");

			Actor2DSprite bg = new Actor2DSprite();
			bg.Texture = background;
			bg.CenterPosition = CenterPosition.LeftTop;
			AddActor(bg);

			// Full-screen black sprite drawn above everything at priority 255. Its fade to
			// transparent both reveals the screen and, when it finishes, enables the buttons.
			Actor2DSprite fadeA = new Actor2DSprite();
			fadeA.Src = new RectF(0, 0, 800, 600);
			fadeA.CenterPosition = CenterPosition.LeftTop;
			fadeA.Color = Color.Black;
			fadeA.DrawingPriority = 255;
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Smooth, EasingEnd.Smooth), 0, 30, delegate(Actor2D a)
			{
				foreach(var act in AllActors.Where(act => act is ButtonActor).Select(act => act as ButtonActor))
				{
					act.Enabled = true;
				}
			});
			AddActor(fadeA);

			// Shared by every button, so all exits run the same sequence: the scene is vanished
			// and the next one added only after the closing fade's completion callback.
			Action<Scene2D> toNext = delegate(Scene2D s){
				ResourceSound.GetStreamSound("SelectAny").FadeOut(2.0f);
				foreach(var act in AllActors.Where(act => act is ButtonActor).Select(act => act as ButtonActor))
				{
					act.Enabled = false;
					// Pushes each button 800 units to the right, off the 800-wide screen, while
					// the black cover fades in.
					act.AddMover(Actor2DMover.EasePositionTo(act.Position + new Vector2D(800, 0), (EasingStart)30, (EasingEnd)(-40)), 0, 20);
				};
				fadeA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Smooth, EasingEnd.Smooth), 0, 30, delegate(Actor2D a){
					this.BeVanished();
					if(s != null)
						Core.AddScene(s);
					else
						Core.Exit();
				});
			};

			for(int stageIndex = 0; stageIndex < StageCount; ++stageIndex)
			{
				// Stages unlock in a chain: the loop stops at the first stage whose predecessor is
				// not cleared. With only stage 1 cleared, stages 1 and 2 get buttons and the loop
				// breaks at index 2.
				if(stageIndex > 0 && !SaveData.StageCleared[stageIndex - 1])
					break;


				// The index is copied per iteration because a `for` loop variable is shared by
				// every closure; without the copy each handler would see the final loop value.
				int ind = stageIndex;
				// Stairs down and to the right: index 2 lands at (30+40, 40+92) = (70, 132). The
				// button starts 600 units to the left of this spot.
				Vector2D pos = new Vector2D(30.0f + 20.0f * stageIndex, 40.0f + 46.0f * stageIndex);

				ButtonActor a = new ButtonActor(stages[stageIndex], stagesOver[stageIndex]);
				a.CenterPosition = CenterPosition.LeftTop;
				a.Position = new Vector2D(pos.X - 600, pos.Y);
				a.Enabled = false;
				a.MouseDown += delegate(){
					switch(ind)
					{
						case 0:
							toNext(new Game.Stories.Story01());
							break;
						case 1:
							toNext(new Game.Stories.Story02());
							break;
						case 2:
							toNext(new Game.Stories.Story03());
							break;
						case 3:
							toNext(new Game.Stories.Story04());
							break;
						case 4:
							toNext(new Game.Stories.Story05());
							break;
						case 5:
							toNext(new Game.Stories.Story06());
							break;
						case 6:
							toNext(new Game.Stories.Story07());
							break;
						case 7:
							toNext(new Game.Stories.Story08());
							break;
						case 8:
							toNext(new Game.Stories.Story09());
							break;
					}
				};
				// The second argument grows with the index, so the buttons slide in one after
				// another.
				a.AddMover(Actor2DMover.EasePositionTo(pos, (EasingStart)30, (EasingEnd)(-40)), stageIndex * 2, 15);
				AddActor(a);
			}
			for(int hokouIndex = 0; hokouIndex < HokouCount; ++hokouIndex)
			{
				// Side-story buttons appear only once the third stage (index 2) is cleared, and
				// the `2 < hokouIndex` test stops the loop after index 2. That allows at most
				// three buttons, and the switch below handles exactly those three.
				if(!SaveData.StageCleared[2] || 2 < hokouIndex)
					break;


				int ind = hokouIndex;
				// Two columns 330 apart, with a new row every two buttons: index 1 sits at (340,
				// 480) and index 2 at (10, 526).
				Vector2D pos = new Vector2D(10.0f + 330.0f * (hokouIndex % 2), 480.0f + 46.0f * (hokouIndex / 2));

				ButtonActor a = new ButtonActor(hokous[hokouIndex], hokousOver[hokouIndex]);
				a.CenterPosition = CenterPosition.LeftTop;
				a.Position = new Vector2D(pos.X - 600, pos.Y);
				a.Enabled = false;
				a.MouseDown += delegate(){
					switch(ind)
					{
						case 0:
							toNext(new Game.Stories.Hokou01());
							break;
						case 1:
							toNext(new Game.Stories.Hokou02());
							break;
						case 2:
							toNext(new Game.Stories.Hokou03());
							break;
					}
				};
				a.AddMover(Actor2DMover.EasePositionTo(pos, (EasingStart)30, (EasingEnd)(-40)), 10 + hokouIndex * 5, 20);
				AddActor(a);
			}

			ButtonActor back = new ButtonActor(cancel, cancelSelected);
			back.Position = new Vector2D(750, 550);
			back.MouseDown += delegate(){
				// Going back passes a new `Title` scene through the same fade-out path as the
				// story buttons.
				toNext(new Title());

			};
			AddActor(back);

			AddActor(new CursorActor());

			// The selection music is faded in and started here; both `toNext` (fade out) and
			// `OnVanish` (stop) act on the same "SelectAny" stream.
			ResourceSound.GetStreamSound("SelectAny").FadeIn(2.0f, 1.0f);
			ResourceSound.GetStreamSound("SelectAny").Play(-1);

			Console.WriteLine("Scene:SelectStory:OnFirstSync:End");
		}

		public override void OnVanish()
		{
		    ResourceSound.GetStreamSound("SelectAny").Stop();
		}
	}
}
