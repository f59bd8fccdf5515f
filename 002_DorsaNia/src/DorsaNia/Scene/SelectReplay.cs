/*
 * Lists the .rpy files under replay/ in pages of 15 buttons. Picking a file opens a ScnSelectView
 * overlay scene to choose whose view to watch. The overlay reads only the file header and pauses
 * this scene by clearing IsUpdated. When it vanishes, it writes the chosen player, or -1, into
 * replayUserNum and resumes this scene. OnUpdated then loads the full file and moves on to
 * GameVSReplay. Scene changes go through toNext, which disables the buttons, fades out the music
 * and fades fadeA to black before vanishing and adding the next scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using System.IO;
using DorsaNia.Actor;

namespace DorsaNia.Scene {
    //MEMO:
    //  リプレイを見る準備画面
    class SelectReplay : Scene2D {
        /// <summary>
        /// player stays -1 unless a player button is clicked. So cancelling, right-clicking or a
        /// failed header load all report -1 to the parent.
        /// </summary>
        class ScnSelectView : Scene2D {
            string path = string.Empty;

            int player = -1;
            SelectReplay scnSelectRep;
            string[] playerNames = new string[0];
            int playerMax = 0;
            bool hasError = false;
            public ScnSelectView(SelectReplay scnSelectRep,string path) {
                this.scnSelectRep = scnSelectRep;
                this.path = path;
            }

            public override void OnStart() {
                // Pauses the parent until OnVanish runs. If the header fails to load, the overlay
                // vanishes at once with -1.
                scnSelectRep.IsUpdated = false;
                if (Game.ReplayData.LoadHead(path)) {
                    // Any VersionID other than this constant sets hasError. That only adds a
                    // warning; playback is still allowed.
                    hasError = Game.ReplayData.VersionID != 20011;
                    playerMax = Game.ReplayData.GetUserCount();
                    playerNames = new string[playerMax];
                    // The names are copied into an array sized by GetUserCount, so GetPlayerNames
                    // must not return more entries than that count.
                    Game.ReplayData.GetPlayerNames().CopyTo(playerNames, 0);
                } else {
                    player = -1;
                    BeVanished();
                }
            }
            public override void OnFirstSync() {
                var back = new Actor2DSprite();
                back.Src = new RectF(0, 0, 800, 600);
                back.CenterPosition = CenterPosition.LEFT_UP;
                back.Color = Color.Black;
                // 70% opaque black dims the file list behind the overlay.
                back.Color.A = 0.7f;
                back.DrawingPriority = 0;

                AddActor(back);


                if (hasError) {
                    var versionWarningText = new Actor2DText();
                    versionWarningText.Font = CommonResource.TalkingFont;
                    versionWarningText.Color = Color.Red;
                    versionWarningText.Text = "本体のバージョンとリプレイファイルのバージョンが違います。正常に再生できない可能性があります。";
                    versionWarningText.Position.X = 400;
                    versionWarningText.Position.Y = 80;
                    AddActor(versionWarningText);
                }

                var text = new Actor2DText();
                text.Font = CommonResource.BigFont;
                text.Text = "見る対象のプレイヤーを選択してください。";
                text.Position.X = 400;
                text.Position.Y = 50;
                AddActor(text);
                var position = 150;
                // One button per player, 40 apart starting at y = 150: the third player sits at y
                // = 230.
                for (int i = 0; i < playerMax; i++) {
                    // Copies i so each delegate captures its own index; the for-loop variable is
                    // shared by all iterations.
                    int num = i;
                    var button = new ActTextButton();
                    button.CenterPosition = CenterPosition.LEFT_UP;
                    button.Font = CommonResource.TalkingFont;
                    button.Text = "プレイヤー" + (i + 1) + " : " + playerNames[i];
                    button.Position.X = 300;
                    button.Position.Y = position;
                    button.ColorOver = Color.Red;
                    button.MouseDown += delegate() {
                        player = num;
                        BeVanished();
                    };
                    AddActor(button);
                    position += 40;
                }

                // The back button sits 50 below the next row slot: with two players it is at 150 +
                // 2 × 40 + 50 = 280.
                position += 50;
                ActTextButton cancelButton = new ActTextButton();
                cancelButton.Font = CommonResource.BigFont;
                cancelButton.Text = "戻る";
                cancelButton.Position.X = 400;
                cancelButton.Position.Y = position;
                cancelButton.ColorOver = Color.Red;
                cancelButton.MouseDown += delegate() {
                    player = -1;
                    BeVanished();
                };
                AddActor(cancelButton);
                AddActor(new CursorActor());
            }
            public override void OnUpdated() {
                if (Mouse.RightState == MouseState.DOWN) { player = -1; BeVanished(); }
            }
            public override void OnVanish() {
                // Hands the result to the parent and resumes it. The parent acts on the result in
                // its own OnUpdated.
                scnSelectRep.replayUserNum = player;
                scnSelectRep.IsUpdated = true;
            }
        }
        // ボタンを制御するメソッド
        private void SetButtonEnabled(bool value) {
            // Walks every actor in the scene, shown or hidden, covering both image buttons and
            // text buttons.
            foreach (var on in from act in AllActors where act is ButtonActor select act as ButtonActor) {
                on.Enabled = value;
            }
            foreach (var on in from act in AllActors where act is ActTextButton select act as ActTextButton) {
                on.Enabled = value;
            }
        }

        static Texture background;
        Texture cancel;
        Texture cancelSelected;
        
        string[] file_paths;
        string[] file_names;


        Actor2DSprite fadeA;

        string ret_path = string.Empty;
        int replayUserNum = -1;

        public SelectReplay() {
            // Clears any previously loaded replay before the list is built.
            Game.ReplayData.Reset();

            // Subfolders are searched too, and a missing replay/ folder makes this call throw.
            // file_names keeps only the file name, so files in different subfolders can show the
            // same label.
            file_paths = Directory.GetFiles("replay/", "*.rpy", SearchOption.AllDirectories);
            file_names = new string[file_paths.Length];
            for (int i = 0; i < file_paths.Length; i++) {
                file_names[i] = Path.GetFileName(file_paths[i]);
            }
        }

        /// <summary>
        /// Pages of file buttons. Each inner list holds up to 15 buttons, and the last page holds
        /// the rest.
        /// </summary>
        private List<List<ActTextButton>> contents = new List<List<ActTextButton>>();
        public override void OnFirstSync() {
            background = GraphicsManager.CreateTexture("System/replay_background.png");
            cancel = GraphicsManager.CreateTexture("System/return.png");
            cancelSelected = GraphicsManager.CreateTexture("System/returnOver.png");
            
            var back = new Actor2DSprite();
            back.Texture = background;
            back.CenterPosition = CenterPosition.LEFT_UP;
            AddActor(back);

            fadeA = new Actor2DSprite();
            fadeA.Src = new RectF(0, 0, 800, 600);
            fadeA.CenterPosition = CenterPosition.LEFT_UP;
            fadeA.Color = Color.Black;
            fadeA.DrawingPriority = 255;
            // Fades the black cover away and enables the buttons only when that fade ends.
            fadeA.AddMover(
                Actor2DMover.EaseAlphaTo(0.0f, EasingStart.MIN, EasingEnd.MIN),
                0, 15, delegate(Actor2D a) { SetButtonEnabled(true); }
            );
            AddActor(fadeA);

            var cancelButton = new ButtonActor(cancel, cancelSelected);
            cancelButton.Position = new Vector2D(700, 550);
            cancelButton.MouseDown += delegate() {
                SetButtonEnabled(false);
                toNext(new Title());
            };
            AddActor(cancelButton);

            List<ActTextButton> sub = new List<ActTextButton>();
            for (int i = 0; i < file_paths.Length; i++) {
                {
                    int ind = i;
                    ActTextButton selectButton = new ActTextButton();
                    selectButton.ColorNormal = Color.White;
                    selectButton.ColorOver = Color.Red;
                    selectButton.Font = CommonResource.Font;
                    selectButton.Text = file_names[i];
                    selectButton.Position.X = 50;
                    // Rows repeat every 15 files, so every page reuses the same 15 slots. File i =
                    // 16 is on page 2 at y = 50 + 30 × 1 = 80.
                    selectButton.Position.Y = 50 + 30 * (i % 15 );
                    selectButton.CenterPosition = CenterPosition.LEFT_UP;
                    selectButton.MouseDown += delegate() {
                        ret_path = file_paths[ind];
                        // Opens the overlay on top. This scene is paused until the overlay reports
                        // back.
                        Core.AddScene(new ScnSelectView(this, ret_path));
                    };
                    // Every file button starts hidden, paused and disabled; only the buttons of
                    // the selected page are turned on.
                    selectButton.IsShown = false;
                    selectButton.IsUpdated = false;
                    selectButton.Enabled = false;
                    AddActor(selectButton);
                    sub.Add(selectButton);
                    // Closes a page at 15 buttons: 32 files give pages of 15, 15 and 2.
                    if (sub.Count() >= 15) {
                        contents.Add(sub);
                        sub = new List<ActTextButton>();
                    }
                }
            }
            // Keeps a partial last page. With exactly 30 files the list is already empty here, so
            // no empty page is added.
            if (sub.Count() > 0) {
                contents.Add(sub);
            }

            for (int i = 0; i < contents.Count(); i++) {
                ActTextButton pageSelectButton = new ActTextButton();
                pageSelectButton.ColorNormal = Color.White;
                pageSelectButton.ColorOver = Color.Red;
                pageSelectButton.Font = CommonResource.Font;
                pageSelectButton.Text = "ページ" + (i+1);
                // Page tabs are 70 apart along y = 510: the tab for page 3 is at x = 190.
                pageSelectButton.Position.X = 50 + i * 70;
                pageSelectButton.Position.Y = 510;
                pageSelectButton.CenterPosition = CenterPosition.LEFT_UP;
                int ind_ = i;
                pageSelectButton.MouseDown += delegate() {
                    // Hides every page first, then shows the chosen one, so exactly one page is
                    // visible after a click.
                    foreach (var actorList in contents) {
                        foreach (var a in actorList) {
                            a.IsShown = false;
                            a.IsUpdated = false;
                            a.Enabled = false;
                        }
                    }
                    foreach (var b in contents[ind_]) {
                        b.IsShown = true;
                        b.IsUpdated = true;
                        b.Enabled = true;
                    }
                };
                AddActor(pageSelectButton);
            }
            // Starts on page 1. With no replay files there are no pages and no tabs.
            if (contents.Count() > 0) {
                foreach (var c in contents[0]) {
                    c.IsShown = true;
                    c.IsUpdated = true;
                    c.Enabled = true;
                }
            }


            AddActor(new CursorActor());

            ResourceSound.GetStreamSound("SelectAny").FadeIn(2, 1);
            ResourceSound.GetStreamSound("SelectAny").Play(-1);
        }

        public override void OnUpdated() {
            // Runs once the overlay has reported a player. If Load fails, replayUserNum stays set
            // and the load is tried again on each update.
            if (replayUserNum >= 0 && Game.ReplayData.Load(ret_path)) {
                toNext(new GameVSReplay(replayUserNum));
                replayUserNum = -1; // 読み込みと切り替えは一度だけ
            }
        }

        public override void OnVanish() {
            ResourceSound.GetStreamSound("SelectAny").Stop();
        }

        /// <summary>シーンをマナー良く切り替える</summary>
        /// <param name="s">次のシーン</param>
        private void toNext(Scene2D s) {
            // Disables input first so no second change can start during the fade. The next scene
            // is added only after this one vanishes, when fadeA reaches full black; a null s just
            // vanishes this scene.
            SetButtonEnabled(false);
            ResourceSound.GetStreamSound("SelectAny").FadeOut(2);
            fadeA.AddMover(
                Actor2DMover.EaseAlphaTo(1.0f, EasingStart.MIN, EasingEnd.MIN), 
                0, 15, delegate(Actor2D a) {
                    BeVanished();
                    if (s != null) Core.AddScene(s);
                }
            );
        }
    }
}
