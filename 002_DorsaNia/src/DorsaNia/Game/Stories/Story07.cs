/*
 * A scripted story stage: Story07 loads four portraits and its music while initialising, then runs
 * a coroutine that plays an opening dialogue, sets the goal of destroying the enemy home base, and
 * loops once per frame. In that loop, a timer triggers a warning dialogue and then escalating
 * enemy reinforcements. Once player 1 has no HomeCenter left, it plays the victory dialogue,
 * leaves the loop, plays a closing dialogue and makes every enemy civilization self-destruct.
 * OnVanish records the clear only when civilization 0's team won, then always returns to story
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaNia.Game.Stories
{
    class Story07 : ScnGameStory
    {
        /// <summary>
        /// 1分(仮)
        /// </summary>
        private const int OneMinutes = (int)(1800);

        /// <summary>
        /// 5分(仮)
        /// </summary>
        private const int FiveMinutes = (int)(9000);

        /// <summary>
        /// 10分(仮)
        /// </summary>
        private const int TenMinutes = (int)(18000);

        /* 変数 *****************/
        /// <summary>
        /// 霊夢
        /// </summary>
        private umw.Texture 霊夢;
        /// <summary>
        /// 魔理沙
        /// </summary>
        private umw.Texture 魔理沙;
        /// <summary>
        /// 萃香
        /// </summary>
        private umw.Texture 萃香;
        /// <summary>
        /// 天子
        /// </summary>
        private umw.Texture 天子;

        /* 初期化関数 ************/


        /// <summary>
        /// 初期化メソッドを取得する
        /// </summary>
        protected override System.Collections.IEnumerable GetInitializeMethod()
        {
            //（必須）画面をチラつかないようにする
            this.DefaultUnitStay();

            //立ち絵の読みこみ
            this.霊夢 = umw.GraphicsManager.CreateTexture("Story/Human/reimu.png");
            // Each yield returns control for one frame, so the four portrait loads and the BGM
            // setup happen on separate frames.
            yield return null;
            this.魔理沙 = umw.GraphicsManager.CreateTexture("Story/Human/marisa.png");
            yield return null;
            this.萃香 = umw.GraphicsManager.CreateTexture("Story/Human/suika.png");
            yield return null;
            this.天子 = umw.GraphicsManager.CreateTexture("Story/Human/tenshi.png");
            yield return null;

            //BGMをセット
            ResourceSound.SetBGM("Hisouten");
            // Every civilization except index 0 is made unable to surrender and stays alive after
            // direct destruction, so destroying the home base is the only way to win.
            yield return null;

            // ストーリーをクリアするには敵本拠を破壊するのが必須
            foreach (var civ in this.Main.Civilizations.Skip(1))
            {
                // 本拠消滅可能
                civ.AI.NeverGiveup = true;
                // 直接破壊されてもOK 
                civ.IsLivingDead = true;
            }

            // The looping "Story2" stream plays during the opening dialogue; GetUpdateMethod fades
            // it out and OnDestruct stops it.
            ResourceSound.GetStreamSound("Story2").FadeIn(2, 1); // フェードイン
            ResourceSound.GetStreamSound("Story2").Play(-1); // ループ再生

            // Forces a garbage collection after loading, before the stage starts running.
            GC.Collect(); // この時点でGCゲキやっておく

            yield break;
        }

        /// <summary>
        /// 初期化パラメータを与える
        /// </summary>
        protected override Story CreateInitializeStoryParamater()
        {
            // Loads the map and tile CSVs for the stage; GetUpdateMethod later reads the home-base
            // position from the same tile file.
            var param = new Story();
            param.LoadMap("Story/Story07.csv");
            param.LoadTiles("Story/Story07Map.csv");
            return param;
        }

        /// <summary>
        /// 会話１:妖怪の山遭遇戦
        /// </summary>
        private void Conversation1()
        {
            // Portraits go into slots 0, 1 and 2, and a later SetHuman on a slot replaces the
            // picture shown there; each SetText is one line the player advances through
            // UpdateTalking.
            this.SetHuman(1, 萃香);
            this.SetText("【萃香】\n・・・随分と登ったもんだね。");

            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\nむぁ～、疲れた～。");

            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n変な声を出すんじゃない。ってこれ何人わかるんだ・・・？");

            // No SetHuman here, so the unknown speaker's line appears with the previous portraits
            // still on screen.
            this.SetText("【？？？】\n止まりなさい！");

            this.SetHuman(1, 天子);
            this.SetText("【天子】\nこれ以上踏み込んだら攻撃するわよ！！");

            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nなんでお前が山にいるんだ？ここは天界じゃないぜ。");

            this.SetHuman(1, 天子);
            this.SetText("【天子】\n退屈だから山を侵略しただけよ。案外簡単だったわ。");

            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\n・・・まあいいわ。わたしたちは天界に用があるからそこをどいて。");

            this.SetHuman(1, 天子);
            this.SetText("【天子】\nそうもいかないわ。こんな暇潰しが目の前に現れたというに見逃すわけないでしょう？");
            this.SetText("【天子】\nあなたたちもわたしの暇潰しに付き合いなさい！");

            // Clears all portraits so they do not remain after the talk ends; every conversation
            // method ends the same way.
            this.ClearHuman();
        }

        /// <summary>
        /// 会話２：萃香の警告
        /// </summary>
        private void Conversation2()
        {
            this.SetHuman(1, 萃香);
            // Inserts the player's saved name into the line.
            this.SetText("【萃香】\n" + SystemData.MyName + "、天子はかなり手ごわいよ。今までの連中とはわけが違う。");
            this.SetText("【萃香】\n侵略しに来たと言うぐらいだから、兵糧もかなり用意していそうだしね。");
            this.SetText("【萃香】\nとにかく、長期戦は不利だから速く倒したほうが良さそうだねえ。");

            this.ClearHuman();
        }

        /// <summary>
        /// 会話３：勝利会話
        /// </summary>
        private void Conversation4()
        {
            this.SetHuman(1, 天子);
            this.SetText("【天子】\nこれだ！この瞬間をわたしは・・・！");

            this.ClearHuman();
        }

        /// <summary>
        /// 会話４：退却会話
        /// </summary>
        private void Conversation5()
        {
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n結局あれはなんだったんだ？");

            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nさあ・・・わたしたちの与り知らぬことじゃないのかね。");

            this.SetHuman(1, 霊夢);
            this.SetText("【霊夢】\n過ぎたことはいいわ。このまま天界に行くわよ。");

            this.ClearHuman();
        }
        
        //［追い詰める］
        private void hoge()
        {
            foreach (var unit in this.Main.m_UnitManager.Units.Where(a => 0 <= a.pnum && a.Category.Unique))
            {
                Console.WriteLine();
            }

        }



        /* 更新関数 ***************/

        /// <summary>
        ///  更新メソッドを取得する
        /// </summary>
        protected override System.Collections.IEnumerable GetUpdateMethod()
        {
            // 会話を始める
            this.StartTalking();
            // Conversations always follow the same sequence: StartTalking, queue the lines, yield
            // frames until UpdateTalking returns false, then EndTalking.
            this.Conversation1();
            while (this.UpdateTalking()) yield return null;
            this.EndTalking();

            // しばらく静か
            ResourceSound.GetStreamSound("Story2").FadeOut(2); // BGM停止
            // Waits 30 frames of silence while the story music fades out, before the battle
            // starts.
            for (int i = 0; i < 30; i++)
            {
                yield return null;
            }

            this.SetAim("目的：敵本拠の撃破");
            // Sets the building position from the HomeCenter found in the stage's tile CSV.
            this.BuildingUnitPos = this.GetHomeCenter("Story/Story07Map.csv");

            ResourceSound.Battle_BGM.FadeIn(2, 1); // フェードイン
            ResourceSound.Battle_BGM.Play(-1); // ループ再生


            bool isBattleMusic = false; //戦闘曲になったか?
            bool isKeicho = false; //警告したか?
            // Once this is set, reinforcements continue for the rest of the battle.
            bool isMonsterForce = false; //増援があるか?
            // The number of units per spawn; it starts at 2 and grows by 2 every FiveMinutes ticks
            // after reinforcements begin.
            int humanLevel = 2; //人数増加レベル
            // Accumulates humanLevel after each spawn, so the first spawn receives 0, the second
            // receives 2, and so on.
            uint createHumanTime = 0; //生成時間
            var random = new Random();
            yield return null;

            uint time = 0;
            while (true)
            {
                //天国状態解除
                if (this.Main.Civilizations[0].State != DorsaNia.Game.Main.Rule.State.Normal)
                {
                    // While civilization 0 is in a non-Normal state, the enemies' protections are
                    // removed and their alive check runs again, so they can be eliminated
                    // normally.
                    foreach (var civ in this.Main.Civilizations.Skip(1))
                    {
                        civ.AI.NeverGiveup = false;
                        civ.IsLivingDead = false;
                        civ.Rule.CheckAlive();
                    }
                }

                //勝利条件
                if (isBattleMusic)
                {
                    // This flag is set only after the victory dialogue, so the loop exits on the
                    // first iteration after the enemy home base is gone.
                    break;
                }

                //本拠を破壊したら勝利への道通じる(勝利会話から)
                if (isBattleMusic == false
                    && this.Main.m_BuildingManager.Buildings.Count(a => a.pnum == 1 && a.Category.type == BuildingType.HomeCenter) == 0)
                {
                    //勝利会話
                    this.StartTalking();
                    this.Conversation4();
                    while (this.UpdateTalking()) yield return null;
                    this.EndTalking();
                    isBattleMusic = true;
                }

                //会話
                if (isKeicho == false)
                {
                    // The comparison is exact, so the warning fires when the timer reads exactly
                    // OneMinutes (1800); reinforcements can only start after the warning has been
                    // given.
                    if (OneMinutes == time)
                    {
                        this.StartTalking();
                        this.Conversation2();
                        while (this.UpdateTalking()) yield return null;
                        this.EndTalking();

                        isKeicho = true;
                    }
                }
                else
                {
                    //増援作成開始
                    if(isMonsterForce == false)
                    {
                        //5分経過して敵の増援開始
                        if(time == FiveMinutes)
                        {
                            // Because this path does not reach the else branch, humanLevel is not
                            // increased in the same tick that starts reinforcements.
                            humanLevel = 2;
                            isMonsterForce = true;
                        }
                    }
                    else
                    {
                        // Example: at 18000, humanLevel goes from 2 to 4 before the spawn below
                        // uses it.
                        if(time % FiveMinutes == 0)
                        {
                            humanLevel += 2;
                        }
                    }
                }

                //カウンタに沿って人数を増量させる
                if (isMonsterForce && time % OneMinutes == 0)
                {
                    // Enumerable.Range(1,1) yields only player number 1.
                    foreach (var plnum in Enumerable.Range(1,1))
                    {
                        // Example: the first spawn at 9000 passes createHumanTime 0 and level 2,
                        // and later ticks at 10800 and 12600 pass 2 and 4.
                        AddRandomUnit(random,plnum,createHumanTime,humanLevel);
                    }
                    createHumanTime += (uint)humanLevel;
                    // A new Random is created after every spawn.
                    random = new Random();
                }
                yield return null;
                // The timer follows the game clock (Main.Time), not a count of loop passes.
                time = (uint)this.Main.Time;
            }

            // Clears the objective text once the battle has been won.
            this.SetAim("");

            //妖怪側を天国状態にする
            this.Main.Civilizations[0].IsLivingDead = true;
            // After civilization 0 is set to survive direct destruction, waits 60 frames before
            // the closing dialogue.
            for (int i = 0; i < 60; i++)
            {
                yield return null;
            }

            //会話３
            this.StartTalking();
            this.Conversation5();
            while (this.UpdateTalking()) yield return null;
            this.EndTalking();
            
            //妖怪側を戻す
            foreach (var civ in this.Main.Civilizations.Skip(1))
            {
                civ.IsLivingDead = false;
                civ.Rule.CheckAlive();
                civ.AI.NeverGiveup = false;
                // Restores the enemies' normal rules and then makes each one self-destruct, which
                // ends the match.
                civ.Suicied(this.Main);
            }


            while (true) yield return null;
        }

        /* 破棄関数 *************/

        /// <summary>
        /// この関数が呼ばれると終了時に次のシーンに移行する
        /// </summary>
        public override void OnVanish()
        {
            base.OnVanish();

            // 勝ってたらセーブ
            int team = 0;
            // IsGameOver writes the winning team into team; the stage counts as cleared only when
            // that team is civilization 0's team.
            if (this.Main.IsGameOver(ref team) && this.Main.Civilizations[0].team == team)
            {
                // This story's clear flag is index 6 of StageCleared, and the save is written
                // immediately.
                SaveData.StageCleared[6] = true;
                SaveData.Save();
            }
            // Story selection is queued whether or not the stage was won.
            umw.Core.AddScene(new DorsaNia.Scene.SelectStory());
        }

        public override void OnDestruct()
        {
            base.OnDestruct();
            // Stops the story stream when the scene is destroyed.
            ResourceSound.GetStreamSound("Story2").Stop(); // BGM停止
        }
    }
}
