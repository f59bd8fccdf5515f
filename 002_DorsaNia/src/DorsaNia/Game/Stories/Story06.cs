/*
 * Runs one scripted battle stage with three computer-controlled civilizations. The initializer
 * loads portraits and music and makes every non-player civilization impossible to defeat. The
 * update coroutine then plays an opening dialogue and switches to battle music. Each frame it
 * watches for the loss of each enemy HomeCenter, triggers timed unit waves and dialogues, and
 * exits once all three are destroyed. The ending dialogue depends on whether the mid-battle turn
 * against civilization 1 happened. OnVanish records the clear and returns to story selection, and
 * OnDestruct stops the looping story track.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DorsaNia.Game.Main;
using DorsaNia.Scene;
using umw;

namespace DorsaNia.Game.Stories
{
    class Story06 : ScnGameStory
    {
        /// <summary>
        /// Frame count for one minute, assuming GameSetting.FPS is frames per second. It is
        /// compared directly with the value read from Main.Time, so both must use the same unit.
        /// </summary>
        private const int OneMinutes = (60 * GameSetting.FPS);
        private const int FiveMinutes = (OneMinutes * 5);
        
        /// <summary>
        /// Portraits passed to SetHuman during dialogues; they are created once in
        /// GetInitializeMethod.
        /// </summary>
        Texture 霊夢;
        Texture 魔理沙;
        Texture 萃香;
        Texture 妖夢;
        Texture 紫;
        Texture 早苗;
        Texture さとり;

        /// <summary>
        /// Set once each civilization's HomeCenter count reaches zero and never cleared.
        /// Civilizations 1, 2 and 3 map to these three flags through the pnum values checked in
        /// GetUpdateMethod.
        /// </summary>
        bool hakugyokurouIsDead = false, moriyaIsDead = false, chireidenIsDead = false;

        /// <summary>
        /// Runs once when enumerated and ends with yield break, so all setup happens before the
        /// first frame of GetUpdateMethod.
        /// </summary>
        protected override IEnumerable GetInitializeMethod()
        {
            DefaultUnitStay();
            
            霊夢 = GraphicsManager.CreateTexture("Story/Human/reimu.png");
            魔理沙 = GraphicsManager.CreateTexture("Story/Human/marisa.png");
            萃香 = GraphicsManager.CreateTexture("Story/Human/suika.png");
            妖夢 = GraphicsManager.CreateTexture("Story/Human/youmu.png");
            紫 = GraphicsManager.CreateTexture("Story/Human/yukari.png");
            早苗 = GraphicsManager.CreateTexture("Story/Human/sanae.png");
            さとり = GraphicsManager.CreateTexture("Story/Human/satori.png");
            ResourceSound.SetBGM("Fuujinroku");
            // Every civilization except index 0, which is the player, is made non-surrendering and
            // kept alive with no buildings. The story releases them itself when it decides they
            // are finished.
            foreach (var civ in Main.Civilizations.Skip(1))
            {
                civ.AI.NeverGiveup = true;
                civ.IsLivingDead = true;
            }
            ResourceSound.GetStreamSound("Story1").FadeIn(2.0f, 1.0f);
            // The -1 argument loops the stream; it keeps playing until GetUpdateMethod fades it
            // out or OnDestruct stops it.
            ResourceSound.GetStreamSound("Story1").Play(-1);
            GC.Collect();
            yield break;
        }

        protected override Story CreateInitializeStoryParamater()
        {
            var param = new Story();
            // GetUpdateMethod reads the same tile file again through GetHomeCenter, so the two
            // paths must stay in step.
            param.LoadMap("Story/Story06.csv");
            param.LoadTiles("Story/Story06Map.csv");
            return param;
        }

        /// <summary>
        /// Opening dialogue. In each SetHuman call the first argument picks a slot from 0 to 2, and
        /// each SetText waits for the player before the next line. ClearHuman removes the portraits
        /// afterwards.
        /// </summary>
        private void Conversation1()
        {
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nなあ霊夢、本当にこの人里に犯人がいるのか？", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\n五月蝿いわね、いるっていったらいるのよ。", true);
            SetText("【？？？】\nそこまでです！", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nあん？", true);
            SetHuman(1, 早苗, false);
            SetText("【早苗】\n我々の信仰のために、今日こそあなた方には博麗神社をたたんでもらいますよ！", true);
            SetHuman(2, 萃香, false);
            SetText("【萃香】\nいきなり現れてよくわからないことを言ってるねえ。", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\nどういうつもりかは知らないけど、今は取り込み中なの。邪魔しないで。", true);
            SetHuman(1, 早苗, false);
            SetText("【早苗】\nそういうわけにはいきません。あなたたち、この気の異変を解決しようとしているのでしょう？", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nそういうことになるな。", true);
            SetHuman(1, 早苗, false);
            SetText("【早苗】\n困るんですよねえ。そんなことをされると困るんですよ。", true);
            SetText("【早苗】\nこのどさくさに紛れて守矢の信仰を一気に広めるつもりでいるのに、それを邪魔されては。", true);
            SetHuman(2, 萃香, false);
            SetText("【萃香】\n・・・それ本気で言ってるのか？", true);
            SetHuman(1, 早苗, false);
            SetText("【早苗】\nええ。わたしたちが手に入れた貴重な機会です。手段は選んでられませんから。", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\nあくまでも邪魔するつもりのようね。いいわ、巫女を邪魔するとどうなるか教えてあげる。", true);
            SetHuman(2, 萃香, false);
            SetText("【萃香】\n早苗も巫女だけどね。", true);
            SetHuman(1, 早苗, false);
            SetText("【早苗】\n・・・いいでしょう、こちらも力ずくでたたませるまでです。", true);
            SetText("【早苗】\n先生！よろしくお願いします！", true);
            SetHuman(0, さとり, false);
            SetText("【さとり】\nどうも。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nどうもって・・・また面倒臭そうなのを連れてきたな。", true);
            SetHuman(1, 早苗, false);
            SetText("【早苗】\nこんなこともあろうかと思って、地底まで行って協力を要請していたのです！", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\n要請って・・・こんなのに協力するなんて何を考えてるの？", true);
            SetHuman(1, さとり, false);
            SetText("【さとり】\n別に地上の信仰がどうなろうと我々には関係のないことです。", true);
            SetText("【さとり】\nそれに、交渉に来た彼女の心を読みましたが、特に嘘はついていないようでした。", true);
            SetText("【さとり】\nそういうことである以上、特に断る理由もないと思いましてね。", true);
            SetHuman(2, 萃香, false);
            SetText("【萃香】\n驚いた・・・心の底からあんなこと信じてるのか。とんだ確信犯じゃないか。", true);
            SetHuman(1, 早苗, false);
            SetText("【早苗】\nわたしたちの行いは、信仰の名のもとにすべて正当化されるのです！", true);
            SetText("【早苗】\n・・・少々おしゃべりが過ぎたみたいですね。では、覚悟！", true);

            ClearHuman(true);
        }
        /// <summary>
        /// Played once, on the frame when the story timer first equals FiveMinutes; it inserts
        /// SystemData.MyName into the first line.
        /// </summary>
        private void Conversation2()
        {
            SetHuman(1, 萃香, false);
            SetText("【萃香】\n" + SystemData.MyName + "、また複数の勢力を相手にすることになるけど大丈夫かい？", true);
            SetText("【萃香】\n相手はしっかり連携してくるみたい。仲間割れは期待できそうにないね。", true);
            SetText("【萃香】\nこっちにも紫たちの軍勢がついてるけど・・・何か様子がおかしい。一応気を付けたほうがいいね。", true);

            ClearHuman(true);
        }
        /// <summary>
        /// Played when civilization 2 loses its last HomeCenter.
        /// </summary>
        private void Conversation3()
        {
            SetHuman(1, 早苗, false);
            SetText("【早苗】\nそんな・・・神奈子様、諏訪子様、お許しください・・・。", true);
            ClearHuman(true);
        }
        /// <summary>
        /// Played when civilization 3 loses its last HomeCenter.
        /// </summary>
        private void Conversation4()
        {
            SetHuman(1, さとり, false);
            SetText("【さとり】\nここまでのようですね。我々は地底に戻ることにしましょう。", true);
            ClearHuman(true);
        }
        /// <summary>
        /// Played if civilization 1 loses its HomeCenter before it has been moved to team 3.
        /// </summary>
        private void Conversation5()
        {
            SetHuman(1, 妖夢, false);
            SetText("【妖夢】\n申し訳ありません！一旦退却します！", true);

            ClearHuman(true);
        }
        /// <summary>
        /// Played if civilization 1 loses its HomeCenter after Conversation7 has moved it to team
        /// 3.
        /// </summary>
        private void Conversation6()
        {
            SetHuman(1, 妖夢, false);
            SetText("【妖夢】\n紫様、申し訳ありません。", true);

            ClearHuman(true);
        }
        /// <summary>
        /// Played once, after civilizations 2 and 3 are both destroyed while civilization 1 still
        /// stands. The turn against civilization 1 follows it.
        /// </summary>
        private void Conversation7()
        {
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nまったく、なんだったんだあれは。", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\nもうさっさと異変解決したいところよね。紫、他に手がかりはないの？", true);
            SetHuman(1, 紫, false);
            SetText("【紫】\nああ、そのことね。あななたちは帰りなさい。", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\n・・・はぁ？", true);
            SetHuman(1, 紫, false);
            SetText("【紫】\n帰れなくなる前に帰りなさいということよ。", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\nこの異変はどうするのよ？", true);
            SetHuman(1, 紫, false);
            SetText("【紫】\n明日早起きして解決すればいいわ。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nそんなのんびりできるか。霊夢も言っていただろ、さっさと解決したいって。", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\nそういうこと。邪魔するなら早苗と同じ目にあわせるわよ。", true);
            SetHuman(1, 紫, false);
            SetText("【紫】\n仕方ないわね、なら帰りたくなるようにしてあげるわ。", true);

            ClearHuman(true);
        }
        /// <summary>
        /// Ending dialogue when ruatter is true, meaning civilization 1 was fought after the turn.
        /// </summary>
        private void Conversation8()
        {
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\n紫じゃ話にならないわ。妖夢、幽々子から何か聞いてないの？", true);
            SetHuman(1, 妖夢, false);
            SetText("【妖夢】\n幽々子様は空の上が怪しいと仰っていたような・・・", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\nふーん、天界ね。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nそういえば、今回幽々子は出てきていないな。いまはどこにいるんだ？", true);
            SetHuman(1, 妖夢, false);
            SetText("【妖夢】\n実は、幽々子様は立ち絵が無いのです。それで拗ねてしまって・・・", true);
            SetHuman(0, 霊夢, false);
            SetText("【霊夢】\n魔理沙、何しているの？速くいくわよ！", true);
            ClearHuman(true);
        }
        /// <summary>
        /// Ending dialogue when civilization 1 fell before civilizations 2 and 3.
        /// </summary>
        private void Conversation9()
        {
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\n次は天界ね。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nそれも巫女のカンなのか？", true);
            SetHuman(0, 萃香, false);
            SetText("【萃香】\n異変解決のときだけは霊夢は頼もしいねえ。", true);
        }

        /// <summary>
        /// Orders civilization 1 to attack only if it has at least 20 attacking units; with 19 or
        /// fewer the call does nothing.
        /// </summary>
        private void HakugyokurouAttack()
        {
            var ai = Main.Civilizations[1].AI;
            if (20 <= ai.UnitAttackerCount())
            {
                ai.StoryAttack();
            }
        }

        protected override IEnumerable GetUpdateMethod()
        {
            // Every dialogue uses the same sequence: StartTalking, the conversation, a loop on
            // UpdateTalking with one yield per frame, then EndTalking. This pauses the battle loop
            // until the player finishes reading.
            StartTalking();
            Conversation1();
            while(UpdateTalking()) yield return null;
            EndTalking();

            ResourceSound.GetStreamSound("Story1").FadeOut(2.0f);

            // Waits 30 frames so the two-second fade-out has started before battle music fades in.
            for (int i = 0; i < 30; i++)
            {
                yield return null;
            }


            ResourceSound.Battle_BGM.FadeIn(2.0f, 1.0f);
            ResourceSound.Battle_BGM.Play(-1);

            SetAim("目的：守谷神社・地霊殿本拠の撃破");

            BuildingUnitPos = GetHomeCenter("Story/Story06Map.csv");

            // start marks that Conversation2 has played. ailatter marks that the first unit wave
            // has been sent. ruatter marks that civilization 1 has been turned. lastAttack goes up
            // by 2 or 4 after each wave and is passed to AddRandomUnit.
            bool start = false;
            bool ailatter = false;
            bool ruatter = false;
            uint lastAttack = 0;
            Random rnd = new Random();
            uint time = 0;
            while (true)
            {
                // Once the player leaves the Normal state, every enemy loses its protection and is
                // checked for survival. This runs again on each following frame while the loop
                // lasts.
                if (Main.Civilizations[0].State != DorsaNia.Game.Main.Rule.State.Normal)
                {
                    foreach (var civ in Main.Civilizations.Skip(1))
                    {
                        civ.AI.NeverGiveup = false;
                        civ.IsLivingDead = false;
                        civ.Rule.CheckAlive();
                    }
                }

                // The flags read here were set on earlier frames. Suppose civilization 1 fell
                // first: when the other two later fall, this branch breaks straight away, skipping
                // Conversation7 and leaving ruatter false.
                if (moriyaIsDead && chireidenIsDead)
                {
                    if (hakugyokurouIsDead)
                    {
                        break;
                    }

                    if (ruatter == false)
                    {
                        SetAim("目的：白玉楼本拠の撃破");

                        // Civilization 1 is moved to team 3. All sight on the map is then opened
                        // and an attack by civilization 1 is tried.
                        Main.Civilizations[1].team = 3;

                        StartTalking();
                        Conversation7();
                        while (UpdateTalking()) yield return null;
                        EndTalking();

                        Main.map.OpenAllSights();

                        HakugyokurouAttack();

                        ruatter = true;
                    }
                }

                if (hakugyokurouIsDead == false)
                {
                    // A civilization counts as beaten when no building with its pnum and category
                    // HomeCenter remains. The same test is used for pnum 2 and 3 below.
                    if (Main.m_BuildingManager.Buildings.Count(a => a.pnum == 1 && a.Category.type == BuildingType.HomeCenter) == 0)
                    {
                        StartTalking();
                        if (ruatter)
                        {
                            Conversation6();
                        }
                        else
                        {
                            Conversation5();
                        }
                        while (UpdateTalking()) yield return null;
                        EndTalking();

                        hakugyokurouIsDead = true;
                        // Civilization 1 is released from its protection and removed only when
                        // civilization 2 is already dead and civilization 3 is still alive. In
                        // every other case it stays protected until the loop ends.
                        if (moriyaIsDead && chireidenIsDead == false)
                        {
                            Main.Civilizations[1].IsLivingDead = false;
                            Main.Civilizations[1].Rule.CheckAlive();
                            Main.Civilizations[1].Suicied(Main);
                            Main.Civilizations[1].AI.NeverGiveup = false;
                        }
                    }
                }

                if(moriyaIsDead == false)
                {
                    if(Main.m_BuildingManager.Buildings.Count(a => a.pnum == 2 && a.Category.type == BuildingType.HomeCenter) == 0)
                    {
                        StartTalking();
                        Conversation3();
                        while (UpdateTalking()) yield return null;
                        EndTalking();

                        moriyaIsDead = true;
                        // Civilization 2 is released and removed only when civilization 1 is dead
                        // and civilization 3 is still alive.
                        if (hakugyokurouIsDead && chireidenIsDead == false)
                        {
                            Main.Civilizations[2].IsLivingDead = false;
                            Main.Civilizations[2].Rule.CheckAlive();
                            Main.Civilizations[2].Suicied(Main);
                            Main.Civilizations[2].AI.NeverGiveup = false;
                        }
                    }
                }

                if (chireidenIsDead == false)
                {
                    if (Main.m_BuildingManager.Buildings.Count(a => a.pnum == 3 && a.Category.type == BuildingType.HomeCenter) == 0)
                    {
                        StartTalking();
                        Conversation4();
                        while (UpdateTalking()) yield return null;
                        EndTalking();

                        chireidenIsDead = true;
                        // Civilization 3 is released and removed only when civilization 2 is dead
                        // and civilization 1 is still alive.
                        if (moriyaIsDead && hakugyokurouIsDead == false)
                        {
                            Main.Civilizations[3].IsLivingDead = false;
                            Main.Civilizations[3].Rule.CheckAlive();
                            Main.Civilizations[3].Suicied(Main);
                            Main.Civilizations[3].AI.NeverGiveup = false;
                        }
                    }
                }

                if (start == false)
                {
                    // Equality test: the dialogue fires only on the iteration where the time read
                    // on the previous frame is exactly FiveMinutes.
                    if (time == FiveMinutes)
                    {
                        StartTalking();
                        Conversation2();
                        while (UpdateTalking()) yield return null;
                        EndTalking();
                        start = true;
                    }
                }
                else
                {
                    if (ailatter == false)
                    {
                        // The first wave comes one minute after Conversation2. If civilizations 2
                        // and 3 are already gone, only civilization 1 gets units, 4 of them, and
                        // lastAttack goes from 0 to 4. Otherwise civilizations 1 to 3 each get 2,
                        // and lastAttack becomes 2.
                        if (time == FiveMinutes + OneMinutes)
                        {
                            if (moriyaIsDead && chireidenIsDead)
                            {
                                AddRandomUnit(rnd, 1, lastAttack, 4);
                                HakugyokurouAttack();
                                lastAttack += 4;
                            }
                            else
                            {
                                foreach(var num in Enumerable.Range(1,3))
                                {
                                    AddRandomUnit(rnd, num, lastAttack, 2);
                                }
                                lastAttack += 2;
                            }
                            ailatter = true;
                            // A new Random instance is created after every wave, so the next wave
                            // draws from a fresh seed.
                            rnd = new Random();
                        }
                    }
                    else
                    {
                        // Later waves come whenever time is an exact multiple of OneMinutes. Once
                        // ruatter is set, only civilization 1 is reinforced and it also tries to
                        // attack. Example: after two three-civilization waves lastAttack is 4, and
                        // a wave after the turn raises it to 8.
                        if (time % OneMinutes == 0)
                        {
                            if (ruatter)
                            {
                                AddRandomUnit(rnd, 1, lastAttack, 4);
                                lastAttack += 4;
                                HakugyokurouAttack();
                            }
                            else
                            {
                                foreach (var num in Enumerable.Range(1, 3))
                                {
                                    AddRandomUnit(rnd, num, lastAttack, 2);
                                }
                                lastAttack += 2;
                            }
                            rnd = new Random();
                        }
                    }
                }

                // time is updated at the end of the iteration, so the checks above always see the
                // previous frame's value. It starts at 0 for the first pass.
                time = (uint)Main.Time;

                yield return null;
            }

            SetAim("");

            // The player is marked IsLivingDead, and 60 frames pass before the ending dialogue.
            Main.Civilizations[0].IsLivingDead = true;
            for (int i = 0; i < 60; i++)
            {
                yield return null;
            }

            StartTalking();
            if (ruatter == true)
            {
                Conversation8();
            }
            else
            {
                Conversation9();
            }
            while (UpdateTalking()) yield return null;
            EndTalking();

            // Each remaining enemy has its protection removed and its survival checked, then
            // Suicied is called, so no enemy civilization is left after the ending.
            foreach (var civ in Main.Civilizations.Skip(1))
            {
                civ.IsLivingDead = false;
                civ.Rule.CheckAlive();
                civ.AI.NeverGiveup = false;
                civ.Suicied(Main);
            }

            yield break;
        }

        public override void OnVanish()
        {
            base.OnVanish();
            int winTeam = 0;
            // IsGameOver fills winTeam. The stage is saved as cleared only when the game is over
            // and the player's team is the winner. SelectStory is added whether or not this
            // happens.
            if (Main.IsGameOver(ref winTeam))
            {
                if (Main.Civilizations[0].team == winTeam)
                {
                    //win
                    SaveData.StageCleared[5] = true;
                    SaveData.Save();
                }
            }
            Core.AddScene(new SelectStory());
        }

        public override void OnDestruct()
        {
 	        base.OnDestruct();
            // Stops the looping story track, which GetUpdateMethod only fades out and never stops.
            ResourceSound.GetStreamSound("Story1").Stop();
        }
    }
}
