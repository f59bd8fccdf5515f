/*
 * Provides the talking machinery for story scenes. A subclass yields from GetUpdateMethod, which
 * OnUpdateSync steps once per update. Inside it, the subclass calls StartTalking, enqueues actions
 * with SetHuman, ClearHuman and SetText, loops on UpdateTalking until it returns false, then calls
 * EndTalking. The enqueue methods only build closures; UpdateTalking dequeues and runs them, and
 * an action with isSync set blocks further dequeues until its mover completes. After each blocking
 * action, the next runs about 60 calls later, and the conversation ends about 60 calls after the
 * last one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using umw;

namespace DorsaNia.Scene
{
	/// <summary>
	/// イベント(会話)の基礎になるクラス。
	/// 何かエンディングポイントでイベントを起こすときに呼ぶ。
	/// 主人公が勝ったときも呼んだりとか。
	/// </summary>
	class ScnEDBase : Scene2D
	{
        /// <summary>
        /// This is counted in UpdateTalking calls. No click input is read here, so lines advance by
        /// this timer unless ClickTalking is called.
        /// </summary>
        const int AfterConversationFrame = 60; //会話が終わったらこのフレーム経ったら勝手に進む


		/// <summary>
		/// フェードにかけるフレーム数。
		/// </summary>
		private const int EasingFrame = 20;

		/// <summary>
		/// 背景、キャラと重なるかもしれないが、一応。
		/// </summary>
		private const int textWindowPriority = 10;

		/// <summary>
		/// textの司祭。thanks
		/// </summary>
		private const int textPriority = 20;

		/// <summary>
		/// 必要なときにInstance化して、反映を遅らせたい時用。
		/// </summary>
		private IEnumerator updateMethod;

		/// <summary>
		/// 「次の会話行きます？」フラグ。
		/// </summary>
		private bool isClickedTalking;

		/// <summary>
		/// 今の一つ一つの会話がまだ終わってないときに、向こう行を送らないようにしたいときに。
		/// </summary>
		private bool isExecutingTalkingEvent;

		/// <summary>
		/// 会話の自動送り用のフレームカウンタ。
		/// </summary>
		private int frame;

		/// <summary>
		/// IsTalkingフラグ。
		/// </summary>
		protected bool IsTalking { get; private set; }

		#region 基本UI

		/// <summary>
		/// 色々とうるさいので真っ黒に。
		/// </summary>
		private Actor2DSprite backBlackA;

		/// <summary>
		/// 左の女の子
		/// </summary>
		private Actor2DSprite humanLA;

		/// <summary>
		/// 中央の女の子
		/// </summary>
		private Actor2DSprite humanCA;

		/// <summary>
		/// 右の女の子
		/// </summary>
		private Actor2DSprite humanRA;

		/// <summary>
		/// 台詞欄
		/// </summary>
		private Actor2DSprite textWindowA;

		/// <summary>
		/// テキスト。
		/// </summary>
		private Actor2DMultiLineText textA;

		/// <summary>
		/// 場面でイメージを用いる用。
		/// </summary>
		private Actor2DSprite imageA;

		/// <summary>
		/// 台詞欄。
		/// </summary>
		private Texture textWindowTex;

		#endregion

		#region Private Colors

		/// <summary>
		/// 色を格納するクラス。
		/// </summary>
		private Color[] colors = new Color[4];

		#endregion

		/// <summary>
		/// 会話用イベントを格納するキュー。
		/// </summary>
		private Queue<Action> talkingEvent = new Queue<Action>();

		#region Constructor

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public ScnEDBase()
		{
			// IsTalking starts true; StartTalking sets it again, and only EndTalking clears it.
			IsTalking = true;
			// All four entries get the same black at 0.7 alpha.
			for (int i = 0; i < 4; i++)
			{
				colors[i] = new Color(0, 0, 0, 0.7f);
			}
		}

		#endregion

		#region Scene

		/// <summary>
		/// ActorをDrawしたりする前に呼ばれる。
		/// </summary>
		public override void OnFirstSync()
		{
			base.OnFirstSync();

            textWindowTex = GraphicsManager.CreateTexture("Story/TalkingWindow.png");

			#region AddActors

			// Every actor is created hidden. StartTalking sets colours, anchors and positions for
			// the backdrop, the portraits and the image each time a conversation starts. The
			// window and text get their fixed layout here.
			backBlackA = new Actor2DSprite();
			backBlackA.IsShown = false;
			this.AddActor(backBlackA);

			humanLA = new Actor2DSprite();
			humanLA.IsShown = false;
			this.AddActor(humanLA);
			humanCA = new Actor2DSprite();
			humanCA.IsShown = false;
			this.AddActor(humanCA);
			humanRA = new Actor2DSprite();
			humanRA.IsShown = false;
			this.AddActor(humanRA);
			imageA = new Actor2DSprite();
			imageA.IsShown = false;
			imageA.CenterPosition = CenterPosition.Center;
			this.AddActor(imageA);
			textWindowA = new Actor2DSprite();
			textWindowA.CenterPosition = CenterPosition.LeftOrTop;
			// The window sits at y 440 and the text box at (80, 470), 640 wide. Priorities 10 and
			// 20 rank the text above the window.
			textWindowA.Position = new Vector2D(0, 440);
			textWindowA.Texture = textWindowTex;
			textWindowA.IsShown = false;
			textWindowA.DrawingPriority = textWindowPriority;
			this.AddActor(textWindowA);
			textA = new Actor2DMultiLineText();
			textA.CenterPosition = CenterPosition.LeftOrTop;
			textA.Width = 640;
			textA.Position = new Vector2D(80, 470);
			textA.IsShown = false;
			textA.DrawingPriority = textPriority;
			AddActor(textA);

			#endregion

		}

		public override void OnUpdateSync()
		{
			base.OnUpdateSync();

            // The enumerator is created on the first update, after OnFirstSync has built the
            // actors, and then reused. MoveNext on a finished enumerator returns false, so the
            // scene simply keeps running without further steps.
            if (this.updateMethod == null)
			{
				this.updateMethod = this.GetUpdateMethod().GetEnumerator();
			}
			this.updateMethod.MoveNext();
		}

		#endregion

		#region Stopper

		/// <summary>
		/// フレームワークみたいなもん。継承してやる。
		/// </summary>
		protected virtual IEnumerable GetUpdateMethod()
		{
			// The default coroutine is one empty step.
			yield return null;
		}

		/// <summary>
		/// 会話開始。
		/// </summary>
		protected void StartTalking()
		{
			IsTalking = true;

			// Clearing first drops actions left from an earlier conversation, which is why enqueue
			// calls must follow StartTalking.
			talkingEvent.Clear();

			backBlackA.Color = Color.Black;
			// A half-transparent black rectangle sized to the display, at priority 0.
			backBlackA.Color.A = 0.5f;
			backBlackA.DrawingPriority = 0;
			backBlackA.IsShown = true;
            backBlackA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			backBlackA.CenterPosition = CenterPosition.LeftOrTop;

			humanLA.Color = Color.White;
			humanLA.Color.A = 0;
			humanLA.CenterPosition = CenterPosition.CenterBottom;
			// The three slots sit at one, two and three quarters of the display width, for example
			// 200, 400 and 600 on an 800-wide display. Each is anchored by its bottom centre to
			// the bottom edge and starts transparent, so SetHuman can fade it in.
			humanLA.Position = new Vector2D(Core.DisplaySize.X / 4.0f * 1, Core.DisplaySize.Y);
			humanLA.IsShown = true;
			humanCA.Color = Color.White;
			humanCA.Color.A = 0;
			humanCA.CenterPosition = CenterPosition.CenterBottom;
			humanCA.Position = new Vector2D(Core.DisplaySize.X / 4.0f * 2, Core.DisplaySize.Y);
			humanCA.IsShown = true;
			humanRA.Color = Color.White;
			humanRA.Color.A = 0;
			humanRA.CenterPosition = CenterPosition.CenterBottom;
			humanRA.Position = new Vector2D(Core.DisplaySize.X / 4.0f * 3, Core.DisplaySize.Y);
			humanRA.IsShown = true;


			imageA.Color = Color.White;
			imageA.Color.A = 0;
			imageA.IsShown = true;

			textWindowA.IsShown = true;

			textA.Font = CommonResource.TalkingFont;
			textA.IsShown = true;

			// Resetting the flag keeps a blocking action cut off by an earlier EndTalking from
			// stalling the new queue. ClickTalking then lets the first action run on the first
			// UpdateTalking call, without the 60-call wait.
			isExecutingTalkingEvent = false;

			ClickTalking();
		}

		/// <summary>
		/// 会話終了。
		/// </summary>
		protected void EndTalking()
		{
			// Only visibility changes here. Textures and text stay until later SetHuman or SetText
			// actions replace them.
			IsTalking = false;

			backBlackA.IsShown = false;

			humanLA.IsShown = false;
			humanCA.IsShown = false;
			humanRA.IsShown = false;
			imageA.IsShown = false;
			textWindowA.IsShown = false;
			textA.IsShown = false;
		}

		/// <summary>
		/// 会話し終わるまで呼ぶ用。
		/// </summary>
		protected bool UpdateTalking()
		{
			// After EndTalking this returns false at once, so a loop on it ends immediately.
			if (!IsTalking)
			{
				return false;
			}
            // キュー内のものを一つずつ実行していく。
			if (!isExecutingTalkingEvent)
			{
                // 会話が終わったら数秒後に勝手に次へ進む
                if (frame >= AfterConversationFrame)
                {
                    frame = 0;
                    this.isClickedTalking = true;
                }

                // 全ての会話を送り終えたら終了
                if (talkingEvent.Count == 0 && isClickedTalking)
                {
                    return false;
                }

                // Non-sync actions leave isExecutingTalkingEvent false, so this loop keeps
                // dequeuing in the same call until a sync action starts or the queue empties. For
                // example, SetHuman(..., false) followed by SetText runs both at once.
                while (!isExecutingTalkingEvent && talkingEvent.Count > 0)
                {
                    if (isClickedTalking)
                    {
                        frame = 0;
                        var popEvent = this.talkingEvent.Dequeue();
                        popEvent();
                    }
                    else
                    {
                        // While the timer has not run out, this call is counted and the queue is
                        // left untouched.
                        frame++;
                        return true;
                    }
                }

                frame++;
			}
			// The click is used up here, so each click releases at most one run of actions.
			isClickedTalking = false;

			return true;
		}

		/// <summary>
		/// 会話実行を許可。
		/// </summary>
		protected void ClickTalking()
		{
			isClickedTalking = true;
		}

		#endregion

		#region Talking

		/// <summary>
		/// キャラ設定。
		/// </summary>
		/// <param name="target">対象人物の場所 0:左 1:中央 2:右。</param>
		/// <param name="texture">テクスチャ。</param>
		/// <param name="isSync">動作同期させるか。</param>
		protected void SetHuman(int target, Texture texture, bool isSync = true)
		{
			Actor2DSprite targetA = null;
			Actor2DSprite nontarget0A = null;
			Actor2DSprite nontarget1A = null;

			// target must be 0, 1 or 2. Any other value leaves the three sprites null, and the
			// queued action fails only when it runs.
			if (target == 0)
			{
				targetA = humanLA;
				nontarget0A = humanCA;
				nontarget1A = humanRA;
			}
			else if (target == 1)
			{
				targetA = humanCA;
				nontarget0A = humanLA;
				nontarget1A = humanRA;
			}
			else if (target == 2)
			{
				targetA = humanRA;
				nontarget0A = humanLA;
				nontarget1A = humanCA;
			}

			// The closure captures the chosen sprites, the texture and isSync now, but changes the
			// sprites only when UpdateTalking dequeues it.
			Action updateMethod = () =>
				                      {
					                      if (isSync)
					                      {
						                      isExecutingTalkingEvent = true;
					                      }
					                      targetA.Texture = texture;
					                      // Ranks the speaking slot at priority 1, above the other
					                      // two at 0.
					                      targetA.DrawingPriority = 1;
					                      nontarget0A.DrawingPriority = 0;
					                      nontarget1A.DrawingPriority = 0;
					                      // Fades the slot to full alpha over EasingFrame frames.
					                      // With isSync set, the completion callback unblocks the
					                      // queue.
					                      targetA.AddMover(Actor2DMover.EaseAlphaTo(1), 0, EasingFrame, _ =>
					                                                                         {
					                                                                             if (isSync)
					                                                                             {
					                                                                                 isExecutingTalkingEvent = false;
					                                                                             }
					                                                                         });
					                      // Only slots exactly at full alpha are dimmed to 0.5.
					                      // Empty slots at 0, and slots still mid-fade, are left
					                      // alone.
					                      if (nontarget0A.Color.A == 1)
					                      {
					                          nontarget0A.AddMover(Actor2DMover.EaseAlphaTo(0.5f), 0, EasingFrame, null);
					                      }
					                      if (nontarget1A.Color.A == 1)
					                      {
					                          nontarget1A.AddMover(Actor2DMover.EaseAlphaTo(0.5f), 0, EasingFrame, null);
					                      }
				                      };
			talkingEvent.Enqueue(updateMethod);
		}

		/// <summary>
		/// 指定した場所のキャラを退かす
		/// </summary>
		/// <param name="target">対象人物の場所 0:左 1:中央 2:右。</param>
		/// <param name="isSync">動作同期させるか。</param>
		protected void ClearHuman(int target, bool isSync = true)
		{
			Actor2DSprite targetA = null;

			if (target == 0)
			{
				targetA = humanLA;
			}
			else if (target == 1)
			{
				targetA = humanCA;
			}
			else if (target == 2)
			{
				targetA = humanRA;
			}
			Action updateMethod = () =>
				                      {
					                      if (isSync)
					                      {
						                      isExecutingTalkingEvent = true;
					                      }
					                      // The texture is dropped only after the fade-out
					                      // completes, so the picture stays visible while it
					                      // fades.
					                      targetA.AddMover(Actor2DMover.EaseAlphaTo(0), 0, EasingFrame, _ =>
					                                                                                 {
					                                                                                     targetA.Texture = null;

					                                                                                     if (isSync)
					                                                                                     {
					                                                                                         isExecutingTalkingEvent = false;
					                                                                                     }
					                                                                                 });
				                      };
			talkingEvent.Enqueue(updateMethod);
		}

		/// <summary>
		/// 三人ともどかす。
		/// </summary>
		/// <param name="isSync">動作同期させるか。</param>
		protected void ClearHuman(bool isSync = true)
		{
			Action updateMethod = () =>
				                      {
					                      if (isSync)
					                      {
						                      isExecutingTalkingEvent = true;
					                      }
					                      // All three fades last EasingFrame frames, and any of
					                      // their callbacks clears isExecutingTalkingEvent. Each
					                      // slot's texture is set to null as its own fade
					                      // finishes.
					                      humanLA.AddMover(Actor2DMover.EaseAlphaTo(0), 0, EasingFrame, _ =>
					                                                                                 {
					                                                                                     humanLA.Texture = null;

					                                                                                     if (isSync)
					                                                                                     {
					                                                                                         isExecutingTalkingEvent = false;
					                                                                                     }
					                                                                                 });
					                      humanCA.AddMover(Actor2DMover.EaseAlphaTo(0), 0, EasingFrame, _ =>
					                                                                                 {
					                                                                                     humanCA.Texture = null;
					                                                                                     if (isSync)
					                                                                                     {
					                                                                                         isExecutingTalkingEvent = false;
					                                                                                     }
					                                                                                 });
					                      humanRA.AddMover(Actor2DMover.EaseAlphaTo(0), 0, EasingFrame, _ =>
					                                                                                 {
					                                                                                     humanRA.Texture = null;
					                                                                                     if (isSync)
					                                                                                     {
					                                                                                         isExecutingTalkingEvent = false;
					                                                                                     }
					                                                                                 });
				                      };
			talkingEvent.Enqueue(updateMethod);
		}

		/// <summary>
		/// 会話をセットする。
		/// </summary>
		/// <param name="text">言葉。</param>
		/// <param name="isSync">動作同期させるか。</param>
		protected void SetText(string text, bool isSync = true)
		{
			Action updateMethod = () =>
				                      {
					                      if (isSync)
					                      {
						                      isExecutingTalkingEvent = true;
					                      }
					                      // The new text replaces the old at once, and
					                      // ShowScrollText restarts the type-on reveal over
					                      // EasingFrame frames. The Actor2DMover.None() mover of
					                      // the same length is used as a timer, and its callback
					                      // unblocks the queue when the reveal is done.
					                      textA.Text = text;
                                          textA.ShowScrollText(EasingFrame);
                                          textA.AddMover(Actor2DMover.None(), 0, EasingFrame, _ =>
                                                         {
                                                             if (isSync)
                                                             {
                                                                 isExecutingTalkingEvent = false;
                                                             }
                                                         });
				                      };
			talkingEvent.Enqueue(updateMethod);
		}

		#endregion

		#region Internal

		/// <summary>
		/// 複数行に掛けるActer2DText。
		/// </summary>
		private class Actor2DMultiLineText : Actor2D
		{
            Font font = null;

			/// <summary>
			/// frame grows once per OnUpdate up to frameMax; the ratio of the two sets how much of
			/// Text is drawn.
			/// </summary>
			int frame;
			int frameMax;

			/// <summary>
			/// Wrap limit in pixels, compared against Font.GetTextLength.
			/// </summary>
			public int Width;

            public Font Font
            {
                get { return font; }
                set { font = value; }
            }

            public void ShowScrollText(int frameCount)
            {
                // Restarting at 0 hides the text until OnUpdate advances frame.
                this.frame = 0;
                this.frameMax = frameCount;
            }

            public string Text = string.Empty;

			public Actor2DMultiLineText()
			{
				CenterPosition = CenterPosition.LeftOrTop;
			}

			/// <summary>
			/// Advances the reveal by one frame per update and stops at frameMax.
			/// </summary>
			public override void OnUpdate()
			{
                if (frameMax > frame)
                    frame++;
			}


			protected override void DrawActor()
			{
                if (font == null) return;
				if (Text == string.Empty) return;
				if (!IsShown) return;

                int length = 0;
                // frameMax is 0 until ShowScrollText is called. In that case the whole text is
                // shown, instead of dividing by zero.
                if (frameMax == 0)
                {
                    length = Text.Length;
                }
                else
                {
                    // Example: a 30-character text with frameMax 20 shows 15 characters at frame
                    // 10 and all 30 at frame 20.
                    length = (int)((float)Text.Length * frame / frameMax);
                }

				int x = 2;
				int y = 2;
				int pt = 0;
				// Splits the visible prefix into lines. Each line starts at pt and grows one
				// character at a time while visible characters remain and its measured width is
				// still below Width, so a line can end one character past the limit.
				while (length > pt)
				{
					int size = 1;
					while (length > pt + size && font.GetTextLength(Text.Substring(pt, size)) < Width)
					{
						size += 1;
						// A newline just after the grown segment is taken into this line and ends
						// it, so the next line starts after the newline.
						if (length > pt + size && Text[pt + size] == '\n')
						{
							size += 1;
							break;
						}
					}
                    string text = Text.Substring(pt, size);
                    DrawText(new Vector2D(x, y), CenterOffset, CenterPosition, text, font.FontSize, Color, Font, DrawingPriority);
                    pt += size;
					// The line step is 1.5 times the font size plus 2, for example 32 pixels for a
					// size-20 font.
					y += (int)(font.FontSize * 1.5f) + 2;
				}
			}
		}

		#endregion
	}
}
