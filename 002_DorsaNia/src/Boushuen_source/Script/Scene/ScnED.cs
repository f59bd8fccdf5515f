/*
 * Runs the ending. After a short pause it plays two scripted conversations through the talking
 * queue of ScnEDBase, switching from the battle BGM to the ED stream between them. It then scrolls
 * a staff roll upward and, once the roll has left the screen, fades in a final picture that a
 * click, Enter or Space dismisses. GetUpdateMethod is the coroutine that drives these steps;
 * OnUpdated counts frames and feeds it the scroll speed, OnDraw draws the roll and detects its
 * end, and OnVanish saves the clear and returns to Title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Scene
{
	/// <summary>
	/// テキストと大きさをセットにして格納しておくクラス。
	/// </summary>
	class TextAndSize
	{
		public string Text { get; private set; }
		/// <summary>
		/// Size is used both as the font size and as the vertical step to the next entry when the
		/// roll is drawn in OnDraw.
		/// </summary>
		public int Size { get; private set; }
		
		public TextAndSize(string text, int size)
		{
			this.Text = text;
			this.Size = size;
		}
	}

	/// <summary>
	/// エンディングフェーズのシーン。
	/// </summary>
	class ScnED : ScnEDBase
	{
		/// <summary>
		/// These are counts of updates. TwoSeconds is the wait between fading out the battle BGM
		/// and starting the ED stream. EDBGMTime and EndingTextureShowTime set the scroll deadline
		/// computed in GetUpdateMethod.
		/// </summary>
		private const int TwoSeconds = 60;
		private const int EDBGMTime = 3000;
		private const int EndingTextureShowTime = 300;
		
        

		private Texture アリス;
		private Texture 霊夢;
		private Texture 魔理沙;
		private Texture 萃香;

		/// <summary>
		/// int.MaxValue means the event has not happened yet. OnDraw sets whenIsStaffrollEnd once
		/// the roll has fully left the screen, and GetUpdateMethod sets whenBeginEDBGM when the ED
		/// stream starts.
		/// </summary>
		private int whenIsStaffrollEnd = int.MaxValue;
		private int whenBeginEDBGM = int.MaxValue;

		/// <summary>
		/// スタッフロールに表示する全ての文字列。
		/// </summary>
		private readonly List<TextAndSize> staffs;

		/// <summary>
		/// Counts OnUpdated calls for this class; it is a separate field from the private counter
		/// of the same name in ScnEDBase.
		/// </summary>
		private int frame;
		/// <summary>
		/// ScrollSpeedPerFrame is computed once, after the second conversation. OnUpdated copies it
		/// every frame into scrollSpeadPerFrame, which the scroll loop adds to textPosY. textPosY
		/// is how far the roll has moved up, in pixels.
		/// </summary>
		private float ScrollSpeedPerFrame;
		private float scrollSpeadPerFrame;
		private float textPosY;
		private Actor2DSprite endingTexture;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public ScnED()
		{
			// スタッフロールの準備

			staffs = new List<TextAndSize>();

			// Tab-prefixed entries are names under the heading above them, and empty strings are
			// blank gaps. Every entry uses size 24, so the roll's height is 24 times the entry
			// count.
			staffs.AddRange(new[] {
				new TextAndSize("主犯", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tAlder", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("プログラム", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tAlder", 24),
				new TextAndSize("\tBirch", 24),
				new TextAndSize("\tCedar", 24),
				new TextAndSize("\tDahlia", 24),
				new TextAndSize("\tElm", 24),
				new TextAndSize("\tFern", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("スクリプト", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tGorse", 24),
				new TextAndSize("\tDahlia", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("バランス調整", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tDahlia", 24),
				new TextAndSize("\tHazel", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("ストーリー", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tIris", 24),
                new TextAndSize("\tCedar", 24),
                new TextAndSize("\tElm", 24),
                new TextAndSize("\tGorse", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

                new TextAndSize("キャラクターグラフィック", 24),
                new TextAndSize("", 24),
				new TextAndSize("\tElm", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("ドット", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tJuniper", 24),
				new TextAndSize("\tKale", 24),
                new TextAndSize("\tLaurel", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("システムグラフィック", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tAlder", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("マップグラフィック", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tAlder", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

                new TextAndSize("エフェクト", 24),
                new TextAndSize("", 24),
				new TextAndSize("\tJuniper", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

                new TextAndSize("パッケージ", 24),
                new TextAndSize("", 24),
				new TextAndSize("\tElm", 24),
				new TextAndSize("\tAlder", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("BGM", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tMaple", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("効果音", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tNettle Sounds", 24),
				new TextAndSize("\tMaple", 24),
				new TextAndSize("\tOak", 24),
				new TextAndSize("\tPine", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("EDテーマ", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tヨイヤヨイヤ", 24),
				new TextAndSize("\tボーカル：Pine", 24),
				new TextAndSize("\t作詞：Pine、Oak", 24),
				new TextAndSize("\t編曲：Quince", 24),
				new TextAndSize("\t原曲：砕月、萃夢想", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),


				new TextAndSize("テストプレイヤー", 24),
				new TextAndSize("", 24),
				new TextAndSize("\tHazel", 24),
				new TextAndSize("\tRowan", 24),
				new TextAndSize("\tSage", 24),
				new TextAndSize("\tThyme", 24),
				new TextAndSize("\tUmber", 24),
				new TextAndSize("\tViolet", 24),
				new TextAndSize("\tDahlia", 24),
                new TextAndSize("\tWillow", 24),
                new TextAndSize("\tYarrow", 24),
                new TextAndSize("\tMaple", 24),
                new TextAndSize("\tZinnia", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

                new TextAndSize("サーバー管理", 24),
                new TextAndSize("", 24),
                new TextAndSize("\tAster", 24),
				new TextAndSize("\tDahlia", 24),
				new TextAndSize("", 24),
				new TextAndSize("", 24),

				new TextAndSize("スペシャルサンクス", 24),
				new TextAndSize("\t凹してくれた人", 24),
				new TextAndSize("\t凸してくれた人", 24),
			});
		}
		

		#region Conversation

		/// <summary>
		/// 会話その１
		/// </summary>
		private void Conversation1()
		{
			// Each SetHuman or SetText call only enqueues an action; nothing appears until
			// UpdateTalking runs the queue. Portraits use isSync false and never block. Each
			// SetText uses the default sync, so it holds the queue until its type-on reveal
			// finishes.
			SetHuman(1, アリス, false);
			SetText("【アリス】\n何とか異変を解決できたようね。");
			SetHuman(0, 霊夢, false);
			SetText("【霊夢】\n今頃何しに来たの？もう全部終わっちゃったわよ？");
			SetHuman(1, アリス, false);
			// SystemData.MyName is joined into the string when the action is queued, not when the
			// line is shown.
			SetText("【アリス】\nそうね。・・・あら？" + SystemData.MyName + "じゃない。帰ってなかったの？");
			SetHuman(0, 霊夢, false);
			SetText("【霊夢】\nあ、すっかり忘れてた。そういや外の世界の人だったんだっけ。");
			SetHuman(2, 魔理沙, false);
			SetText("【魔理沙】\n思えば" + SystemData.MyName + "にはすっかり世話になったな。助かったよ。");
			SetHuman(0, 萃香, false);
			SetText("【萃香】\nいろいろと名残惜しいねえ。このまま幻想郷にいても別に構わないんじゃない？");
			SetHuman(1, アリス, false);
			SetText("【アリス】\n" + SystemData.MyName + "にも他にやることがあるかもしれないし、無理に引き止めちゃいけないんだろうけどね。");
			SetHuman(0, 霊夢, false);
			SetText("【霊夢】\n準備がよかったらすぐにでも外の世界へ送ってあげられるけど・・・どうする？");

			// Fades every slot out and drops its texture, so the lines after it start from an
			// empty stage.
			ClearHuman();

			SetText("・・・");
			SetHuman(0, 霊夢, false);
			SetText("【霊夢】\nそう、そういうことなら名残惜しいけどお別れね。あちらの方向に行けば、元の世界に戻れるわ。");
			SetText("【霊夢】\nそれじゃね、さよなら。");
			SetHuman(2, 魔理沙, false);
			SetText("【魔理沙】\nさよならだぜ。");
			SetHuman(1, アリス, false);
			SetText("【アリス】\nさようなら。");
			SetHuman(0, 萃香, false);
			SetText("【萃香】\nそれじゃさよなら～。");

			ClearHuman();
		}

		/// <summary>
		/// 会話その２
		/// </summary>
		private void Conversation2()
		{
			SetHuman(0, 霊夢, false);
			SetText("【霊夢】\nところで、あんた何しにきたのよ？");
			SetHuman(1, アリス, false);
			SetText("【アリス】\nいろいろと調べ物をしててね。龍って知ってる？");
			SetHuman(2, 魔理沙, false);
			SetText("【魔理沙】\n龍って言えば幻想郷の最高神だろ？この幻想郷を創ったっていう・・・。");
			SetHuman(1, アリス, false);
			SetText("【アリス】\nそう。もし逆鱗に触れてしまったら幻想郷がどうなるかわからないと謂われるあれね。");
			SetHuman(0, 萃香, false);
			SetText("【萃香】\nで、その龍がどうしたの？");
			SetHuman(1, アリス, false);
			SetText("【アリス】\n本物かどうかはわからないけど、似たような姿を見かけたって噂があってね。");
			SetHuman(0, 霊夢, false);
			SetText("【霊夢】\n本物を誰も見たことがないのに、似たような姿ってどういうこと？");
			SetHuman(1, アリス, false);
			SetText("【アリス】\nなんでも本人がそう言ってたんだって。");
			SetText("【アリス】\nもっとも内容が内容だし、見るからに酔っ払ってたからほとんど誰も相手にしてなかったらしいけどね。");
			SetHuman(2, 魔理沙, false);
			SetText("【魔理沙】\n面倒な酔っ払いもいたもんだな。そういやさっきの奴も何か酔っ払ってたみたいだが・・・？");
			SetHuman(0, 萃香, false);
			SetText("【萃香】\nこれだけ大規模に酒気を出してたんだから、かなり力のあるのは間違いないけど・・・。");
			// Slot 2 just gets a different texture here; SetHuman swaps it and fades the slot back
			// to full alpha.
			SetHuman(2, 霊夢, false);
			SetText("【霊夢】\n今となっては確かめるすべもないわね。異変も解決したし、もうどうでもよくなったわ。");
			SetHuman(0, 萃香, false);
			SetText("【萃香】\nさて、異変が解決したことだし打ち上げでも始めようか。");
			SetHuman(2, 魔理沙, false);
			SetText("【魔理沙】\nあれだけ酒気を浴びたのにすぐに宴会とは・・・底なしだぜ。");
			SetHuman(1, アリス, false);
			SetText("【アリス】\nわたしはもう今日は酒は遠慮しとくけど、それでいいなら。");
			SetHuman(0, 萃香, false);
			SetText("【萃香】\nそれじゃ始めようかー霊夢ーお酒用意してー！");
			SetHuman(1, 霊夢, false);
			SetText("【霊夢】\nはぁ・・・また勝手に神社を使ってその上わたしをこき使うなんて。今回は萃香は頑張ったし、特別よ。");
			SetHuman(2, 魔理沙, false);
			SetText("【魔理沙】\n" + SystemData.MyName + "は頑張ったのに、酒の一滴も飲めないとは不憫だな。");
			SetHuman(0, 萃香, false);
			SetText("【萃香】\n気にしない。気にしない。");
			SetHuman(1, 霊夢, false);
			SetText("【霊夢】\nみんな飲み物は持った？乾杯！");
			// These three non-sync portrait actions and the SetText after them run in the same
			// UpdateTalking call, because non-sync actions do not stop its dequeue loop.
			SetHuman(0, 萃香, false);
			SetHuman(1, アリス, false);
			SetHuman(2, 魔理沙, false);
			SetText("【萃香】【アリス】【魔理沙】\n乾杯！");

			ClearHuman();
		}

		#endregion

		/// <summary>
		/// ScnEDBase steps this coroutine once per OnUpdateSync, and each yield return null waits
		/// one update. StartTalking clears the queue, so each Conversation call must come after it.
		/// EndTalking hides the talking UI before the music changes.
		/// </summary>
		protected override IEnumerable GetUpdateMethod()
		{
			for (int i = 0; i < 30; i++)
			{
				yield return null;
			}
			
			StartTalking();
			Conversation1();
			// Returns false once the queue is empty and the 60-call auto-advance after the last
			// line has passed.
			while (UpdateTalking())
			{
			    yield return null;
			};
			EndTalking();

			// The TwoSeconds wait below separates this fade-out from the start of the ED stream.
			ResourceSound.Battle_BGM.FadeOut(2.0f);

			foreach (var item in Enumerable.Range(0, TwoSeconds))
			{
				yield return null;
			}

			ResourceSound.GetStreamSound("ED").FadeIn(2.0f, 1);
			ResourceSound.GetStreamSound("ED").Play(0);

			// Stores the frame at which the ED stream began; the scroll deadline below is measured
			// from it.
			whenBeginEDBGM = frame;
			
			StartTalking();
			Conversation2();
			while (UpdateTalking()) 
			{
				yield return null;
			};
			EndTalking();

			// The roll must travel its total height plus the display height: it starts just below
			// the bottom edge and ends fully above the top. The divisor is the frames left until
			// EndingTextureShowTime before whenBeginEDBGM + EDBGMTime, but never less than
			// EndingTextureShowTime. Example: a 2400-pixel roll on a 600-pixel display, with the
			// second talk ending 1000 frames after the stream began, gives max(300, 3000-300-1000)
			// = 1700, about 1.76 pixels per frame. Had it ended 2800 frames after, the clamp gives
			// 3000 / 300 = 10.
			ScrollSpeedPerFrame = (float)(staffs.Select(a => a.Size).Sum() + Core.DisplaySize.Y) / Math.Max(EndingTextureShowTime, whenBeginEDBGM + EDBGMTime - EndingTextureShowTime - frame);

			// This loop never ends. The scene leaves through EscapeAction calling BeVanished.
			while (true)
			{
				textPosY += scrollSpeadPerFrame;
				yield return null;
			}
		}

		
		/// <summary>
		/// おなじみのEscapeがうんたらかんたら・・・。
		/// </summary>
		private void EscapeAction()
		{
			// クリックか、Enterか、スペースキー押したらリタイア
			if (whenIsStaffrollEnd < frame - 30)
			{
				// Input counts only once the roll ended more than 30 frames ago, which also covers
				// the 30-frame fade-in of endingTexture. While whenIsStaffrollEnd is still
				// int.MaxValue, the test above is false. The picture then fades out over 30
				// frames, and the scene vanishes in that mover's completion callback.
				if (Mouse.LeftState == MouseState.Push ||
					Keyborad.GetState(KeyCode.Return) == KeyState.Push ||
					Keyborad.GetState(KeyCode.Space) == KeyState.Push)
				{
					endingTexture.AddMover(Actor2DMover.EaseAlphaTo(0f), 0, 30, _ =>
					            {
					                BeVanished();
					            });
				}
			}
		}
		
		/// <summary>
		/// ActorをDrawしたりする前に呼ばれる。
		/// </summary>
		public override void OnFirstSync()
		{
            // The base call must come first, because it builds the talking UI actors that
            // StartTalking later sets up.
            base.OnFirstSync();

            アリス = GraphicsManager.CreateTexture("Story/Human/alice2.png");
			霊夢 = GraphicsManager.CreateTexture("Story/Human/reimu.png");
			魔理沙 = GraphicsManager.CreateTexture("Story/Human/marisa.png");
			萃香 = GraphicsManager.CreateTexture("Story/Human/suika.png");

			// The final picture is added hidden and transparent; OnDraw shows it and fades it in
			// when the roll ends.
			endingTexture = new Actor2DSprite();
			endingTexture.Texture = GraphicsManager.CreateTexture("System/Story/ed_last.png");
			endingTexture.Color = Color.White;
			endingTexture.Color.A = 0;
			endingTexture.CenterPosition = CenterPosition.LeftOrTop;
			endingTexture.Position = Vector2D.Zero;
			endingTexture.IsShown = false;

			AddActor(endingTexture);

			// BGMの読み込みと再生を開始。
			ResourceSound.SetBGM("Shujinkou");
			ResourceSound.Battle_BGM.FadeIn(2.0f, 1.0f);
			ResourceSound.Battle_BGM.Play(-1);
		}

		/// <summary>
		/// Drawが終わった後に、呼び出される。
		/// </summary>
		public override void OnUpdated()
		{
			// リタイアするかどうか
			EscapeAction();

			// Before the coroutine computes the speed, both fields are 0, so the roll cannot drift
			// early.
			scrollSpeadPerFrame = ScrollSpeedPerFrame;

			// This count feeds whenBeginEDBGM, whenIsStaffrollEnd and the 30-frame input delay in
			// EscapeAction.
			frame++;
		}

		public override void OnDraw()
		{
			base.OnDraw();

			// positionY adds up each entry's Size, so after the loop it equals the roll's total
			// height.
			int positionY = 0;
			foreach (var item in staffs)
			{
				// Each entry's Y starts at the display's bottom edge plus its offset in the roll,
				// minus textPosY. Entries off screen are still passed to DrawText. The priority
				// argument is one below int.MaxValue.
				DrawText(new Vector2D(350, Core.DisplaySize.Y - textPosY + positionY), Vector2D.Zero, CenterPosition.LeftOrTop, item.Text, item.Size, Color.White, CommonResource.Font, 2147483646);
				positionY += item.Size;
			}

			// Fires once, when the roll's bottom edge (display height - textPosY + total height)
			// has passed above the top. With a 2400-pixel roll on a 600-pixel display, this
			// happens when textPosY exceeds 3000, the same distance used for the scroll speed.
			if (whenIsStaffrollEnd == int.MaxValue && Core.DisplaySize.Y - textPosY + positionY < 0)
			{
				whenIsStaffrollEnd = frame;
				endingTexture.IsShown = true;
				endingTexture.AddMover(Actor2DMover.EaseAlphaTo(1), 0, 30, null);
			}
		}

		public override void OnVanish()
		{
			// The stage flag is saved before the Title scene is queued, so returning to the title
			// already sees the clear.
			ResourceSound.GetStreamSound("ED").FadeOut(2.0f);

			SaveData.StageCleared[8] = true;
			SaveData.Save();
			Core.AddScene(new Title());
		}
	}
}
