/*
 * Shows the online lounge: a scrollable list of match rooms read from the matching server's lounge
 * XML, plus buttons to refresh the list, create a room and go back. UpdateMatchInformations
 * fetches and filters the entries, and UpdateMatchList rebuilds one Match row actor per entry.
 * Rows read the shared matchListOffset, which the ScrollBar writes while the scroll knob is
 * dragged. Joining a room steps the EnterMatch iterator once per row update and goes through the
 * password dialog when needed. Hosting goes through the BuildRoom dialog and StartBuildRoom. Every
 * scene change uses a full-screen black fade, and the lounge buttons stay disabled during each
 * fade and while a dialog is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DorsaNia.Actor;
using NetMatchingClient;
using Core = umw.Core;
using umw;

namespace DorsaNia.Scene
{
    /// <summary>
    /// Scene that owns the room list, its layout numbers, the scroll offset and the password last
    /// entered, all of which the nested row, scroll bar and dialog classes read or write directly.
    /// </summary>
    class OnlineLounge : Scene2D
    {
        /// <summary>
        /// Progress codes yielded by EnterMatch. Match.OnUpdate keeps stepping while it sees
        /// Connecting or WaitPasword. On OK it starts the login, on Cancel it re-enables the
        /// buttons, and on any other code it shows the failure overlay.
        /// </summary>
        enum EnterCode : int
        {
            OK,
            Cancel,
            AlreadyStart,
            Failed,
            Connecting,
            WaitPasword,
        }

        /// <summary>
        /// Immutable record of one lounge entry, built from the child elements of one match
        /// element. An empty Server marks a room that cannot be entered.
        /// </summary>
        class MatchInfomation
        {
            public string Server { get; private set; }
            public string Name { get; private set; }
            public bool Locked { get; private set; }
            public string Category { get; private set; }
            public string Mode { get; private set; }
            public string Note { get; private set; }
            public string Version { get; private set; }

            public MatchInfomation(string server, string version, string name, string category, string mode, string note, bool locked)
            {
                Server = server;
                Version = version;
                Name = name;
                Category = category;
                Mode = mode;
                Note = note;
                Locked = locked;
            }
        }

        /// <summary>
        /// Used both as the cursor scene's priority and as the priority of the list background. Row
        /// text, row borders and Enter buttons draw one level above it.
        /// </summary>
        const int matchDrawingPriority = 10;
        const int matchButtonDrawingPriority = 11;
        /// <summary>
        /// Starts empty so that rows and the scroll bar work before the first successful fetch. A
        /// failed fetch leaves the previous array in place.
        /// </summary>
        MatchInfomation[] matchInformations = new MatchInfomation[0];
        /// <summary>
        /// Written by the InputPassword dialog: the typed text on OK, empty on Cancel. Read by
        /// EnterMatch once the dialog has closed.
        /// </summary>
        string password = string.Empty;
        readonly int matchWidth;
        readonly int matchHeight;
        readonly int matchListVisibleAreaHeight;
        readonly int matchListX;
        readonly int matchListY;
        /// <summary>
        /// Vertical scroll position of the list in pixels, from 0 up to the ScrollBar's entryArea.
        /// The ScrollBar sets it while dragging, each Match row reads it to place itself, and
        /// UpdateMatchList resets it to 0.
        /// </summary>
        int matchListOffset;
        /// <summary>
        /// Row actors currently in the scene, kept so that they can be vanished before the list is
        /// rebuilt.
        /// </summary>
        List<Match> matchList = new List<Match>();
        /// <summary>
        /// Separate scene that holds the CursorActor. It is vanished before leaving the lounge so
        /// the cursor does not outlive it.
        /// </summary>
        Scene2D cursorScene;

        /// <summary>
        /// Layout of the list viewport: rows are 400x60, and the visible window starts at (202,127)
        /// and is 350 pixels tall.
        /// </summary>
        public OnlineLounge()
            : base(false)
        {
            matchWidth = 400;
            matchHeight = 60;
            matchListVisibleAreaHeight = 350;
            matchListX = 202;
            matchListY = 127;
        }

        #region umw.Scene member
        public override void OnStart()
        {
        }

        /// <summary>
        /// Builds the whole screen on the first update: it drops any P2P connection, loads
        /// settings, resets the game selection, and adds the background, frame, buttons and scroll
        /// bar. The buttons stay disabled until the fade-in finishes, and only then is the room
        /// list fetched.
        /// </summary>
        public override void OnFirstUpdate()
        {
            // The display width, as text, selects the asset folder, so each supported width needs
            // its own set of images.
            string ImageSizeName = Core.DisplaySize.X.ToString();
            Texture background = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Background");
            Texture frame = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Frame");
            Texture returnButton = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Return");
            Texture returnButtonOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/ReturnOver");
            Texture buildRoom = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/BuildRoom");
            Texture buildRoomOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/BuildRoomOver");
            Texture scrollBar = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/ScrollBar");
            Texture scrollBarButton = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/ScrollBarButton");
            Texture scrollBarButtonOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/ScrollBarButton");
            Texture renew = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Renew");
            Texture renewOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/RenewOver");

            // Ný‚µ‚¢í‚º‚ª‚Í‚¶‚Ü‚é‚½‚ß‚ÉAÚ‘±‚ð”jŠü
            P2P.Disconnect();

            // Ý’è‚ð“Ç‚Ýž‚Ý
            SaveConfig.Load();

            // ‘I‘ðˆ—
            GameSelectModel.Reset(GameMode.OnlineLounge);

            // w‚i
            {
                Actor2DSprite asprite = new Actor2DSprite();
                asprite.Texture = background;
                asprite.CenterPosition = CenterPosition.UpperLeft;
                AddActor(asprite);
            }

            // g
            {
                Actor2DSprite asprite = new Actor2DSprite();
                asprite.Texture = frame;
                asprite.Position.X = 130;
                asprite.Position.Y = 80;
                asprite.DrawingPriority = 20;
                asprite.CenterPosition = CenterPosition.UpperLeft;
                AddActor(asprite);
            }
            {
                // Return button: fades to black, then disconnects, removes the cursor scene and
                // goes back to the IP connection scene.
                ImageButtonActor aactor = new ImageButtonActor(returnButton, returnButtonOver);
                aactor.Position.X = 720;
                aactor.Position.Y = 560;
                aactor.MouseDown += () =>
                {
                    #region fade
                    var fade = new Actor2DSprite();
                    fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                    fade.CenterPosition = CenterPosition.UpperLeft;
                    fade.Color = Color.Black;
                    fade.Color.A = 0;
                    fade.DrawingPriority = 0xff;
                    // When the fade-in of the black overlay completes, the callback runs the
                    // return steps, so nothing is torn down while the fade is still drawing.
                    fade.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Zero, EasingEnd.Zero), 0, 15,
                        (a) =>
                        {
                            P2P.Disconnect();
                            cursorScene.BeVanished();
                            ReturnScene();
                        });
                    AddActor(fade);
                    #endregion

                    // Disabled right away so the buttons cannot be pressed again during the
                    // 15-step fade.
                    SetButtonEnabled(false);
                };
                AddActor(aactor);
            }
            {
                ImageButtonActor aactor = new ImageButtonActor(renew, renewOver);
                aactor.Position.X = 720;
                aactor.Position.Y = 60;
                // Refresh: refetches, then rebuilds the rows. If the fetch fails, the rows are
                // rebuilt from the old entries and the scroll position still resets to the top.
                aactor.MouseDown += () =>
                {
                    UpdateMatchInformations();
                    UpdateMatchList();
                };
                AddActor(aactor);
            }
            {
                ImageButtonActor aactor = new ImageButtonActor(buildRoom, buildRoomOver);
                aactor.Position.X = 260;
                aactor.Position.Y = 560;
                // Opens the room creation dialog. The buttons are pointed at it and disabled, and
                // the dialog's Cancel, or a failed StartBuildRoom, enables them again.
                aactor.MouseDown += () =>
                {
                    BuildRoom scene = new BuildRoom(this);
                    SetChildSceneToButton(scene);
                    Core.AddScene(scene);
                    SetButtonEnabled(false);
                };
                AddActor(aactor);
            }
            {
                // Placed at the right edge of the list (x 602 = 202 + 400 width) and at the list's
                // top y. Its priority of 21 keeps it above the frame at 20.
                ScrollBar aactor = new ScrollBar(this, scrollBar, scrollBarButton, scrollBarButtonOver);
                aactor.Position.X = 602;
                aactor.Position.Y = 127;
                aactor.DrawingPriority = 21;
                AddActor(aactor);
            }

            // ó‚¯“ü‚ê
            {
                // Starts fully black at the top priority and fades to transparent. This is the
                // entry fade that matches the exit fades.
                Actor2DSprite fadeA = new Actor2DSprite();
                fadeA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                fadeA.CenterPosition = CenterPosition.UpperLeft;
                fadeA.Color = Color.Black;
                fadeA.DrawingPriority = 0xff;
                // At the end of the fade-in, the buttons are enabled and the overlay is removed.
                // The first fetch and list build also happen here, not at scene creation.
                fadeA.AddMover(Actor2DMover.EaseAlphaTo(0.0f, EasingStart.Zero, EasingEnd.Zero), 0, 15,
                        (a) =>
                        {
                            SetButtonEnabled(true);
                            fadeA.BeVanished();

                            UpdateMatchInformations();
                            UpdateMatchList();
                        });
                AddActor(fadeA);
            }

            // Keeps the buttons inert until the fade-in callback enables them.
            SetButtonEnabled(false);

            // The cursor lives in its own scene at the list's priority and is added after all of
            // the lounge actors.
            cursorScene = new Scene2D(false);
            cursorScene.Priority = matchDrawingPriority;
            Core.AddScene(cursorScene);
            cursorScene.AddActor(new CursorActor());
        }

        /// <summary>
        /// Discards every existing row and creates one Match per entry, placed at local y = 60 ×
        /// index. Entry 5, for example, sits at pos.Y 300. Rows are drawn relative to
        /// matchListOffset, so the offset is reset to show the top.
        /// </summary>
        void UpdateMatchList()
        {
            matchListOffset = 0;
            foreach (var i in matchList)
            {
                i.BeVanished();
            }
            matchList.Clear();
            for (int i = 0; i < matchInformations.Length; ++i)
            {
                Match match = new Match(this, matchInformations[i], new Point2D(0, matchHeight * i));
                AddActor(match);
                matchList.Add(match);
            }
            matchListOffset = 0;
        }

        /// <summary>
        /// Returns false and keeps the current entries when no XML is available. Otherwise it
        /// replaces the entries with the filtered and sorted match list.
        /// </summary>
        bool UpdateMatchInformations()
        {
            XElement x = GetLoungeXml();
            if (x == null)
            {
                return false;
            }
            else
            {
                // Only children named match are read, and each must carry server, version, name,
                // category, mode, note and locked, because Element returns null for a missing
                // child and .Value would then throw here. Locked is set only for the exact text
                // "true". Only entries whose version text equals "2059" are kept. Sorting by
                // descending server string length puts rooms with an empty server, which get no
                // Enter button, after the joinable ones.
                matchInformations = x.Elements().Where(a => a.Name.LocalName == "match").Select(a => new MatchInfomation(a.Element("server").Value, a.Element("version").Value, a.Element("name").Value, a.Element("category").Value, a.Element("mode").Value, a.Element("note").Value, a.Element("locked").Value == "true")).Where(a => a.Version == 2059.ToString()).OrderByDescending(a => a.Server.Length).ToArray();
                return true;
            }
        }

        #region unit
        #region member
        // ‚¢‚ë‚¢‚ë‚·‚é
        IEnumerator<EnterCode> EnterMatch(MatchInfomation matchInfo)
        {
            // An empty server yields AlreadyStart. The caller treats that as an error and drops
            // the enumerator, so the iterator is not advanced any further.
            if (matchInfo.Server == string.Empty)
            {
                yield return EnterCode.AlreadyStart;
            }

            // Cleared first so that a password from an earlier attempt cannot be reused, and so
            // that an empty value after the dialog means it was cancelled.
            password = string.Empty;

            // For a locked room, the password dialog is opened and the iterator yields WaitPasword
            // on every step until the dialog scene is no longer alive.
            if (matchInfo.Locked)
            {
                InputPassword ip = new InputPassword(this);
                SetChildSceneToButton(ip);
                Core.AddScene(ip);

                for (; ip.IsAlive; )
                {
                    yield return EnterCode.WaitPasword;
                }

                // The dialog's OK button is disabled while the text is empty, so an empty password
                // here can only come from Cancel.
                if (password == string.Empty)
                {
                    yield return EnterCode.Cancel;
                }
            }

            // The server string must be host:port with at least one colon. The part after the
            // first colon is parsed as the port, and int.Parse throws if it is not a number.
            int port = 0;
            string ip2 = matchInfo.Server;
            string[] ipSpl = ip2.Split(':');
            port = int.Parse(ipSpl[1]);
            // An unlocked room connects with the empty password. An immediate refusal yields
            // Failed and ends the sequence.
            if (!P2P.ConnectAsClient(ipSpl[0], port, password, 0))
            {
                yield return EnterCode.Failed;
                yield break;
            }

            // Yields Connecting on every step while the connection is in progress. The caller
            // counts these steps to time out.
            while (P2P.IsConnecting())
            {
                yield return EnterCode.Connecting;
            }

            // A connection that ended in a disconnect yields Failed, which the caller handles as
            // an error before OK would be read.
            if (P2P.IsDisconnect())
            {
                yield return EnterCode.Failed;
            }

            yield return EnterCode.OK;
        }

        /// <summary>
        /// Hosts a room. It returns false at once if the server cannot be started, and the caller
        /// then re-enables the lounge buttons. On success it fades out and then opens the online
        /// game selection for the new room.
        /// </summary>
        bool StartBuildRoom(string roomname, int port, int delay, string password)
        {
            // The port, delay and password come from the BuildRoom dialog. The 2 and the trailing
            // 0 are passed through unchanged.
            if (!P2P.ConnectAsServer(port, 2, delay, password, 0))
            {
                return false;
            }

            // Marks the matching client's session as a lounge game before the scene changes.
            NetMatchingClient.Match.Instance.gameType = NetMatchingClient.Match.GameType.OnlineLounge;

            cursorScene.BeVanished();
            SetButtonEnabled(false);

            #region fade
            var fade = new Actor2DSprite();
            fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
            fade.CenterPosition = CenterPosition.UpperLeft;
            fade.Color = Color.Black;
            fade.Color.A = 0;
            fade.DrawingPriority = 0xff;
            // On every frame of the fade, P2P.Update is pumped so the new server keeps running,
            // and the menu music fades out.
            fade.Update +=
                (a) =>
                {
                    P2P.Update(P2P.BufferType.None, null, 0);
                    ResourceSound.GetStreamSound("SelectAny").FadeOut(0.5f);
                };
            // After the fade, port and delay are saved so the dialog is prefilled next time. The
            // password itself is not saved; only whether one was set reaches GameSelectOnline.
            fade.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Zero, EasingEnd.Zero), 0, 15,
                (a) =>
                {
                    SaveConfig.Port = port;
                    SaveConfig.Delay = delay;
                    SaveConfig.Save();

                    ResourceSound.GetStreamSound("SelectAny").Stop();
                    Core.AddScene(new GameSelectOnline(roomname, port, password != string.Empty));
                    BeVanished();
                });
            AddActor(fade);
            #endregion

            return true;
        }

        /// <summary>
        /// Called by a row once EnterMatch yields OK. It fades out while pumping P2P and the music,
        /// then checks the connection again, because it can drop during the fade.
        /// </summary>
        void StartToLogin()
        {
            #region fade
            var fade = new Actor2DSprite();
            fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
            fade.CenterPosition = CenterPosition.UpperLeft;
            fade.Color = Color.Black;
            fade.Color.A = 0;
            fade.DrawingPriority = 0xff;
            fade.Update +=
                (a) =>
                {
                    P2P.Update(P2P.BufferType.None, null, 0);
                    ResourceSound.GetStreamSound("SelectAny").FadeOut(0.5f);
                };
            fade.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Zero, EasingEnd.Zero), 0, 15,
                (a) =>
                {
                    ResourceSound.GetStreamSound("SelectAny").Stop();
                    // Still connected means the game selection opens. Otherwise the scene falls
                    // back to the IP connection scene.
                    if (P2P.IsConnected())
                    {
                        Core.AddScene(new GameSelectOnline());
                        BeVanished();
                    }
                    else
                    {
                        ReturnScene();
                    }
                });
            AddActor(fade);
            #endregion
        }
        #endregion
        #region helper method
        /// <summary>
        /// Returns the lounge XML from the matching client, or null when the text is null or empty
        /// or when fetching or parsing throws anything. Every exception is caught and swallowed.
        /// </summary>
        XElement GetLoungeXml()
        {
            try
            {
                string lounge = NetMatchingClient.Match.Instance.GetLoungeXml();
                if (lounge == null || lounge == string.Empty)
                {
                    return null;
                }
                // XElement.Parse throws on malformed text, and that exception is caught by the
                // catch below, which leads to the null return.
                return XElement.Parse(lounge);
            }
            catch
            {
            }
            return null;
        }
        #endregion
        #endregion
        #endregion

        #region helper method
        /// <summary>
        /// Leaves for the IP connection scene and removes the lounge. The callers handle
        /// disconnecting and the cursor scene themselves.
        /// </summary>
        void ReturnScene()
        {
            Core.AddScene(new ConnectOnlineUsingIP(false));
            BeVanished();
        }

        /// <summary>
        /// Sets ChildScene on every text button and every image button in the lounge to the dialog
        /// that is about to open.
        /// </summary>
        void SetChildSceneToButton(Scene2D childScene)
        {
            foreach (TextButtonActor i in AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
            {
                i.ChildScene = childScene;
            }
            foreach (ImageButtonActor i in AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
            {
                i.ChildScene = childScene;
            }
        }

        /// <summary>
        /// Enables or disables every text button and image button in the lounge. Rows add their
        /// Enter buttons to the lounge, so those are included.
        /// </summary>
        void SetButtonEnabled(bool value)
        {
            foreach (TextButtonActor i in AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
            {
                i.Enabled = value;
            }
            foreach (ImageButtonActor i in AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
            {
                i.Enabled = value;
            }
        }
        #endregion

        /// <summary>
        /// Scroll track drawn from a texture, with a draggable knob button. Dragging maps the
        /// knob's position on the track to matchListOffset, and every frame the knob is placed from
        /// the offset again.
        /// </summary>
        class ScrollBar : Actor2D
        {
            Texture scrollBar;
            OnlineLounge scene;

            public ImageButtonActor ScrollBarButton { get; private set; }

            public ScrollBar(OnlineLounge scene, Texture scrollBar, Texture scrollBarButton, Texture scrollBarButtonOver)
            {
                this.scene = scene;
                this.scrollBar = scrollBar;
                ScrollBarButton = new ImageButtonActor(scrollBarButton, scrollBarButtonOver);
            }

            public override void OnStart()
            {
                bool mouseHolding = false;
                ScrollBarButton.CenterPosition = CenterPosition.Center;
                ScrollBarButton.Update +=
                    (a) =>
                    {
                        // entryArea is how far the list can scroll: total row height minus the
                        // visible height, floored at 0. With 10 rooms it is 60 × 10 − 350 = 250.
                        // With 5 rooms it is 0, and the list cannot scroll.
                        int entryArea = Math.Max(scene.matchHeight * scene.matchInformations.Length - scene.matchListVisibleAreaHeight, 0);

                        // While the knob is held, the mouse y is clamped between the knob's
                        // half-height from the top and from the bottom of the track, then turned
                        // into a 0..1 fraction. For example, with the track at y 127, a track
                        // height of 350 and a knob height of 50, the range is 152..452, a mouse at
                        // 302 gives t = 150 / 300 = 0.5, and the offset is 125 when entryArea is
                        // 250.
                        if (mouseHolding)
                        {
                            float y = Position.Y + ScrollBarButton.Texture.Size.Y / 2;
                            int y2 = Math.Min((int)(Position.Y + scrollBar.Size.Y - ScrollBarButton.Texture.Size.Y / 2), Mouse.Position.Y);
                            float t = (Math.Max((int)y, y2) - y) / (float)(scrollBar.Size.Y - ScrollBarButton.Texture.Size.Y);
                            scene.matchListOffset = (int)(entryArea * t);
                        }

                        // The offset is converted back to a fraction every frame, so the knob
                        // follows offset changes from anywhere, such as the reset to 0 after a
                        // rebuild. When entryArea is 0 the fraction stays 0, which avoids dividing
                        // by zero.
                        float t2 = 0;
                        if (entryArea > 0)
                        {
                            t2 = (float)scene.matchListOffset / (float)entryArea;
                        }

                        // The knob is centred on the track horizontally and kept one priority
                        // above it.
                        a.Position.X = Position.X + scrollBar.Size.X / 2;
                        a.Position.Y = (float)(Position.Y + ScrollBarButton.Texture.Size.Y / 2 + (scrollBar.Size.Y - ScrollBarButton.Texture.Size.Y) * t2);
                        a.DrawingPriority = DrawingPriority + 1;
                    };
                // Dragging is tracked only between the knob's own MouseDown and MouseUp events.
                ScrollBarButton.MouseDown += () => mouseHolding = true;
                ScrollBarButton.MouseUp += () => mouseHolding = false;

                // The knob is added to the scroll bar's scene in OnStart, because Scene is only
                // available once the actor is in a scene.
                Scene.AddActor(ScrollBarButton);
            }

            /// <summary>
            /// Draws the whole track texture unscaled with its upper left corner at Position.
            /// </summary>
            protected override void DrawActor()
            {
                Scene.DrawRectangle(Position, new Vector2D(0, 0), CenterPosition.UpperLeft, 0, new Vector2D(1, 1), new RectF(0, 0, scrollBar.Size.X, scrollBar.Size.Y), scrollBar, Color.White, AlphaBlend.Blend, DrawingPriority);
            }
        }

        /// <summary>
        /// One row of the room list. It decides when it is visible, draws its clipped box, name and
        /// lock icon, owns its Enter button, and runs the EnterMatch sequence after that button is
        /// pressed.
        /// </summary>
        class Match : Actor2D
        {
            OnlineLounge scene;
            ImageButtonActor enterButton;
            MatchInfomation info;
            Font font;
            /// <summary>
            /// Row position inside the list in pixels (y = 60 × index). Screen y is matchListY +
            /// pos.Y − matchListOffset.
            /// </summary>
            Point2D pos;
            readonly Point2D matchButtonOffset;
            Texture locked;
            /// <summary>
            /// Join sequence in progress, or null when idle. It is advanced once per OnUpdate.
            /// </summary>
            IEnumerator<EnterCode> events;
            /// <summary>
            /// Counts the Connecting results of the current attempt and is reset when Enter is
            /// pressed.
            /// </summary>
            int connectingTime;

            public Match(OnlineLounge scene, MatchInfomation info, Point2D pos)
            {
                this.scene = scene;
                this.info = info;
                this.pos = pos;
                // The Enter button's offset inside a row: (30,30) when the display is 1280 wide,
                // (320,30) for every other width.
                matchButtonOffset = Core.DisplaySize.X != 1280 ? new Point2D(320, 30) : new Point2D(30, 30);
                font = CommonResource.Font;
            }

            public override void OnStart()
            {
                string ImageSizeName = Core.DisplaySize.X.ToString();

                locked = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Locked");
                // Only rooms with a server address get an Enter button. The others draw a red
                // status label at the button's position instead.
                if (info.Server != string.Empty) // •”‰®‚ª‹ó‚¶‚á‚È‚¢
                {
                    Texture enterButton = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Enter");
                    Texture enterButtonOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/EnterOver");

                    this.enterButton = new ImageButtonActor(enterButton, enterButtonOver);
                    this.enterButton.DrawingPriority = matchButtonDrawingPriority;
                    this.enterButton.CenterPosition = CenterPosition.UpperLeft;
                    this.enterButton.Update +=
                        (a) =>
                        {
                            // Repositioned every frame from the scroll offset. The lambda's
                            // enterButton.Size refers to the local Enter texture, not to the
                            // field.
                            this.enterButton.Position.X = scene.matchListX + matchButtonOffset.X;
                            this.enterButton.Position.Y = scene.matchListY + pos.Y - scene.matchListOffset + matchButtonOffset.Y;

                            // Shown while any part of it overlaps the list window: from one
                            // texture height above the top down to the window's bottom edge.
                            if (scene.matchListY - enterButton.Size.Y <= this.enterButton.Position.Y &&
                                this.enterButton.Position.Y <= scene.matchListY + scene.matchListVisibleAreaHeight)
                            {
                                this.enterButton.IsShown = true;
                            }
                            else
                            {
                                this.enterButton.IsShown = false;
                            }
                        };
                    this.enterButton.MouseDown +=
                        () =>
                        {
                            // Clicks count only when the button lies fully inside the window, so a
                            // half-hidden button does nothing. A valid click disables the lounge
                            // buttons and starts a new join sequence.
                            if (scene.matchListY <= this.enterButton.Position.Y &&
                            this.enterButton.Position.Y + enterButton.Size.Y <= scene.matchListY + scene.matchListVisibleAreaHeight)
                            {
                                scene.SetButtonEnabled(false);
                                connectingTime = 0;
                                events = scene.EnterMatch(info);
                            }
                        };
                    // Added to the lounge scene rather than the row, so SetButtonEnabled reaches
                    // it. OnDestruct removes it together with the row.
                    scene.AddActor(this.enterButton);
                }
            }

            public override void OnUpdate()
            {
                // Visible while the row overlaps the window. With offset 125, the rows at pos.Y
                // 120 through 420 are shown and those at 60 and 480 are hidden.
                if (scene.matchListOffset - scene.matchHeight <= pos.Y &&
                    pos.Y <= scene.matchListOffset + scene.matchListVisibleAreaHeight)
                {
                    IsShown = true;
                }
                else
                {
                    IsShown = false;
                }

                // P2P.Update is pumped before every step so that the connection can advance
                // between Connecting results.
                if (events != null) // “ü¯’†
                {
                    P2P.Update(P2P.BufferType.None, null, 0);
                    bool isError = false;
                    // A Connecting result increments the counter, and WaitPasword only keeps the
                    // sequence alive. AlreadyStart, Failed and any other unlisted code set
                    // isError.
                    if (events.MoveNext())
                    {
                        if (events.Current == EnterCode.OK)
                        {
                            scene.StartToLogin();
                            events = null;
                        }
                        else if (events.Current == EnterCode.Connecting)
                        {
                            ++connectingTime;
                        }
                        else if (events.Current == EnterCode.WaitPasword)
                        {
                        }
                        else if (events.Current == EnterCode.Cancel)
                        {
                            events = null;
                            scene.SetButtonEnabled(true);
                        }
                        else
                        {
                            isError = true;
                            events = null;
                        }

                        // After more than 60 Connecting results, that is on the 61st, the attempt
                        // is abandoned, disconnected and reported as an error.
                        if (connectingTime > 60) // 1•b‚ÜØ’f
                        {
                            P2P.Disconnect();
                            events = null;
                            isError = true;
                        }
                    }
                    else
                    {
                        // A sequence that ends without a terminal code is also treated as a
                        // failure.
                        events = null;
                        isError = true;
                    }

                    // The error overlay is its own scene at priority 5 with a half-transparent
                    // black cover and a centred message. The lounge buttons stay disabled until it
                    // is closed.
                    if (isError)
                    {
                        Scene2D s = new Scene2D(false);
                        s.Priority = 5;
                        Core.AddScene(s);
                        var a = new Actor2DSprite();
                        a.CenterPosition = CenterPosition.UpperLeft;
                        a.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                        a.Color = Color.Black;
                        a.Color.A = 0.5f;
                        s.AddActor(a);

                        Actor2DText b = new Actor2DText();
                        b.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2);
                        b.Text = "接続に失敗しました。";
                        b.Font = font;
                        b.Update +=
                            (a_) =>
                            {
                                // Any left mouse press closes the overlay scene and enables the
                                // lounge buttons again.
                                if (Mouse.LeftState == MouseState.Press)
                                {
                                    a_.Scene.BeVanished();
                                    scene.SetButtonEnabled(true);
                                }
                            };
                        s.AddActor(b);
                    }
                }
            }

            /// <summary>
            /// Draws the row clipped to the list window, then its label, name and lock icon at
            /// offsets relative to the row's top.
            /// </summary>
            public override void OnDraw()
            {
                if (IsShown)
                {
                    var ListArea = new RectF(scene.matchListX, scene.matchListY, scene.matchWidth, scene.matchListVisibleAreaHeight);
                    // viewArea is the row's full on-screen box. drawArea clips its top to
                    // matchListY and its bottom to the window's bottom, 477. For example, pos.Y
                    // 120 with offset 125 gives viewArea.Y 122, so drawArea is y 127 with height
                    // 55.
                    var viewArea = new RectF(scene.matchListX, scene.matchListY + pos.Y - scene.matchListOffset, scene.matchWidth, scene.matchHeight);
                    var drawArea = viewArea;
                    drawArea.Y = Math.Max(viewArea.Y, scene.matchListY);
                    drawArea.Height = viewArea.Height - (viewArea.Y - drawArea.Y);
                    drawArea.Height -= Math.Max(0, (drawArea.Y + drawArea.Height) - (scene.matchListY + scene.matchListVisibleAreaHeight));
                    // Every visible row draws the whole list background at the list priority, and
                    // the rows draw over it one level higher.
                    scene.DrawRectangle(new Vector2D(ListArea.X, ListArea.Y), new Vector2D(0, 0), CenterPosition.UpperLeft, 0, new Vector2D(1, 1), new RectF(0, 0, ListArea.Width, ListArea.Height), null, Color.White, AlphaBlend.Blend, matchDrawingPriority);
                    // The top and bottom 1-pixel black border lines are drawn only when that edge
                    // of the row is not clipped.
                    if (viewArea.Y == drawArea.Y)
                    {
                        scene.DrawRectangle(new Vector2D(drawArea.X, drawArea.Y), new Vector2D(0, 0), CenterPosition.UpperLeft, 0, new Vector2D(1, 1), new RectF(0, 0, drawArea.Width, 1), null, Color.Black, AlphaBlend.Blend, matchButtonDrawingPriority);
                    }
                    if (viewArea.Y + viewArea.Height == drawArea.Y + drawArea.Height)
                    {
                        scene.DrawRectangle(new Vector2D(drawArea.X, drawArea.Y + drawArea.Height), new Vector2D(0, 0), CenterPosition.UpperLeft, 0, new Vector2D(1, 1), new RectF(0, 0, drawArea.Width, 1), null, Color.Black, AlphaBlend.Blend, matchButtonDrawingPriority);
                    }
                    if (enterButton == null)
                    {
                        DrawText(new Vector2D(scene.matchListX + matchButtonOffset.X, scene.matchListY + pos.Y - scene.matchListOffset + matchButtonOffset.Y), Vector2D.Zero, CenterPosition.UpperLeft, "対戦中", font.FontSize, Color.Red, font, matchButtonDrawingPriority);
                    }
                    DrawText(new Vector2D(scene.matchListX + 80, scene.matchListY + pos.Y - scene.matchListOffset + 20), Vector2D.Zero, CenterPosition.UpperLeft, info.Name, font.FontSize, Color.White, font, matchButtonDrawingPriority);
                    // The lock texture is centred 30 pixels right of and 30 below the row's top
                    // left corner.
                    if (info.Locked)
                    {
                        DrawRectangle(new Vector2D(scene.matchListX + 30, scene.matchListY + pos.Y - scene.matchListOffset + 30), Vector2D.Zero, CenterPosition.Center, 0, new Vector2D(1, 1), new RectF(0, 0, locked.Size.X, locked.Size.Y), locked, Color.White, AlphaBlend.Blend, matchButtonDrawingPriority);
                    }
                }
            }

            /// <summary>
            /// Vanishes the Enter button, which lives in the lounge scene, so it does not outlive
            /// its row.
            /// </summary>
            public override void OnDestruct()
            {
                if (enterButton != null)
                {
                    enterButton.BeVanished();
                }
            }
        }

        /// <summary>
        /// Modal password dialog for entering a locked room. EnterMatch waits for it to stop being
        /// alive, and it hands the result back only through the parent's password field.
        /// </summary>
        class InputPassword : Scene2D
        {
            OnlineLounge parent;
            Actor2DSprite background;
            ImageButtonActor buttonOK;
            ImageButtonActor buttonCancel;
            Actor2DInputMethod password;
            Font font;

            public InputPassword(OnlineLounge parent)
                : base(false)
            {
                this.parent = parent;

                string ImageSizeName = Core.DisplaySize.X.ToString();

                #region background
                background = new Actor2DSprite();
                background.Texture = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Password");
                background.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2);
                AddActor(background);

                #region OK
                {
                    Texture ok = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/OK");
                    Texture okOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/OKOver");

                    buttonOK = new ImageButtonActor(ok, okOver);
                    buttonOK.Position = background.Position;
                    buttonOK.Position.X -= 90;
                    buttonOK.Position.Y += 70;
                    buttonOK.MouseDown += () =>
                    {
                        // OK copies the typed text and closes the dialog. EnterMatch then reads
                        // the text as the password.
                        parent.password = password.Text;
                        BeVanished();
                    };
                    buttonOK.Update +=
                        (a) =>
                        {
                            // OK is enabled only while some text is typed, which keeps an empty
                            // password meaning Cancel.
                            if (password.Text != string.Empty)
                            {
                                buttonOK.Enabled = true;
                            }
                            else
                            {
                                buttonOK.Enabled = false;
                            }
                        };
                    AddActor(buttonOK);
                }
                #endregion

                #region Cancel
                {
                    Texture cancel = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Cancel");
                    Texture cancelOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/CancelOver");

                    buttonCancel = new ImageButtonActor(cancel, cancelOver);
                    buttonCancel.Position = background.Position;
                    buttonCancel.Position.X += 90;
                    buttonCancel.Position.Y += 70;
                    // Cancel clears the parent's password, so EnterMatch yields Cancel.
                    buttonCancel.MouseDown += () =>
                    {
                        parent.password = string.Empty;
                        BeVanished();
                    };
                    AddActor(buttonCancel);
                }
                #endregion

                #region text box
                font = CommonResource.Font;
                password = new Actor2DInputMethod();
                password.Position.X = 330;
                password.Position.Y = 304;
                password.TextBoxSize.X = 140;
                password.TextBoxSize.Y = 14;
                password.Font = font;
                password.TextBoxBackgroundColor.A = 0.0f;
                password.DoAlwaysShowsCursor = false;
                AddActor(password);
                #endregion
                #endregion
            }
        }

        /// <summary>
        /// Dialog for hosting a room: room name, port, a delay from 1 to 5 and an optional
        /// password. Its OK button calls StartBuildRoom on the parent.
        /// </summary>
        class BuildRoom : Scene2D
        {
            OnlineLounge parent;
            Actor2DSprite background;
            Actor2DText error;
            ImageButtonActor buttonOK;
            ImageButtonActor buttonCancel;
            Actor2DInputMethod roomname;
            Actor2DInputMethod port;
            Actor2DInputMethod password;
            TextButtonActor[] delays;
            Font font;

            public int Delay { get; set; }

            public BuildRoom(OnlineLounge parent)
                : base(false)
            {
                this.parent = parent;
                // This default is overwritten by the saved delay at the end of the constructor.
                Delay = 3;

                string ImageSizeName = Core.DisplaySize.X.ToString();

                #region background
                background = new Actor2DSprite();
                background.Texture = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/BuildRoomBackground");
                background.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2 + 30);
                AddActor(background);

                #region OK
                {
                    Texture ok = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/OK");
                    Texture okOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/OKOver");

                    buttonOK = new ImageButtonActor(ok, okOver);
                    buttonOK.Position = background.Position;
                    buttonOK.Position.X -= 90;
                    buttonOK.Position.Y += 110;
                    buttonOK.MouseDown +=
                        () =>
                        {
                            BeVanished();
                            // The dialog is vanished before the server is started. If starting
                            // fails, only the lounge buttons are enabled again, and the typed
                            // values are lost.
                            if (!parent.StartBuildRoom(roomname.Text, int.Parse(port.Text), Delay, password.Text))
                            {
                                parent.SetButtonEnabled(true);
                            }
                        };
                    // Validates the fields every frame. The flags are set first, and each failing
                    // check disables OK, dims it and sets the message. The port check runs last,
                    // so when both fields are bad the port message is the one shown. The error
                    // label is created later in the constructor, but this lambda only runs after
                    // construction.
                    buttonOK.Update +=
                        (a) =>
                        {
                            buttonOK.Enabled = true;
                            error.Text = string.Empty;
                            a.Color.A = 1;

                            if (roomname.Text == string.Empty)
                            {
                                buttonOK.Enabled = false;
                                error.Text = "部屋名を入力してください。";
                                a.Color.A = 0.7f;
                            }

                            // OK requires a port that int.TryParse accepts, which is what makes
                            // the int.Parse in the MouseDown handler succeed. The range of the
                            // value is not checked.
                            int n = 0;
                            if (!int.TryParse(port.Text, out n))
                            {
                                buttonOK.Enabled = false;
                                error.Text = "不正なポート番号です。";
                                a.Color.A = 0.7f;
                            }
                        };
                    AddActor(buttonOK);
                }
                #endregion

                #region Cancel
                {
                    Texture cancel = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/Cancel");
                    Texture cancelOver = Utl.LoadTextureDDSorPNG(@"System/OnlineLounge/" + ImageSizeName + @"/CancelOver");

                    buttonCancel = new ImageButtonActor(cancel, cancelOver);
                    buttonCancel.Position = background.Position;
                    buttonCancel.Position.X += 90;
                    buttonCancel.Position.Y += 110;
                    buttonCancel.MouseDown += () =>
                    {
                        BeVanished();
                        parent.SetButtonEnabled(true);
                    };
                    AddActor(buttonCancel);
                }
                #endregion

                #region text box
                font = CommonResource.Font;
                roomname = new Actor2DInputMethod();
                roomname.Position.X = 274;
                roomname.Position.Y = 241;
                roomname.TextBoxSize.X = 250;
                roomname.TextBoxSize.Y = 14;
                roomname.Font = font;
                roomname.TextBoxBackgroundColor.A = 0.0f;
                roomname.DoAlwaysShowsCursor = false;
                AddActor(roomname);
                port = new Actor2DInputMethod();
                port.Position.X = 274;
                port.Position.Y = 292;
                port.TextBoxSize.X = 140;
                port.TextBoxSize.Y = 14;
                port.Font = font;
                port.TextBoxBackgroundColor.A = 0.0f;
                port.DoAlwaysShowsCursor = false;
                AddActor(port);

                // Five delay buttons labelled 1–5, 30 pixels apart. The captured copy ind gives
                // each lambda its own index instead of the loop's final one.
                delays = new TextButtonActor[5];
                for (int i = 0; i < 5; ++i)
                {
                    int ind = i;
                    delays[i] = new TextButtonActor();
                    delays[i].Position.X = 274 + i * 30;
                    delays[i].Position.Y = 340;
                    delays[i].Text = (i + 1).ToString();
                    delays[i].Font = font;
                    delays[i].CenterPosition = CenterPosition.UpperLeft;
                    delays[i].ColorNormal = Color.White;
                    delays[i].ColorOver = Color.Red;
                    delays[i].Update +=
                        (a) =>
                        {
                            // The selected delay is drawn at full alpha and the others at 0.7.
                            // Clicking a button sets Delay to its label's value.
                            if (Delay == ind + 1)
                            {
                                a.Color.A = 1;
                            }
                            else
                            {
                                a.Color.A = 0.7f;
                            }
                        };
                    delays[i].MouseDown +=
                        () =>
                        {
                            Delay = ind + 1;
                        };
                    AddActor(delays[i]);
                }

                password = new Actor2DInputMethod();
                password.Position.X = 274;
                password.Position.Y = 386;
                password.TextBoxSize.X = 140;
                password.TextBoxSize.Y = 14;
                password.Font = font;
                password.TextBoxBackgroundColor.A = 0.0f;
                password.DoAlwaysShowsCursor = false;
                AddActor(password);

                error = new Actor2DText();
                error.CenterPosition = CenterPosition.UpperLeft;
                error.Position.X = 274;
                error.Position.Y = 406;
                error.Font = font;
                error.Color = Color.Red;
                AddActor(error);
                #endregion
                #endregion

                // Prefills the port and delay from the saved settings that StartBuildRoom wrote
                // the last time a room was hosted.
                port.Text = SaveConfig.Port.ToString();
                Delay = SaveConfig.Delay;
            }
        }
    }
}
