/*
 * Scripts the first story stage as a tutorial scene built on ScnGameStory. Setup loads the stage
 * map and tiles. An initialization iterator then loads the portrait and explanation textures one
 * per step, sets sound and flags on civilizations 0 and 1, and starts the story stream. The update
 * iterator runs the tutorial as a chain of dialogues and waits, each wait yielding until a
 * condition on units, selections, buildings or RS values holds, with ExistsUnits supplying the
 * position checks. Teardown records the stage as cleared when civilization 0's team wins, queues
 * the story selection scene and stops the story stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using DorsaNia.Game.Main;

namespace DorsaNia.Game.Stories
{
    //=====================================================================
    //=== ストーリー用シーン
    //=====================================================================
    class Story01 : ScnGameStory
    {
	    //=====================================================================
	    //=== コンストラクタ & デストラクタ
	    //=====================================================================
        //--------------------------------------------
	    //--- シーンの初期化
        //--------------------------------------------
        protected override Story CreateInitializeStoryParamater()
        {
            // Builds the Story the base scene starts from: map data and tile data come from two
            // separate CSV files.
            Story st = new Story();

            st.LoadMap("Story/Story01.csv");
            st.LoadTiles("Story/Story01Map.csv");
            
            return st;
        }

        protected override System.Collections.IEnumerable GetInitializeMethod()
        {
            // Every texture load is followed by yield return null, so loading is spread over
            // several resumptions of the iterator instead of one long step.
            aliceHuman =  GraphicsManager.CreateTexture("Story/Human/alice2.png");
            yield return null;
            alice_m_Human = GraphicsManager.CreateTexture("Story/Human/alice2_megane.png");
            yield return null;

            //画像
            description01 = GraphicsManager.CreateTexture("Story/Story01/Description01.png");
            yield return null;
            description02 = GraphicsManager.CreateTexture("Story/Story01/Description02.png");
            yield return null;
            description03 = GraphicsManager.CreateTexture("Story/Story01/Description03.png");
            yield return null;
            description04 = GraphicsManager.CreateTexture("Story/Story01/Description04.png");
            yield return null;
            description05 = GraphicsManager.CreateTexture("Story/Story01/Description05.png");
            yield return null;
            description06 = GraphicsManager.CreateTexture("Story/Story01/Description06.png");
            yield return null;
            
            //音楽の設定
            ResourceSound.SetBGM("Shujinkou");
            yield return null;
            //アリスは死んでいる
            Main.Civilizations[0].IsLivingDead = true;
            // Civilization 1 is the only other civilization this script touches; its flag is set
            // before play begins.
            Main.Civilizations[1].AI.NeverGiveup = true;

            //ストーリーの音楽再生
            ResourceSound.GetStreamSound("Story1").FadeIn(2.0f, 1.0f);
            // Both calls use the same "Story1" stream that OnDestruct stops, so that name must
            // stay in sync there.
            ResourceSound.GetStreamSound("Story1").Play(-1);

            //ごみ集め
            GC.Collect();
        }
        /// <summary>
        /// These portrait and explanation textures are created in GetInitializeMethod and only read
        /// in GetUpdateMethod, so the update script relies on initialization having run first.
        /// </summary>
        private Texture aliceHuman;
        private Texture alice_m_Human;
        private Texture description01;
        private Texture description02;
        private Texture description03;
        private Texture description04;
        private Texture description05;
        private Texture description06;
        //-------------------------------------------------------------
        //--- 更新
        //-------------------------------------------------------------
        protected override System.Collections.IEnumerable GetUpdateMethod()
        {
            //会話部分
            StartTalking();
            // Lines are queued with SetText between StartTalking and the UpdateTalking loop;
            // SetHuman calls placed between them take effect in order with the text.
            SetText("――魔法の森");
            SetText("・・・");
            SetText("【？？？】\nそこに誰かいるの？");
            SetHuman(1, aliceHuman);
            SetText("【？？？】\n・・・人間？このへんでは見ない顔ね。");
            SetText("【？？？】\nにしても、いかにも道に迷ったって顔してるじゃない。");
            SetText("【？？？】\n用事がなかったらすぐにでも人里に送ってやれるんだけど・・・");
            SetText("【？？？】\n今はちょっとそういう状況でもないのよね。");
            SetText("【アリス】\nそう言えば自己紹介がまだだったわね。わたしはアリス。");
            SetText("【アリス】\nいきなり急な話だけど、この森はどうも今様子がおかしいみたいなの。");
            SetText("【アリス】\n何があるかまだよくわからないし、危険だと思って間違いないわね。");
            SetText("【アリス】\n危険に対応できる知識があればいいんだけど・・・あるわけないか。");
            SetText("【アリス】\nとりあえず簡単な護身の方法は教えておいた方がいいわね。");
            SetText("【アリス】\nどちらかというと指揮とかの類だけど、こういう場合には有効だから。");
            // Yields until UpdateTalking reports the queued conversation finished; EndTalking must
            // follow before the next StartTalking.
            while (UpdateTalking())
                yield return null;
            EndTalking();

            // The story stream fades over 2.0 while the loop waits 30 resumptions before the
            // battle music starts, so the two tracks do not overlap abruptly.
            ResourceSound.GetStreamSound("Story1").FadeOut(2.0f);
            for (int i = 0; i < 30; ++i)
                yield return null;

            ResourceSound.Battle_BGM.FadeIn(2.0f, 1.0f);
            ResourceSound.Battle_BGM.Play(-1);

            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nさて、これから操作方法について説明するわ。");
            SetText("【アリス】\n結構複雑だから、しっかり話を聞いて覚えてね。");
            SetText("【アリス】\n実際に操作してもらっている間に左上にメッセージを出すときがあるから、出来るだけ注目しておいてくれると助かるわ。");
            SetText("【アリス】\nさ、始めるわよ。");
            while (UpdateTalking())
                yield return null;
            EndTalking();

            //移動操作の説明------------------------------------------------------------------

            int place1X = 15;
            int place1Y = 15;

            SceneField.DrawsPoint = true;
            float px = 0, py = 0;
            // Converts tile (15, 15) to the centre position of that tile, which is written into
            // SceneField.PointPosition.
            Utls.MapTipNumbertoTipCenterPosition(place1X,place1Y, ref px, ref py);
            SceneField.PointPosition.X = px;
            SceneField.PointPosition.Y = py;

            SceneField.DrawsPoint = false;
            // First farmer for pnum 0; the later checks count pnum 0 units, so this unit is part
            // of every total below.
            AddUnitFarmer(place1X, place1Y, 0);
            SendMessage("今出てきた妖精は味方。あなたの指示に従ってくれるわ。");
            SendMessage("これらに上手く指示を出して運用していくの。");
            
            Main.Civilizations[0].IsLivingDead = false;
            SetAim("目的：ユニットを選択する。");

            // i counts resumptions of the loop; hints are sent at 10 and 40, and the loop ends as
            // soon as civilization 0 reports a selected unit, whatever the count.
            for(int i = 0;;++i){
                if(i == 10)
                    SendMessage("まずは移動の方法ね。");
                if(i == 40)
                    SendMessage("ユニットを左クリックし・・・");
                if(Main.Civilizations[0].DidSelectMyUnits())
                    break;
                yield return null;
            }
            SendMessage("そう、この状態で移動したい場所を右クリック。");
            SendMessage("同じようにして旗の近くまで移動させてみて。");
            SetAim("目的：ユニットを旗まで移動する。");
            
            int place2X = 17;
            int place2Y = 25;

            SceneField.DrawsPoint = true;
            float px1 = 0, py1 = 0;
            Utls.MapTipNumbertoTipCenterPosition(place2X, place2Y, ref px1, ref py1);
            SceneField.PointPosition.X = px1;
            SceneField.PointPosition.Y = py1;

            // Paired with the -1 call after the wait, which uses otherwise identical arguments;
            // changing one call without the other leaves the map effect unbalanced.
            Main.map.BuildingGetSight(1, place2X, place2Y, 1, 0, 1, 4);

            // Waits until any pnum 0 unit is within radius 4 of the flag tile, which is 128 in
            // position units according to ExistsUnits.
            while (!ExistsUnits(place2X, place2Y, 4))
                yield return null;

            SceneField.DrawsPoint = false;
            Main.map.BuildingGetSight(-1, place2X, place2Y, 1, 0, 1, 4);
            SendMessage("いい感じね。もう一回やってみましょうか。");
            SetAim("目的：ユニットを旗まで移動する。");

            int place3X = 17;
            int place3Y = 37;

            SceneField.DrawsPoint = true;
            float px2 = 0, py2 = 0;
            Utls.MapTipNumbertoTipCenterPosition(place3X, place3Y, ref px2, ref py2);
            SceneField.PointPosition.X = px2;
            SceneField.PointPosition.Y = py2;

            Main.map.BuildingGetSight(1, place3X, place3Y, 1, 0, 1, 4);

            while (!ExistsUnits(place3X, place3Y, 4))
                yield return null;

            SceneField.DrawsPoint = false;
            Main.map.BuildingGetSight(-1, place3X, place3Y, 1, 0, 1, 4);
            SendMessage("次の旗まで行くと味方が待っているわ。");
            SetAim("目的：ユニットを旗まで移動する。");

            int place4X = 27;
            int place4Y = 46;

            SceneField.DrawsPoint = true;
            float px3 = 0, py3 = 0;
            Utls.MapTipNumbertoTipCenterPosition(place4X, place4Y, ref px3, ref py3);
            SceneField.PointPosition.X = px3;
            SceneField.PointPosition.Y = py3;

            Main.map.BuildingGetSight(1, place4X, place4Y, 1, 0, 1, 4);

            // Checks three centres at y-2, y and y+2, so a unit standing anywhere in a taller band
            // around the flag satisfies the goal.
            while (!(ExistsUnits(place4X, place4Y, 4) || ExistsUnits(place4X, place4Y+2, 4) || ExistsUnits(place4X, place4Y-2, 4)))
                yield return null;

            SceneField.DrawsPoint = false;
            Main.map.BuildingGetSight(-1, place4X, place4Y, 1, 0, 1, 4);
            // Three farmers are added at y-1, y and y+1; with the first farmer this makes four
            // pnum 0 units, which is the total the next loop waits for.
            AddUnitFarmer(place4X, place4Y-1, 0);
            AddUnitFarmer(place4X, place4Y, 0);
            AddUnitFarmer(place4X, place4Y + 1, 0);
            SendMessage("無事に味方と合流できたわね。");

            SetAim("目的：ユニットを全て選択する。");
            for(int i = 0;;++i){
                if(i == 10)
                    SendMessage("複数のユニットを選択することも可能よ。");
                else if(i == 40)
                    SendMessage("ドラッグして選択したいユニットを囲んで・・・");
                // Counts non-null pnum 0 entries in SUnit; the loop ends only when exactly four
                // are selected, i.e. every unit placed so far.
                int t = 0;
                foreach(Unit u in Main.Civilizations[0].SUnit) {
                    if (u != null && u.pnum == 0)
                        t++;
                }
                if (t == 4)
                    break;
                yield return null;
            }

            SetAim("目的：森の奥へ進む。");
            SendMessage("そうそう。");
            SendMessage("あとはさっきと同じように目的地を指定すればいいわ。");
            SendMessage("この調子で奥に進みましょうか。");

            int place5X = 34;
            int place5Y = 14;

            // This goal has no flag marker and uses a wider radius of 6, so units only need to
            // come near tile (34, 14).
            while (!ExistsUnits(place5X, place5Y, 6))
                yield return null;

            // Takes the first building category of civilization 0 whose type is HomeCenter;
            // indexing [0] throws if there is none.
            AddBuilding(place5X, place5Y, 0, Main.Civilizations[0].GetBuildingCategories(bc => bc.type == BuildingType.HomeCenter)[0]);
            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nこ、これは博麗神社！？どうしてこんなところに・・・");
            SetText("【アリス】\n偽物なのはわかるけど、造りはそっくりだし魔力も通っている・・・");
            SetText("【アリス】\n何だかよくわからないけど、拠点としては使えそうね。");
            SetHuman(1, alice_m_Human);
            SetText("【アリス】\nさて、まず拠点の説明をしましょうか。");
            SetText("【アリス】\n拠点はその名のとおり戦闘において最も重要となる場所よ。");
            SetText("【アリス】\n機能としてはユニークユニットと農民の生産、勢力レベルのアップグレードができるわ。");
            SetText("【アリス】\n勢力レベルについてはまた今度説明するとして、ユニークユニットと農民（白ユニット）について説明するわね。");
            SetText("【アリス】\nユニークユニットは種類ごとに一体しか場に存在できない特別なユニットよ。博麗神社だと霊夢・魔理沙・萃香を呼べるわ。");
            SetText("【アリス】\nユニークユニットはそれぞれ強力な能力を持ってるんだけど、それについてもまた次の機会に説明するわね。");
            SetText("【アリス】\n次に農民（白ユニット）ね。さっきまで操作していたのがこれよ。");
            SetText("【アリス】\n白ユニットは勢力の内政を担う大事なユニットなの。");
            SetText("【アリス】\n聞いてるだけだと眠いでしょうし、まず実際に白ユニットを生産してみましょうか。");
            ClearHuman();
            while (UpdateTalking())
                yield return null;
            EndTalking();

            SetAim("目的：博麗神社から白ユニットを２体生産する。");
            // Adds 100 to RS[1] so the two farmers asked for can be paid for.
            Main.Civilizations[0].RS[1] += 100;

            for(int i = 0;;++i){
                if(i == 10)
                    SendMessage("博麗神社を左クリックで選択してみて。");
                // Ends when at least one selected building is alive, belongs to pnum 0 and has
                // HotKeyName "HomeCenter".
                if (Main.Civilizations[0].SelectedBuildings.Count(b => b.Alives() && b.pnum == 0 && b.Category.HotKeyName == "HomeCenter") > 0)
                    break;
                yield return null;
            }
            SendMessage("そしたら画面の右下にアイコンが出てきたでしょう？");
            SendMessage("それが選択した建物の出来ることになるわ。");

            for (int i = 0; ; ++i)
            {
                // Hints fire at 80, 110 and 180; the else-if chain is safe because only one value
                // of i can match per pass.
                if (i == 80)
                    SendMessage("そこに白い妖精のアイコンが見えるわね。それが白ユニット生産のアイコンよ。");
                else if (i == 110)
                    SendMessage("それをクリックすれば生産が始まるわ。");
                else if(i == 180)
                    SendMessage("生産中にクリックすれば生産予約ができるわよ。");
                // Counts every pnum 0 unit tagged 農民, not only new ones: four existed already, so
                // six means two were produced. If one dies the player must produce more.
                Unit[] units = this.Main.m_UnitManager.GetUnits(u => u.pnum == 0 && u.Category.Tag == "農民");
                if (units.Length >= 6)
                    break;
                yield return null;
            }

            // An empty string clears the goal text while the dialogue runs.
            SetAim("");

            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nいい感じじゃない。");
            SetText("【アリス】\nじゃあ次は資源の説明に移るわ。");
            SetText("【アリス】\nさっき白ユニットを生産したとき、下画面の酒のところの数値が減ったでしょ？それは酒の資源を消費して生産を行ったということなの。");
            SetText("【アリス】\nユニットを生産したり建物を建てたりするには、それぞれ必要な資源があるのよ。");
            SetText("【アリス】\nその資源について説明するわね。");
            SetHuman(2, alice_m_Human);
            ClearHuman(1);
            ShowImage(description01, new Vector2D(240,270));
            SetText("【アリス】\nまず魔力。主に建物を建築する時に使うの。木から採集できるわ。");
            ShowImage(description02, new Vector2D(240, 270));
            SetText("【アリス】\n次に酒。ユニットの生産に必要よ。酒樽から採集できるの。");
            ShowImage(description03, new Vector2D(240, 270));
            SetText("【アリス】\nそして信仰。これもユニットの生産に使うわ。社から採集可能よ。");
            ShowImage(description04, new Vector2D(240, 270));
            SetText("【アリス】\nそれと、今は使わないけど得点というものがあるわ。");
            SetText("【アリス】\n図のような行動をすることで増加するわ。");
            SetText("【アリス】\n使い道については後で説明するわね。");

            ClearImage();
            SetHuman(1, aliceHuman);
            ClearHuman(2);
            SetText("【アリス】\nまた眠くなってきたでしょ？実際に資源を採集してみましょうか。");
            SetText("【アリス】\n白ユニットを選択して、採取したい資源の供給源を右クリックすることで採取できるわ。");
            SetText("【アリス】\nじゃあ魔力、酒、信仰をそれぞれ10ずつが目標ね。");
            ClearHuman();
            while (UpdateTalking())
                yield return null;
            EndTalking();

            SetAim("目的：魔力、酒、信仰、それぞれ10採集する。");
            // Waits until RS[0], RS[1] and RS[2] are each at least 10; the earlier +100 to RS[1]
            // already covers that one unless it was spent.
            while (Main.Civilizations[0].RS[0] < 10 || Main.Civilizations[0].RS[1] < 10 || Main.Civilizations[0].RS[2] < 10)
                yield return null;

            SetAim("");

            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nできるじゃない。");
            SetText("【アリス】\nちなみに、資源採取は採取する白ユニットが多ければ多いほど回収のスピードが上がるわよ。");
            SetText("【アリス】\nそうすると効率よく採取するにはいっぱい白ユニットを作ればいいわけね。");
            SetText("【アリス】\nでも無限に白ユニットを作れるわけじゃないわよ。人口と、その上限が設定されているの。");
            SetHuman(2, alice_m_Human);
            ClearHuman(1);
            ShowImage(description05, new Vector2D(240, 270));
            SetText("【アリス】\n現在の人口と上限はここに表示されるわ。");
            SetText("【アリス】\n予想はつくと思うけど、上限を超えてユニットを生産することはできないの。");
            SetText("【アリス】\n家などを建てることで上限値は上昇するから、上手く調節してね。");
            ShowImage(description06, new Vector2D(240, 270));
            SetText("【アリス】\nその家の建築も、白ユニットが行うの。つまり白ユニットは資源採取と建物建築を行うユニットということよ。");
            SetText("【アリス】\n白ユニット選択後、右下のこのアイコンをクリック。");
            SetText("【アリス】\nそして建築したい場所をクリックすれば、建築準備は完了ね。");
            SetText("【アリス】\nあとは白ユニットが建築するのを見るだけ。簡単でしょ？");
            ClearImage(false);
            SetHuman(1, aliceHuman);
            ClearHuman(2);
            SetText("【アリス】\nというわけで、実際に家を建ててみて。");
            SetText("【アリス】\n建築には資源が必要だけど、今は少し資源を分けてあげる。もう疲れてるでしょうしね？");
            ClearHuman();
            while (UpdateTalking())
                yield return null;
            EndTalking();

            // Adds 200 to RS[0] before asking for a house, so it can be afforded without more
            // gathering.
            Main.Civilizations[0].RS[0] += 200;

            for(int i = 0;;++i){
                if(i == 10)
                    SendMessage("白ユニットを選択すると右下にアイコンが出るわね。");
                if(i == 70)
                    SendMessage("それが白ユニットの行えるコマンドよ。");
                if(i == 130)
                    SendMessage("その中の家のアイコンが家の建築のコマンドなの。");
                if(i == 160)
                    SendMessage("それを押してから建てたい場所をクリックすればいいわ。");
                // The goal text is set again on every pass of the loop.
                SetAim("目的：家を建築する。");
                // Only completed House buildings of pnum 0 count, so placing a construction site
                // alone does not end the loop.
                Building[] buildings = this.Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.type == BuildingType.House);
                if (buildings.Length > 0)
                    break;
                yield return null;
            }
            SetAim("");

            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nお疲れ様。");
            SetText("【アリス】\nこれで人口が増えてより多くユニットを生産することができるようになったわ。");
            SetText("【アリス】\nじゃあ今回の説明はここまで。話が長くなったわね。");
            SetText("【アリス】\nとりあえず、拠点から白ユニットを生産して、家を建てて人口を調整しながら資源を回収していく。この流れがわかってもらえればいいわ。");
            SetText("【アリス】\n・・・それにしても嫌な気配がするわね。戦が始まるかもしれないわ。");
            SetText("【アリス】\n戦闘については次の機会に説明するとして、もう少し森を調査してみましょうか。");
            SetText("【アリス】\nここを抜けるための案内もしてあげたいところだけど、まだ危険だから。付きあわせてごめんなさいね。");
            while (UpdateTalking())
                yield return null;
            EndTalking();

            // Called once the tutorial dialogue ends; after this the script only idles.
            Main.Civilizations[1].Rule.CheckAlive();

            //ゲームスタート
            for (; ; )
                yield return null;
        }

        /// <summary>
        /// Runs the base handler first, then decides the outcome and queues the next scene.
        /// </summary>
        public override void OnVanish()
        {
            Console.WriteLine("Scene:GameStory01:OnVanish:Start");
            base.OnVanish();
            // Filled in by IsGameOver through ref. The stage is marked cleared and saved only when
            // the game is over and civilization 0's team is the winner.
            int winnerTeam = 0;
            if (Main.IsGameOver(ref winnerTeam) && Main.Civilizations[0].team == winnerTeam)
            {
                SaveData.StageCleared[0] = true;
                SaveData.Save();
            }
            // The story selection scene is added whether the stage was won or not.
            Core.AddScene(new DorsaNia.Scene.SelectStory());
            Console.WriteLine("Scene:GameStory01:OnVanish:End");
        }

        public override void OnDestruct()
        {
            Console.WriteLine("Scene:GameStory01:OnDestruct:Start");
            // Stops the stream started in initialization before the base teardown runs.
            ResourceSound.GetStreamSound("Story1").Stop();
            base.OnDestruct();
            Console.WriteLine("Scene:GameStory01:OnDestruct:End");
        }
        
        /// <summary>
        /// Returns true when any pnum 0 unit lies strictly within 32 * radius of the centre of tile
        /// (x, y), and false when none does, including when there are no units at all.
        /// </summary>
        bool ExistsUnits(int x, int y, int radius)
        {
            float px = 0, py = 0;
            Utls.MapTipNumbertoTipCenterPosition(x, y, ref px, ref py);
            Unit[] units = Main.m_UnitManager.GetUnits(u => u.pnum == 0);
            foreach (Unit u in units) {
                float xx = u.PositionX - px;
                float yy = u.PositionY - py;
                // Straight-line distance; for example offsets of 60 and 80 give 100, which passes
                // for radius 4 (limit 128) but not for radius 3 (limit 96).
                double l = Math.Sqrt(xx * xx + yy * yy);
                if (l < 32 * radius)
                    return true;
            }
            return false;
        }
    }
}
