/*
 * Runs a scripted tutorial stage as two coroutines, where each yield return null waits one frame.
 * The initialisation coroutine loads two portrait textures and sets the music across several
 * frames, then sets flags on both civilizations. The update coroutine alternates dialogue blocks
 * with practice tasks, waiting either a fixed number of frames or until a game-state condition
 * holds: three red circles selected, three red units present, and a unit close to a map marker.
 * After the last dialogue it calls CheckAlive on civilization 1 and then idles. OnVanish records a
 * clear in StageCleared[0] when the player's team is the winner, and always queues the story
 * selection scene.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using DorsaNia.Game.Main;
using umw;

using DorsaNia.Scene;
using DorsaNia.Actor;

namespace DorsaNia.Game.Stories
{
    class Hokou01 : ScnGameStory
    {
        
        /// <summary>
        /// Plain portrait for the opening and closing lines; the other texture is used for the
        /// instruction blocks.
        /// </summary>
        Texture aliceHuman;
        Texture alice_m_Human;
        
        protected override Story CreateInitializeStoryParamater()
        {
            var para = new Story();
            para.LoadMap("Story/Hokou01.csv");
            para.LoadTiles("Story/Hokou01Map.csv");
            return para;
        }

        /// <summary>
        /// The yields split texture loading over separate frames before the music and civilization
        /// flags are set.
        /// </summary>
        protected override IEnumerable GetInitializeMethod()
        {
            aliceHuman = GraphicsManager.CreateTexture("Story/Human/alice2.png");
            yield return null;
            alice_m_Human = GraphicsManager.CreateTexture("Story/Human/alice2_megane.png");
            yield return null;

            ResourceSound.SetBGM("Shujinkou");

            yield return null;

            // Stays set through the double-click practice and is cleared once that practice window
            // ends.
            Main.Civilizations[0].IsLivingDead = true;
            Main.Civilizations[1].AI.NeverGiveup = true;


            //ストーリーBGMを再生
            ResourceSound.GetStreamSound("Story1").FadeIn(2, 1);
            ResourceSound.GetStreamSound("Story1").Play(-1);
            // Forces a collection once loading is done, before play starts.
            GC.Collect();
        }


        /// <summary>
        /// Script steps run strictly in order; nothing here skips ahead, so each wait must finish
        /// before the next dialogue starts.
        /// </summary>
        protected override IEnumerable GetUpdateMethod()
        {

            //ストーリー会話を開始
            
            StartTalking();
            SetHuman(1, aliceHuman, false);
            SetText("【アリス】\nおはよう、" + SystemData.MyName + "。朝の補講の時間よ。", true);
            SetText("【アリス】\n補講では本編では説明しきれなかった部分や、実戦で役立つちょっとしたテクニックを紹介するわ。", true);
            SetText("【アリス】\nストーリー進行には関係ないから、実力に自信があるって言うなら無視して構わないわよ。", true);
            SetText("【アリス】\nさて、今回はダブルクリックによる複数選択と、ミニマップクリックについて説明するわ。", true);
            
            ClearHuman(true);
            SetHuman(1, alice_m_Human, false);
            SetText("【アリス】\nまずはダブルクリックによる選択についてやるわ。", true);
            SetText("【アリス】\n第一話でドラッグによる複数選択は学んだわね。それともう一つ、ダブルクリックで選択する方法もあるのよ。", true);
            SetText("【アリス】\nダブルクリックだと、画面内にいる選択したユニットと同じ種類のもの全てを選択することが出来るの。", true);
            SetText("【アリス】\nます選択したい種類の対象を選択。そのままダブルクリックすればいいわ。", true);
            SetText("【アリス】\nちょっとわかりづらいから、実際に適当にやってみて。", true);  

            //会話待ち
            
            while (UpdateTalking()) yield return null;
            EndTalking();

            ResourceSound.GetStreamSound("Story1").FadeOut(2);
            // Waits 30 frames while the story music fades out, before the battle music fades in.
            for (int t = 0; t < 30; t++) yield return null;

            ResourceSound.Battle_BGM.FadeIn(2, 1);
            ResourceSound.Battle_BGM.Play(-1);

            SetAim("目的：ダブルクリックによる複数選択を試してみる。");

            // A fixed 500-frame window that ends whether or not the player tried the action; hints
            // appear at frames 10 and 40.
            for (int t = 0; t < 500; t++)
            {
                if (t == 10) SendMessage("まず選択したい種類のものを選択して。");
                if (t == 40) SendMessage("それからそれをダブルクリックしてみて。");
                yield return null;
            }

            SetAim("");

            Main.Civilizations[0].IsLivingDead = false;

            //会話開始

            StartTalking();
            SetHuman(1, alice_m_Human, false);
            SetText("【アリス】\nできたかしら？次は少し応用的な話ね。", true);
            SetText("【アリス】\n複数選択した状態でコマンドを実行すると、選択したもの全てがそれを実行するの。", true);
            SetText("【アリス】\n例えば、同じ魔方陣を複数選択してその状態でユニットを生産することで、選択した魔方陣全てが生産を行うわ。", true);
            SetText("【アリス】\nちょっと話が難しくなったけど、これも実際やってみればわかるわ。", true);
            SetText("【アリス】\nそこに３つ赤の魔方陣があるわね。それを全て選択した状態でユニットを１体ずつ生産してみましょう。", true);

            //会話待ち

            while (UpdateTalking()) yield return null;
            EndTalking();

            SetAim("目的：３つの赤魔方陣を選択した状態でユニットを一体ずつ生産する。");

            //プレイヤーが行動するまで待ち
            for (int t = 0; ; t++)
            {
                // This loop has no frame limit and only ends when at least three selected
                // buildings are alive, belong to player 0 and have the red circle category name.
                if (t == 10) SendMessage("まず赤魔方陣をダブルクリックして３つ選択して。");
                var units = Main.Civilizations[0].SelectedBuildings;
                if (units.Count(b => b.Alives() && b.pnum == 0 && b.Category.Name == "魔方陣・赤") >= 3)
                    break;

                yield return null;
            }

            SendMessage("そう、この状態で赤ユニットを一体生産してみて。");

            //プレイヤーが行動するまで待ち
            for (int t = 0; ; t++)
            {
                // The hint only appears if the loop is still waiting at frame 40.
                if (t == 40) SendMessage("選択した全ての魔方陣が同時にユニットを生産してるのがわかったかしら？");

                // Counts all of player 0's red army units on the map, not just ones made after the
                // selection step.
                var units_red = Main.m_UnitManager.GetUnits(u => u.pnum == 0 && u.Category.HotKeyName == "RedArmy");
                if (units_red.Length >= 3)
                    break;

                yield return null;
            }

            SetAim("");
           
            //会話開始

            StartTalking();
            SetHuman(1, alice_m_Human, false);
            SetText("【アリス】\nどう？便利でしょ。これを使えばより早く戦闘ユニットを揃えられるわ。", true);
            SetText("【アリス】\nじゃあ次はミニマップについてよ。", true);
            SetText("【アリス】\nミニマップは左下に表示されている、マップ全体の状況を示してくれているもののことよ。", true);

            //会話待ち

            while (UpdateTalking()) yield return null;
            EndTalking();
            
            //ミニマップのクリック片付けのイベント

            SceneField.DrawsPoint = true;

            // The marker is given in map tile coordinates and converted to the tile's centre
            // position for drawing.
            int posindx = 63;
            int posindy = 40;

            {
                float cx = 0, cy = 0;
                Utls.MapTipNumbertoTipCenterPosition(posindx, posindy, ref cx, ref cy);
                SceneField.PointPosition.X = cx;
                SceneField.PointPosition.Y = cy;
            }
            // Called with 1 here and with -1 plus the same remaining arguments after a unit
            // reaches the marker.
            Main.map.BuildingGetSight(1, posindx, posindy, 1, 0, 1, 2);

            // A 120-frame pause before the minimap dialogue begins.
            for (int t = 0; t < 120; t++) yield return null;

            //会話開始

            StartTalking();
            SetHuman(1, alice_m_Human, false);
            SetText("【アリス】\n今、少し遠くに目印を置いたわ。ミニマップを見ればわかるわね。", true);
            SetText("【アリス】\nそこまでスクロールで視点移動して確認するの、面倒でしょう？", true);
            SetText("【アリス】\nでも、ミニマップ上の確認したい地点をクリックすることで、一発でそこまで視点を移動できるのよ。", true);
            SetText("【アリス】\nさ、また少しやってみて確認してみて。", true);

            //会話待ち

            while (UpdateTalking()) yield return null;
            EndTalking();
            
            //練習を指示してプレイヤーの行動を待つ

            SetAim("目的：ミニマップクリックによる視点移動を試してみる。");
            
            // Another fixed 500-frame window; minimap use is not checked.
            for (int t = 0; t < 500; t++)
                yield return null;

            SetAim("");

            //会話開始

            StartTalking();
            SetHuman(1, alice_m_Human, false);
            SetText("【アリス】\n確認できた？これは実戦では頻繁に使うことになると思うわ。", true);
            SetText("【アリス】\n他にも、ユニットの移動先もミニマップ上で指定できるの。一気に遠くまで移動先を指定できるから便利よ。", true);
            SetText("【アリス】\nこれも実際に試してみましょうか。", true);
            SetText("【アリス】\n赤ユニットをまたダブルクリックで選択して、ミニマップ上の目印の部分を右クリックして移動してみましょう。", true);

            //会話待ち

            while (UpdateTalking()) yield return null;
            EndTalking();

            SetAim("目的：赤ユニットを複数選択して、ミニマップ上で移動先を指定して旗まで移動する。");

            for (int t = 0; ; t++)
            {
                // Ends only when ExistsUnits finds a player unit within 2 tiles of the marker;
                // unit type is not checked.
                if (t == 10) SendMessage("赤ユニットを選択したら、ミニマップ上の明るい部分を右クリックして。");
                if (t == 40) SendMessage("そしたら移動が始まるわ。");

                //プレイヤー赤ユニットが近づくのをまつ
                if (ExistsUnits(posindx, posindy, 2))
                    break;

                yield return null;
            }

            // Hides the marker and repeats the earlier sight call with -1.
            SceneField.DrawsPoint = false;
            Main.map.BuildingGetSight(-1, posindx, posindy, 1, 0, 1, 2);


            //会話開始

            StartTalking();
            SetHuman(1, aliceHuman, false);
            SetText("【アリス】\nお疲れ様。これで今回の補講は終わりよ。", true);
            SetText("【アリス】\n今回教えたことは実戦でも特に役立つことだから、ぜひ使ってみて。", true);

            //会話待ち

            while (UpdateTalking()) yield return null;
            EndTalking();

            // What happens next depends on civilization 1's rule; the script itself only idles
            // afterwards.
            Main.Civilizations[1].Rule.CheckAlive();



            // Keeps the coroutine alive without ending it, so the scene does not finish through
            // this script.
            while (true)
            {
                yield return null;
            }
        }

        public override void OnVanish()
        {
            Console.WriteLine("Scene:GameStory01:OnVanish:Start");

            base.OnVanish();
            int wteam = 0;
            // IsGameOver fills wteam with the winning team; the stage counts as cleared only if
            // that matches the player's team.
            if (Main.IsGameOver(ref wteam))
            {
                if (Main.Civilizations[0].team == wteam)
                {
                    SaveData.StageCleared[0] = true;
                    SaveData.Save();

                }
            }
            

            // The selection scene is queued whether or not the stage was cleared.
            Core.AddScene(new SelectStory());

            Console.WriteLine("Scene:GameStory01:OnVanish:End");
        }
        public override void OnDestruct()
        {

            Console.WriteLine("Scene:GameStory01:OnDestruct:Start");
            //ストーリーBGMを停止
            ResourceSound.GetStreamSound("Story1").Stop();

            base.OnDestruct();

            Console.WriteLine("Scene:GameStory01:OnDestruct:End");
        }

        /// <summary>
        /// Takes a radius in tiles and checks against 32 pixels per tile. With radius 2 the limit
        /// is 64: a unit offset by 40 and 50 is about 64.03 away, so it does not count.
        /// </summary>
        bool ExistsUnits(int x, int y, int radius)
        {
            //指定したマップ位置の近くに自軍ユニットがいるならTrue
            float posx = 0, posy = 0;

            Utls.MapTipNumbertoTipCenterPosition(x, y, ref posx, ref posy);

            // Any of player 0's units counts, and the first one inside the radius returns true.
            foreach (var u in Main.m_UnitManager.GetUnits(u => u.pnum == 0))
            {

                float vx = u.PositionX - posx;
                float vy = u.PositionY - posy;

                if (Math.Sqrt(vx * vx + vy * vy) < 32 * radius)
                    return true;

            }
            return false;
        }
    }
}
