/*
 * Two menu scenes for online play. ConnectOnlineAutoConnectServer asks the matching client for a
 * host string, splits it into address and port with the nested IPAddressPortActor, and runs
 * P2P.ConnectAsClient from a per-update state machine (Disconnect, Connecting, Connected) that
 * retries after failures and fades into GameSelectOnline once connected. ConnectOnlineUsingIP is
 * the menu leading to the build-server, connect-server and auto-build scenes or back to Title; the
 * auto option is clickable only when the matching server connection succeeded. Both scenes use a
 * black full-screen sprite that fades away to enable the buttons and fades back in before
 * BeVanished and Core.AddScene hand over to the next scene.
 */
using System;
using System.Linq;
using System.Text;
using umw;
using System.Windows.Forms;

namespace DorsaNia.Scene
{
  /// <summary>
  /// Auto-matching connect scene; OnUpdated drives the connection each update, and ToNext leaves
  /// the scene once connected or cancelled.
  /// </summary>
  class ConnectOnlineAutoConnectServer : Scene2D
  {
      /// <summary>
      /// Connection progress as seen by this scene; OnUpdated branches on it and moves between the
      /// three values from P2P status queries.
      /// </summary>
      enum TaskState{
          Disconnect,
          Connecting,
          Connected,
      }
      /// <summary>
      /// Starts as Disconnect, the enum default, so the first OnUpdated call already begins
      /// fetching a host and connecting.
      /// </summary>
      TaskState m_state;

      /// <summary>
      /// Status message drawn by OnDraw; written by the state machine, the catch handler and
      /// TryConnect.
      /// </summary>
      string state = string.Empty;

      Texture background;
      Texture background2;
      Texture start;
      Texture startOver;
      Texture cancel;
      Texture cancelOver;

      Actor2DSprite fadeA;
      IPAddressPortActor ipAddressA;
        ButtonActor startA;

      /// <summary>
      /// Mirrors the last SetButtonEnabled value; OnUpdated reads it every update to keep the start
      /// button greyed and the input method off while disabled.
      /// </summary>
      bool buttonEnable = false;
      /// <summary>
      /// Counts OnUpdated calls during a connection attempt; once it passes 30 the attempt is
      /// dropped with P2P.Disconnect.
      /// </summary>
      int connectingTime = 0;
      /// <summary>
      /// Number of updates to wait after a matching server failure before fetching a host again;
      /// set to 150 in the catch block and counted down while disconnected.
      /// </summary>
      int failRetryDelay = 0;

      /// <summary>
      /// Set once a connection was requested, by the start button or TryConnect; enables the
      /// timeout in the Disconnect branch's final else.
      /// </summary>
      bool pushingStart = false;

      bool isNextScnGameSelect = false;
      /// <summary>
      /// Leaves the scene; connectOnline true means a connection was made, so buttons are disabled
      /// and the music fades before the screen goes black.
      /// </summary>
      void ToNext(bool connectOnline)
      {
          isNextScnGameSelect = connectOnline;

          if (connectOnline)
          {
              SetButtonEnabled(false);
              ResourceSound.GetStreamSound("SelectAny").FadeOut(2.0f);
          }

          // Fades the overlay to opaque; only when it finishes is this scene vanished and the next
          // one added, so the switch happens behind a black screen.
          fadeA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Quadratic, EasingEnd.Quadratic), 0, 30, delegate(Actor2D a)
          {
              BeVanished();

              // Connection is checked again after the fade; if it dropped meanwhile, control
              // returns to the ConnectOnlineUsingIP menu instead of game select.
              if (connectOnline && P2P.IsConnected())
              {
                  Core.AddScene(new GameSelectOnline());
              }
              else
              {
                  Core.AddScene(new ConnectOnlineUsingIP(false));
              }
          });
      }

      /// <summary>
      /// Enables or disables every ButtonActor, then gates the start button separately: it stays
      /// usable only with a non-empty address and a port in 0..65535, otherwise it is drawn at half
      /// brightness.
      /// </summary>
      void SetButtonEnabled(bool value)
      {
          buttonEnable = value;

          foreach (var bt in from act in AllActors where act is ButtonActor select act as ButtonActor)
          {
              bt.Enabled = value;
          }

          if (buttonEnable && ipAddressA.Address != string.Empty && ipAddressA.IsValidPort)
          {
            startA.Enabled = true;
            startA.Color = Color.White;
          }
          else
          {
              startA.Enabled = false;
              startA.Color = new Color(0.5f, 0.5f, 0.5f, 1);
          }

          // Disabling also turns off text input, so keystrokes do not reach the address box while
          // a fade or connection is under way.
          if (!buttonEnable)
          {
              InputMethod.Enable = false;
          }
      }

      /// <summary>
      /// Builds the screen. The fade-in callback calls SetButtonEnabled, which reads ipAddressA and
      /// startA; both are assigned later in this method, before the mover can finish.
      /// </summary>
      public override void OnFirstSync()
      {
          this.background = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/background.png");
          this.background2 = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/backgroundConnectServerAutoMuching.png");
          this.start = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/start.png");
          this.startOver = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/startOver.png");
          this.cancel = GraphicsManager.CreateTexture("System/return.png");
          this.cancelOver = GraphicsManager.CreateTexture("System/returnOver.png");

          var actorBG = new Actor2DSprite();
          {
              actorBG.Texture = background;
              actorBG.CenterPosition = CenterPosition.TopLeft;
              this.AddActor(actorBG);
          }

          var actorBG2 = new Actor2DSprite();
          {
              actorBG2.Texture = background2;
              actorBG2.CenterPosition = CenterPosition.TopLeft;
              AddActor(actorBG2);
          }

          // Black 800x600 overlay at priority 255, drawn over everything; it fades to transparent
          // first and ToNext later fades it back.
          this.fadeA = new Actor2DSprite();
          {
              this.fadeA.Src = new RectF(0, 0, 800, 600);
              this.fadeA.CenterPosition = CenterPosition.TopLeft;
              this.fadeA.Color = Color.Black;
              this.fadeA.DrawingPriority = 255;
              this.fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Quadratic, EasingEnd.Quadratic), 0, 30, delegate(Actor2D a)
              {
                  this.SetButtonEnabled(true);
              });
              this.AddActor(fadeA);
          }

          var cancelA = new ButtonActor(cancel, cancelOver);
          cancelA.Position = new Vector2D(700, 550);
          // Cancel drops any pending P2P connection before returning to the menu scene.
          cancelA.MouseDown += () => { this.SetButtonEnabled(false); P2P.Disconnect(); this.ToNext(false);  };
          this.AddActor(cancelA);

          // Loads saved settings; the Connecting branch later writes the server address and port
          // back and saves them on success.
          SaveConfig.Load();

          ipAddressA = new IPAddressPortActor();
          ipAddressA.Position = new Vector2D(100, 150);
          this.AddActor(ipAddressA);

          this.startA = new ButtonActor(start, startOver);
          startA.Position = new Vector2D(400, 500);
          // Manual start: all buttons go off, including start itself, then cancel is turned back
          // on so the attempt can still be aborted.
          startA.MouseDown += () =>
          {
              pushingStart = true;
              this.SetButtonEnabled(false);
              cancelA.Enabled = true;              
              P2P.ConnectAsClient(this.ipAddressA.Address, this.ipAddressA.Port);
          };
          this.AddActor(startA);

        this.AddActor(new CursorActor());

        // Everything starts disabled; the fade-in callback enables the buttons once the overlay is
        // gone.
        SetButtonEnabled(false);


        GameSelectModel.Reset(GameMode.OnlineAutoMaching);
      }

      /// <summary>
      /// Per-update work: keep the start button's state in line with the input, pump P2P, then
      /// advance the connection state machine.
      /// </summary>
      public override void OnUpdated()
      {
          // This only greys the button out; re-enabling happens solely in SetButtonEnabled.
          if (!buttonEnable || ipAddressA.Address == string.Empty || !ipAddressA.IsValidPort)
          {
              startA.Enabled = false;
              startA.Color = new Color(0.5f, 0.5f, 0.5f, 1);
          }

          if (!buttonEnable)
          {
              InputMethod.Enable = false;
          }
          // P2P is updated before any status query so the checks below see this update's state.
          P2P.Update(P2P.BufferType.None, null);
          if (m_state == TaskState.Disconnect)
          {
            if (P2P.IsDisconnect())
            {
              // The try covers both fetchHost and TryConnect, so any exception from either sets
              // the failure message and waits 150 updates before the next fetch.
              try
              {
                if (this.failRetryDelay > 0)
                {
                  failRetryDelay--;
                }
                else
                {
                  TryConnect(NetMatchingClient.AutoMatching.Instance.fetchHost());
                }
              }
              catch
              {
                state = "マッチングサーバーへの接続に失敗しました";
                this.failRetryDelay = 150;
              }
            }
            else if (P2P.IsConnecting())
            {
              Console.WriteLine("Network : Disconnect : 接続開始");
              m_state = TaskState.Connecting;
              state = "接続中...";
            }
            else if (P2P.IsConnected())
            {
              ToNext(true);
              Console.WriteLine("Network : Disconnect : 接続完了");
              m_state = TaskState.Connected;
            }
            else
            {
              // P2P reports none of the three states; an attempt that stays there for more than 30
              // updates is cancelled and the counters reset.
              if (pushingStart)
              {
                connectingTime++;
                if (connectingTime > 30)
                {
                  P2P.Disconnect();
                  startA.Enabled = false;
                  startA.Color = new Color(0.5f, 0.5f, 0.5f, 1);
                  pushingStart = false;
                  connectingTime = 0;

                  state = "接続に失敗しました。";
                }
              }
            }
          }
          else if (m_state == TaskState.Connecting)
          {
              // Connection failed: counters are reset and the machine returns to Disconnect, where
              // the next update fetches a host again.
              if (P2P.IsDisconnect())
              {
                  Console.WriteLine("Network : Connecting : 接続失敗");
                  pushingStart = false;
                  connectingTime = 0;
                  P2P.Disconnect();
                  m_state = TaskState.Disconnect;
                  state = "接続に失敗しました。";
              }
              else if (P2P.IsConnected())
              {
                  // Only a connection reached through Connecting saves the address and port into
                  // SaveConfig.
                  ToNext(true);
                  Console.WriteLine("Network : Connecting : 接続完了");
                  m_state = TaskState.Connected;

                  SaveConfig.ServerAddress = ipAddressA.Address;
                  SaveConfig.ServerPort = ipAddressA.Port;
                  SaveConfig.Save();
              }


              // Timeout disconnects but leaves m_state as Connecting; when P2P then reports the
              // disconnect, the branch above moves the state back to Disconnect.
              if (connectingTime > 30)
              {
                  P2P.Disconnect();
                  pushingStart = false;
                  connectingTime = 0;
                  state = "接続に失敗しました。";
              }

              // Incremented after the check, so counting from zero the timeout first fires on the
              // 32nd update spent in Connecting.
              connectingTime++;
          }
          else if (m_state == TaskState.Connected)
          {
              // Losing the link after connecting puts the machine back in Disconnect with the
              // failure message shown.
              if (P2P.IsDisconnect())
              {
                  P2P.Disconnect();
                  pushingStart = false;
                  connectingTime = 0;
                  state = "接続に失敗しました。";
                  Console.WriteLine("Network : Connected : 切断されました。");
                  m_state = TaskState.Disconnect;
              }
          }
      }

      /// <summary>
      /// The music is stopped only when ToNext ran with connectOnline true.
      /// </summary>
      public override void OnVanish()
      {
          if (isNextScnGameSelect)
          {
              ResourceSound.GetStreamSound("SelectAny").Stop();
          }
      }

      /// <summary>
      /// Draws the status text centred horizontally, 30 pixels above the bottom of the display.
      /// </summary>
      public override void OnDraw()
      {
          DrawText(new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y - 30), Vector2D.Zero,
                              CenterPosition.TopCenter, state, CommonResource.Font.FontSize, Color.White,
                              CommonResource.Font, 2);
      }

      /// <summary>
      /// Loads a host string from the matching server into the address box and connects to it;
      /// reparsing through OnUpdate is needed so Address and Port reflect the new text before
      /// ConnectAsClient reads them.
      /// </summary>
      private void TryConnect(string host_addr)
      {
        // A host string shorter than 9 characters shows a searching status; the connection is
        // still attempted with whatever the text parses to.
        if(host_addr.Length < 9){
          state = "少女検索中......";
        }
          ipAddressA.Text = host_addr;
          InputMethod.Text = ipAddressA.Text;
          ipAddressA.OnUpdate();
          pushingStart = true;
        P2P.ConnectAsClient(ipAddressA.Address, ipAddressA.Port);
      }

      /// <summary>
      /// Text box for "address:port" input that accepts only Ctrl+V pastes, caps the text at 40
      /// characters and exposes the parsed Address, Port and IsValidPort.
      /// </summary>
      class IPAddressPortActor : Actor2DInputMethod
      {
          Texture texture;

          /// <summary>
          /// Shift_JIS encoder used only by isZenkaku to count bytes per character.
          /// </summary>
          static System.Text.Encoding sjisEnc = System.Text.Encoding.GetEncoding("Shift_JIS");

          /// <summary>
          /// Clipboard text copied on each OnUpdateSync and read by OnUpdate when Ctrl+V is pushed.
          /// </summary>
          string clipboard = string.Empty;

          /// <summary>
          /// Sets up a 520x14 transparent text box with translucent composition and candidate
          /// colours, and starts with the input method empty and disabled.
          /// </summary>
          public IPAddressPortActor()
          {
              this.TextBoxSize = new Point2D(520, 14);
              this.TextMergin = 1;
              this.Font = CommonResource.Font;
              this.TextBoxBackgroundColor = new Color(0, 0, 0, 0);
              this.ComposingColor.A = 0.7f;
              this.ComposingSelectedColor.A = 0.7f;
              this.CandidateColor.A = 0.7f;
              this.CandidateSelectedColor.A = 0.7f;
              this.DrawingPriority = 2;
              DoAlwaysShowsCursor = false;
              InputMethod.Text = string.Empty;
              InputMethod.Enable = false;
          }

          public string Address
          {
              get
              {
                  return address;
              }
          }

          public int Port
          {
              get
              {
                  return port;
              }
          }

          /// <summary>
          /// Range check on the parsed port: -1, the parse-failure value, is invalid, 65535 is
          /// valid and 70000 is not.
          /// </summary>
          public bool IsValidPort
          {
              get
              {
                  return port < 65536 && port >= 0;
              }
          }

          string address = string.Empty;
          /// <summary>
          /// -1 marks a missing or unparsable port, making IsValidPort false.
          /// </summary>
          int port = -1;

          public override void OnFirstSync()
          {

              texture = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/messagebox.png");
          }

          public override void OnUpdateSync()
          {
              base.OnUpdateSync();
              this.clipboard = Clipboard.GetText();
          }

          /// <summary>
          /// Applies a paste, trims the text, then splits it into address and port on every update.
          /// </summary>
          public override void OnUpdate()
          {
              base.OnUpdate();
              // Text is changed only when the input method is neither composing nor showing
              // candidates, so a paste cannot interfere with a composition in progress.
              if (!InputMethod.IsComposing && !InputMethod.IsOpenedCandidate())
              {
                  string result = InputMethod.Text;
                  bool modified = false;

                  // ペーストのみ受付
                  if (Keyborad.GetState(KeyCode.LeftControl) == KeyState.Pressing || Keyborad.GetState(KeyCode.RightControl) == KeyState.Pressing)
                  {
                      if (Keyborad.GetState(KeyCode.V) == KeyState.Pushed)
                      {
                          if (clipboard != string.Empty)
                          {
                              result += clipboard;
                              modified = true;
                          }
                      }
                  }
                  
                  // Pasted or typed text is cut to 40 characters; Text is written back only when a
                  // paste or a cut actually happened.
                  if (result.Length > 40)
                  {
                      result = result.Substring(0, 40);
                      modified = true;
                  }

                  if (modified)
                  {
                      InputMethod.Text = result;
                      this.Text = result;
                  }
              }

              // Parsing example: "host:7000" gives address "host" and port 7000; "host:" fails
              // TryParse and gives -1; "a:b:c" has three parts, so the whole text becomes the
              // address with port -1.
              var parse = this.Text.Split(':');
              if (parse.Length == 2)
              {
                  address = parse[0];
                  if (!int.TryParse(parse[1], out port))
                  {
                      port = -1;
                  }
              }
              else
              {
                  address = Text;
                  port = -1;
              }
          }

          /// <summary>
          /// Draws the help line, the parsed address and either the port or an invalid-port
          /// message, then the message-box frame, and finally the base text box.
          /// </summary>
          protected override void DrawActor()
          {
              DrawText(new Vector2D(0, 40), Vector2D.Zero,
                       CenterPosition.TopLeft, "Ctrl+Vでコピーした文字列を貼り付けることが出来ます。", CommonResource.Font.FontSize, Color.White,
                       CommonResource.Font, 2);

              DrawText(new Vector2D(0, 80), Vector2D.Zero,
                       CenterPosition.TopLeft, "入力されているアドレス：" + Address, CommonResource.Font.FontSize, Color.White,
                       CommonResource.Font, 2);

              if (IsValidPort)
              {
                  DrawText(new Vector2D(0, 100), Vector2D.Zero,
                           CenterPosition.TopLeft, "入力されているポート　：" + port.ToString(), CommonResource.Font.FontSize, Color.White,
                           CommonResource.Font, 2);
              }
              else
              {
                  DrawText(new Vector2D(0, 100), Vector2D.Zero,
                           CenterPosition.TopLeft, "入力されているポート　：無効なポートです。", CommonResource.Font.FontSize, Color.White,
                           CommonResource.Font, 2);
              }

              if (texture != null)
              {
                  // The frame is drawn 17 pixels left of and 8 pixels above the actor position so
                  // it surrounds the text box.
                  Vector2D actualPos = Position + new Vector2D(-17.0f, -8.0f);

                  DrawRectangle(actualPos, Vector2D.Zero, CenterPosition.TopLeft,
                                0, new Vector2D(1, 1),
                                new RectF(0, 0, texture.Size.X, texture.Size.Y), texture,
                                new Color[] { Color.White, Color.White, Color.White, Color.White }, AlphaBlend.Normal, DrawingPriority);
              }
              base.DrawActor();
          }

          /// <summary>
          /// Turns text input off when the actor is destroyed so it does not stay active after this
          /// scene.
          /// </summary>
          public override void OnDestruct()
          {
              InputMethod.Enable = false;
          }

          /// <summary>
          /// True when every character takes two bytes in Shift_JIS: "あい" gives 4 bytes for 2
          /// characters, so true, while "aあ" gives 3 bytes against 4, so false.
          /// </summary>
          public static bool isZenkaku(string str)
          {
              int byteLen = sjisEnc.GetByteCount(str);
              // UTF-8や、どれにも該当しないエンコードの場合がある場合はこれでは動作しない
              // 全角字数＝文字列そのものの文字数×2
              // ↓式がTrueなら全角のみの文字列
              return byteLen == (str.Length * 2);
          }
      }

  }



  // 直接入力
  class ConnectOnlineUsingIP : Scene2D
  {
      /// <summary>
      /// Textures for the direct-connection menu; the "gozitu" texture is a warning sprite shown
      /// when the matching client has no serial.
      /// </summary>
      Texture background;
      Texture background2;
      Texture build;
      Texture buildSelected;
      Texture connect;
      Texture connectSelected;
      Texture buildAuto;
      Texture buildAutoSelected;
      Texture cancel;
      Texture cancelSelected;
      Texture gozitu;

      Actor2DSprite fadeA;

      /// <summary>
      /// isNextScnTitle makes OnVanish stop the music; fromTitle makes OnFirstSync start it.
      /// </summary>
      bool isNextScnTitle = false;
      bool fromTitle = false;
      /// <summary>
      /// Any destination fades to black and then replaces this scene; only Title also fades the
      /// menu music and marks it to be stopped in OnVanish.
      /// </summary>
      void ToNext(Scene2D scn)
      {
          if (scn is Title)
          {
              isNextScnTitle = true;
              SetButtonEnabled(false);
              ResourceSound.GetStreamSound("SelectAny").FadeOut(2.0f);
          }

          fadeA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Quadratic, EasingEnd.Quadratic), 0, 30, delegate(Actor2D a)
          {
              BeVanished();
              Core.AddScene(scn);
          });
      }

      /// <summary>
      /// fromTitle is true only when entered from the title screen; ConnectOnlineAutoConnectServer
      /// passes false when returning here.
      /// </summary>
      public ConnectOnlineUsingIP(bool fromTitle = false)
      {
          this.fromTitle = fromTitle;
      }

      void SetButtonEnabled(bool value)
      {
          Console.WriteLine("SetButtonEnabled {0}", value);
          foreach (var bt in from act in AllActors where act is ButtonActor select act as ButtonActor)
          {
              bt.Enabled = value;
          }
      }

      /// <summary>
      /// Builds the menu, requesting account info from the matching client first; it uses the
      /// matching client's connection and serial status to choose which buttons and notices appear.
      /// </summary>
      public override void OnFirstSync()
      {
          Console.WriteLine("OnFirstSync");
            NetMatchingClient.Account.Instance.getAccountInfo();
          this.background = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/background.png");
          this.background2 = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/backgroundUsingIP.png");
          this.build = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/buildServer.png");
          this.buildSelected = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/buildServerOver.png");
          this.connect = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/connectServer.png");
          this.connectSelected = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/connectServerOver.png"); 
          this.buildAuto = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/autoMuching.png");
          this.buildAutoSelected = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/autoMuchingOver.png");
          this.gozitu = GraphicsManager.CreateTexture("System/ConnectOnlineUsingIP/warningSerial.png");
          this.cancel = GraphicsManager.CreateTexture("System/return.png");
          this.cancelSelected = GraphicsManager.CreateTexture("System/returnOver.png");

          var actorBG = new Actor2DSprite();
          {
              actorBG.Texture = background;
              actorBG.CenterPosition = CenterPosition.TopLeft;
              this.AddActor(actorBG);
          }

          var actorBG2 = new Actor2DSprite();
          {
              actorBG2.Texture = background2;
              actorBG2.CenterPosition = CenterPosition.TopLeft;
              AddActor(actorBG2);
          }

          this.fadeA = new Actor2DSprite();
          {
              this.fadeA.Src = new RectF(0, 0, 800, 600);
              this.fadeA.CenterPosition = CenterPosition.TopLeft;
              this.fadeA.Color = Color.Black;
              this.fadeA.DrawingPriority = 255;
              this.fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Quadratic, EasingEnd.Quadratic), 0, 30, delegate(Actor2D a)
              {
                  this.SetButtonEnabled(true);
              });
              this.AddActor(fadeA);
          }

          ButtonActor buildA = new ButtonActor(build, buildSelected);
          buildA.Position = new Vector2D( 200, 160);
          buildA.MouseDown += () => { this.SetButtonEnabled(false); this.ToNext(new ConnectOnlineUsingIPBuildServer()); };
          this.AddActor(buildA);

          ButtonActor connectA = new ButtonActor(connect, connectSelected);
          connectA.Position = new Vector2D(600, 160);
          connectA.MouseDown += () => { Console.WriteLine("MouseDown Connect"); this.SetButtonEnabled(false); this.ToNext(new ConnectOnlineUsingIPConnectServer()); };
          this.AddActor(connectA);

          // The auto option is a working button only after a successful matching server
          // connection; otherwise a half-transparent sprite of the highlighted texture that
          // ignores clicks.
          if(NetMatchingClient.Core.Instance.IsConnectSuccessed()){
            ButtonActor autoBuildA = new ButtonActor(buildAuto, buildAutoSelected);
            autoBuildA.Position = new Vector2D(200, 420);
            autoBuildA.MouseDown += () => { this.SetButtonEnabled(false); this.ToNext(new ConnectOnlineAutoBuildServer()); };
            this.AddActor(autoBuildA);
          }
          else{
            Actor2DSprite autoBuildA = new Actor2DSprite();
            autoBuildA.Texture = buildAutoSelected;
            autoBuildA.Color.A =0.5f;
            autoBuildA.Position = new Vector2D(200, 420);
            this.AddActor(autoBuildA);
          }

          ButtonActor cancelA = new ButtonActor(cancel, cancelSelected);
          cancelA.Position = new Vector2D(700, 570);
          cancelA.MouseDown += () => { this.SetButtonEnabled(false); this.ToNext(new Title()); };
          this.AddActor(cancelA);

          // 警告テクスチャ
          if(!NetMatchingClient.Core.Instance.hasSerial()){
            var gozituA = new Actor2DSprite();
            gozituA.Texture = gozitu;
            gozituA.Position = new Vector2D(400, 450);
            this.AddActor(gozituA);
          }
          else if (!NetMatchingClient.Core.Instance.IsConnectSuccessed())
          {
              var notConnect = new Actor2DText();
              notConnect.Text = "マッチングサーバーのメンテナンス中、もしくはネットワークが接続されておりません。";
              notConnect.Font = CommonResource.TalkingFont;
              notConnect.Position = new Vector2D(400, 450);
              this.AddActor(notConnect);
          }

        this.AddActor(new CursorActor());

        // The menu music starts, looping and fading in, only when arriving from the title, so
        // returning from a sub-scene does not restart it.
        if (fromTitle)
        {
            ResourceSound.GetStreamSound("SelectAny").FadeIn(2.0f, 1.0f);
            ResourceSound.GetStreamSound("SelectAny").Play(-1);
        }

        // Buttons start disabled until the fade-in callback enables them.
        SetButtonEnabled(false);
        SaveConfig.Load();
        GameSelectModel.Reset(GameMode.Online);
      }

      /// <summary>
      /// Music is stopped only when leaving for Title; other destinations keep it playing.
      /// </summary>
      public override void OnVanish()
      {
          if (isNextScnTitle)
          {
              ResourceSound.GetStreamSound("SelectAny").Stop();
          }
      }
    }
}
