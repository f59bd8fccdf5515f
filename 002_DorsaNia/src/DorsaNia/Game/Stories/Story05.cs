/*
 * Runs one scripted story stage as two coroutines and two scene hooks. The initialize coroutine
 * loads the map and portraits and starts the opening music. It also makes every civilization after
 * index 0 unable to die or give up. The update coroutine plays the opening conversation and
 * switches to battle music. It then polls each frame: defeat conversations fire when the building
 * count for player numbers 1, 2 or 3 reaches zero, and timed conversations and random
 * reinforcement waves fire at one-minute milestones. When players 2 and 3 are both gone it plays
 * the closing conversation and idles, and OnVanish records the clear and returns to story
 * selection.
 */
using System;
using System.Linq;
using umw;
using System.Collections;
using System.Collections.Generic;
using DorsaNia.Game.Main;

namespace DorsaNia.Game.Stories
{
    class Story05 : ScnGameStory
    {
        /// <summary>
        /// Each yield return null hands control back after one load, so the nine portrait textures,
        /// the BGM setup and the civilization flags are done over successive steps of the
        /// enumerator instead of all at once. The portrait fields must be filled here before any
        /// ConversationN method runs.
        /// </summary>
        protected override IEnumerable GetInitializeMethod()
        {
            DefaultUnitStay();
            yield return null;
            霊夢 = GraphicsManager.CreateTexture("Story/Human/reimu.png");
            yield return null;
            魔理沙 = GraphicsManager.CreateTexture("Story/Human/marisa.png");
            yield return null;
            萃香 = GraphicsManager.CreateTexture("Story/Human/suika.png");
            yield return null;
            妖夢 = GraphicsManager.CreateTexture("Story/Human/youmu.png");
            yield return null;
            紫 = GraphicsManager.CreateTexture("Story/Human/yukari.png");
            yield return null;
            優曇華 = GraphicsManager.CreateTexture("Story/Human/udonge.png");
            yield return null;
            永琳 = GraphicsManager.CreateTexture("Story/Human/erin.png");
            yield return null;
            星 = GraphicsManager.CreateTexture("Story/Human/toramaru.png");
            yield return null;
            聖 = GraphicsManager.CreateTexture("Story/Human/hijiri.png");
            yield return null;
            ResourceSound.SetBGM("Eiyashou");
            yield return null;
            // Skip(1) leaves civilization 0 untouched. Every other civilization is kept alive
            // regardless of losses, and cannot give up, until the update coroutine clears these
            // two flags for it.
            foreach (var civ in Main.Civilizations.Skip(1))
            {
                civ.AI.NeverGiveup = true;
                civ.IsLivingDead = true;
            }
            // The same "Story1" stream is faded out once the opening conversation ends and is
            // stopped in OnDestruct.
            ResourceSound.GetStreamSound("Story1").FadeIn(2.0f, 1.0f);
            ResourceSound.GetStreamSound("Story1").Play(-1);
            // Forces one collection after all textures are created, before the update coroutine
            // starts.
            GC.Collect();
            yield break;
        }
        /// <summary>
        /// Frame counts, compared against framecounter, which is read from Main.Time. For example,
        /// with an FPS of 60, OneMinutes is 3600 and FiveMinutes is 18000.
        /// </summary>
        private const int OneMinutes = 60 * GameSetting.FPS;
        private const int FiveMinutes = 60 * GameSetting.FPS * 5;

        /// <summary>
        /// The tile file loaded here is the same one passed to GetHomeCenter in the update
        /// coroutine, so the two paths have to stay in step.
        /// </summary>
        protected override Story CreateInitializeStoryParamater()
        {
            Story st = new Story();
            st.LoadMap("Story/Story05.csv");
            st.LoadTiles("Story/Story05Map.csv");
            return st;
        }

        private Texture 霊夢;
        private Texture 魔理沙;
        private Texture 萃香;
        private Texture 妖夢;
        private Texture 紫;
        private Texture 優曇華;
        private Texture 永琳;
        private Texture 星;
        private Texture 聖;

        /// <summary>
        /// Makes all its SetHuman/SetText calls in one go between StartTalking and the
        /// UpdateTalking loop in GetUpdateMethod, which then plays them out. SetHuman takes a slot
        /// index of 0, 1 or 2 and a portrait. Each later SetHuman on a slot replaces the portrait
        /// shown there.
        /// </summary>
        private void Conversation1()
        {
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\nさて、次はどのあたりが怪しいかな。");
            this.SetText("【？？？】\nあ、いたいた。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nん？お前は・・・。");
            this.SetHuman(1, 妖夢);
            this.SetText("【妖夢】\n思ったより探す手間がかからなくてよかったよ。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n何か用でもあるの？");
            this.SetHuman(1, 妖夢);
            this.SetText("【妖夢】\n結論から言うと、あなたたちのお手伝いをすることになった。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nさすがに話が飛躍しすぎているな。もう少し説明してくれないか？");
            this.SetHuman(1, 妖夢);
            this.SetText("【妖夢】\nああ、ことの発端はよくわからない気だったの。それでなぜか白玉楼の桜が一斉に咲いてね。");
            this.SetText("【妖夢】\nそれで幽々子様は紫様を呼んでお花見を始めたんだ。");
            this.SetText("【妖夢】\nそしたらしばらくして、花見もいいけどこの異変の解決も大事だって紫様がおっしゃってね。");
            this.SetText("【妖夢】\nとりあえず博麗の巫女を手伝ってやるのが一番わかりやすくて楽だろうってことになったの。");
            this.SetText("【妖夢】\nそういうわけでわたしがこうして一足先に来たというわけ。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\nそれで、その言いだしっぺは？");
            this.SetHuman(1, 妖夢);
            this.SetText("【妖夢】\nもう少し花見を楽しんでから来るって。そんなに時間はかからないと思うよ。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nやれやれ、暢気なもんだねえ。");
            this.SetText("【？？？】\nあ、いたいた。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nん？また来客か？");
            this.SetHuman(1, 星);
            this.SetText("【星】\nこれはこれは、随分と集まっていますね。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\n確か、なんとかいう妖怪寺の一味だっけ？");
            this.SetHuman(1, 星);
            this.SetText("【星】\nご存知ならば話は早い。最近このあたりに妙な気が漂っているのはわかりますね？");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nそのことなら現在絶賛調査中だけど。");
            this.SetHuman(1, 星);
            this.SetText("【星】\nそのことなのですが、どうも怪しいところがあるので是非ともそこを調査して頂きたく思いまして。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nというと？");
            this.SetHuman(1, 星);
            this.SetText("【星】\nこの気の蔓延に前後して、永遠亭で妙な動きがあるらしいという噂を寺の者が耳にしまして。");
            this.SetText("【星】\n本来ならば寺の者が調査に向かうところですが、なにぶん何があるか分かりませんので。");
            this.SetText("【星】\nこの件に関して、聖は寺の守りを優先する方針を取ったのです。調査は他のものに任せよと。");
            this.SetText("【星】\nそれでこうしてわたしが使者に立ったというわけなのです。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\n永遠亭ねえ・・・。まああそこなら確かに何かやっててもおかしくないわね。");
            this.SetText("【？？？】\nあ、いたいた。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nおいおい、また誰か来たのかよ。");
            this.SetHuman(1, 優曇華);
            this.SetText("【鈴仙】\n思ったより近くにいて助かった。わざわざ神社まで行く手間が省けたわ。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n噂をすれば何とやらか。何かあったの？");
            this.SetHuman(1, 優曇華);
            this.SetText("【鈴仙】\nうん、ここらを覆ってる気のことでちょっと頼みごとをね。");
            this.SetHuman(0, 妖夢);
            this.SetText("【妖夢】\n・・・なーんか嫌な予感しかしないなあ。");
            this.SetHuman(1, 優曇華);
            this.SetText("【鈴仙】\n診療所のこともあってわたしたちは長い間永遠亭を離れられないから、こうしてあなたたちに頼みに来たの。");
            this.SetText("【鈴仙】\n師匠が言うには、最近見るからに怪しい場所が出来たとかで、そこが異変の原因じゃないかと。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\n・・・で、その場所ってどこなの？");
            this.SetHuman(1, 優曇華);
            this.SetText("【鈴仙】\n確か、命蓮寺とかいうところだっけ。妖怪どもが多数住みついてて、いかにもって感じらしいの。");
            this.SetHuman(2, 星);
            this.SetText("【星】\nなっ！？ど、どうして命蓮寺が怪しいところ呼ばわりされなければならないのですか！？");
            this.SetHuman(0, 魔理沙);
            this.SetText("【魔理沙】\nなんだなんだ？これは一体どうなってるんだ？");
            this.SetHuman(0, 妖夢);
            this.SetText("【妖夢】\nええっと、命蓮寺の人が永遠亭を疑ってて、永遠亭の人が命蓮寺を疑ってて・・・。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\nよくわからないけど、命蓮寺と永遠亭の両方ともを叩きに行けばいいのかしら？");
            // Slots 2 and 1 hold the two speakers and slot 0 is cleared, so the joint line shows
            // exactly those two portraits.
            this.SetHuman(2, 星);
            this.SetHuman(1, 優曇華);
            this.ClearHuman(0);
            this.SetText("【星】【鈴仙】\nえ、ええっ！？");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n・・・そう言われるとそれが一番わかりやすくて平等な解決方法な気がしてきた。");
            this.SetHuman(1, 妖夢);
            this.SetText("【妖夢】\nむ、無茶苦茶な・・・。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nということらしい。お前たち、いつまでもこんな所にいていいのか？");
            this.SetHuman(1, 星);
            this.SetText("【星】\nひ、ひええっ！");
            this.SetHuman(0, 優曇華);
            this.SetText("【鈴仙】\nい、急いで師匠にこのことを報告しなきゃっ！");
            // Clears every slot so no portrait carries into the battle.
            this.ClearHuman();
            return;
        }

        /// <summary>
        /// Played at the five-minute mark, followed after a 120-step pause by Conversation3.
        /// </summary>
        private void Conversation2()
        {
            this.SetHuman(1, 聖);
            this.SetText("【聖】\nそうですか・・・。交渉は失敗に終わりましたか。");
            this.SetHuman(2, 星);
            this.SetText("【星】\n申し訳ありません。わたしの力が及ばないばかりに・・・。");
            this.SetHuman(1, 聖);
            this.SetText("【聖】\nいえ、星はよくやってくれました。済んだことですし仕方のないことです。");
            this.SetText("【聖】\nそれよりも、まずはこの寺を守らなければなりませんね。星、手伝ってもらえますか？");
            this.SetHuman(2, 星);
            this.SetText("【星】\nはい！毘沙門天の名にかけて、必ずや！");
            this.ClearHuman();
            return;
        }

        private void Conversation3()
        {
            this.SetHuman(1, 永琳);
            this.SetText("【永琳】\n・・・そう。交渉は失敗したのね。別にいろいろと期待してなかったから構わないけど。");
            this.SetHuman(2, 優曇華);
            this.SetText("【鈴仙】\nす、すみません！");
            this.SetHuman(1, 永琳);
            this.SetText("【永琳】\n謝るより先にやることがあるでしょう。敵がここに攻めてくるのよ？");
            this.SetText("【永琳】\n無理に打って出る必要はないわ。状況が落ち着くまでは守備に専念したほうがよさそうね。");
            this.SetHuman(2, 優曇華);
            this.SetText("【鈴仙】\nわかりました。荒事ならお任せ下さい。");
            this.ClearHuman();
            return;
        }

        /// <summary>
        /// Played once framecounter equals OneMinutes. The player's name is read from
        /// SystemData.MyName when this method runs.
        /// </summary>
        private void Conversation4()
        {
            this.SetHuman(1, 妖夢);
            this.SetText("【妖夢】\nあなたが" + SystemData.MyName + "さんですね。話は聞いています。");
            this.SetText("【妖夢】\n我々の勢力は紫様が指揮に当たりますので、あなたはそちらの指揮に専念なさって下さい。");
            this.SetText("【妖夢】\nさっきの様子を見た限りでは、敵は互いに協力する姿勢はないものと思われますね。");
            this.SetText("【妖夢】\nまずは片方の勢力を攻略することに集中したほうがいいかもしれません。");
            this.SetText("【妖夢】\n・・・では、ご武運を。");
            this.ClearHuman();
            return;
        }

        /// <summary>
        /// Played when player number 1 has no buildings left.
        /// </summary>
        private void Conversation5()
        {
            this.SetHuman(1, 妖夢);
            this.SetText("【妖夢】\n申し訳ありません！一旦退却します！");
            this.ClearHuman();
            return;
        }

        /// <summary>
        /// Played when player number 2 has no buildings left.
        /// </summary>
        private void Conversation6()
        {
            this.SetHuman(2, 星);
            this.SetText("【星】\nくっ、やられた・・・。");
            this.SetHuman(1, 聖);
            this.SetText("【聖】\nやむを得ません。この場は降参するしかないようです。");
            this.ClearHuman();
            return;
        }

        /// <summary>
        /// Played when player number 3 has no buildings left.
        /// </summary>
        private void Conversation7()
        {
            this.SetHuman(2, 優曇華);
            this.SetText("【鈴仙】\n守り・・・きれなかった・・・。");
            this.SetHuman(1, 永琳);
            this.SetText("【永琳】\n仕方ないわね。ここを放棄するわ。");
            this.ClearHuman();
            return;
        }

        /// <summary>
        /// Played once, after the battle loop exits because players 2 and 3 are both gone.
        /// </summary>
        private void Conversation8()
        {
            this.SetHuman(1, 萃香);
            this.SetText("【萃香】\n終わったみたいだね。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nやっぱり、少しでも怪しいと思ったところは全部まとめて叩くに限るな。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\nそもそも自分の手を汚さずに他人の手を借りようってのが気に入らないのよね。");
            this.SetHuman(1, 紫);
            this.SetText("【紫】\nお疲れ様。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nげぇっ！紫！");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nいつからいたの？");
            this.SetHuman(1, 紫);
            this.SetText("【紫】\nこの戦いが始まったあたりかしらね。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\n何しに来たの？");
            this.SetHuman(1, 紫);
            this.SetText("【紫】\n異変解決のお手伝いって妖夢から聞いてなかった？");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nそれは聞いたが・・・本気で言ってるのか？");
            this.SetHuman(1, 紫);
            this.SetText("【紫】\n今までまだ調べてないところがあるでしょう？犯人はえてしてそういったところに居るものよ。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nまだ調べてないところって言われても、調査を始めてまだそんなに経ってないような・・・？");
            this.SetHuman(2, 霊夢);
            this.SetText("【霊夢】\n人里の方が怪しいって睨んでるんだけどね。これから向かおうかなって。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n人里？なんで？");
            this.SetHuman(2, 霊夢);
            this.SetText("【霊夢】\n巫女のカンよ。");
            this.SetHuman(1, 魔理沙);
            this.SetText("【魔理沙】\nなんだそりゃ。");
            this.ClearHuman();
            return;
        }

        protected override IEnumerable GetUpdateMethod()
        {
            StartTalking();
            Conversation1();
            while (UpdateTalking()) yield return null;
            EndTalking();
            ResourceSound.GetStreamSound("Story1").FadeOut(2.0f);
            // Waits 30 steps after starting the fade-out before the battle music starts.
            for (int i = 0; i < 30; i++) yield return null;
            ResourceSound.Battle_BGM.FadeIn(2.0f, 1.0f);
            ResourceSound.Battle_BGM.Play(-1);
            SetAim("目的：聖輦船・永遠亭本拠の撃破");
            // Uses the same tile CSV as CreateInitializeStoryParamater to find the home position.
            BuildingUnitPos = GetHomeCenter("Story/Story05Map.csv");
            bool conv2 = false;
            bool conv3 = false;
            // Passed to every AddRandomUnit call in a wave and raised by 4 after each wave, so
            // each wave gets a different counter value.
            uint unitRandomCounter = 0;
            var rand = new System.Random();
            bool civ2gone = false;
            bool civ3gone = false;
            bool civ4gone = false;
            // Starts at 0 and is refreshed from Main.Time only after the yield at the end of each
            // pass.
            uint framecounter = 0;
            while (true)
            {
                // Once civilization 0's State leaves 0, every other civilization loses its undying
                // and never-give-up flags and is rechecked with CheckAlive. This repeats on every
                // pass while the state stays nonzero.
                if ((int)Main.Civilizations[0].State != 0)
                {
                    foreach (var civ in Main.Civilizations.Skip(1))
                    {
                        civ.AI.NeverGiveup = false;
                        civ.IsLivingDead = false;
                        civ.Rule.CheckAlive();
                    }
                }

                // Only players 2 and 3 decide the end of the loop; losing player 1's buildings
                // just plays Conversation5 and releases that civilization. Because of the else,
                // the player 1 check is skipped only on the pass that exits.
                if (civ3gone && civ4gone) break;
                else if (!civ2gone && Main.m_BuildingManager.Buildings.Count(a => a.pnum == 1) == 0)
                {
                    this.StartTalking();
                    Conversation5();
                    while (this.UpdateTalking()) yield return null;
                    this.EndTalking();
                    Main.Civilizations[1].IsLivingDead = false;
                    Main.Civilizations[1].Rule.CheckAlive();
                    Main.Civilizations[1].AI.NeverGiveup = false;
                    civ2gone = true;
                }

                if (!civ3gone && Main.m_BuildingManager.Buildings.Count(a => a.pnum == 2) == 0)
                {
                    this.StartTalking();
                    Conversation6();
                    while (this.UpdateTalking()) yield return null;
                    this.EndTalking();
                    // Only the first of players 2 and 3 to fall is released and made to Suicied
                    // here. If the other is already gone, the loop breaks next pass, and this
                    // civilization keeps its flags until the cleanup after Conversation8.
                    if (!civ4gone)
                    {
                        Main.Civilizations[2].IsLivingDead = false;
                        Main.Civilizations[2].Rule.CheckAlive();
                        Main.Civilizations[2].Suicied(Main);
                        Main.Civilizations[2].AI.NeverGiveup = false;
                    }
                    civ3gone = true;
                }

                if (!civ4gone && Main.m_BuildingManager.Buildings.Count(a => a.pnum == 3) == 0)
                {
                    this.StartTalking();
                    Conversation7();
                    while (this.UpdateTalking()) yield return null;
                    this.EndTalking();
                    // Same rule as the player 2 branch: whichever of the two falls last is left
                    // for the cleanup after the loop.
                    if (!civ3gone)
                    {
                        Main.Civilizations[3].IsLivingDead = false;
                        Main.Civilizations[3].Rule.CheckAlive();
                        Main.Civilizations[3].Suicied(Main);
                        Main.Civilizations[3].AI.NeverGiveup = false;
                    }
                    civ4gone = true;
                }

                // 1分経過時
                if (!conv2)
                {
                    if (framecounter == OneMinutes)
                    {
                        this.StartTalking();
                        Conversation4();
                        while (this.UpdateTalking()) yield return null;
                        this.EndTalking();
                        conv2 = true;
                    }
                }
                // 5分経過時、ユニット配置と会話
                else if (!conv3)
                {
                    if (framecounter == FiveMinutes)
                    {
                        this.StartTalking();
                        Conversation2();
                        while (this.UpdateTalking()) yield return null;
                        this.EndTalking();
                        // A 120-step pause separates the two faction conversations.
                        for (int i = 0; i < 120; i++) yield return null;
                        this.StartTalking();
                        Conversation3();
                        while (this.UpdateTalking()) yield return null;
                        // Enumerable.Range(1, 1) yields only 1, and Range(2, 2) yields 2 and 3. So
                        // civilization 1 gets a call with a last argument of 1, and civilizations
                        // 2 and 3 each get one with 4. This first wave is added before EndTalking.
                        foreach (var j in Enumerable.Range(1, 1)) this.AddRandomUnit(rand, j, unitRandomCounter, 1);
                        foreach (var j in Enumerable.Range(2, 2)) this.AddRandomUnit(rand, j, unitRandomCounter, 4);
                        this.EndTalking();
                        conv3 = true;
                        unitRandomCounter += 4;
                        // A fresh Random replaces the old one after each wave.
                        rand = new System.Random();
                    }
                }
                else if (framecounter % OneMinutes == 0)
                {
                    foreach (var j in Enumerable.Range(1, 1)) this.AddRandomUnit(rand, j, unitRandomCounter, 1);
                    foreach (var j in Enumerable.Range(2, 2)) this.AddRandomUnit(rand, j, unitRandomCounter, 4);
                    unitRandomCounter += 4;
                    rand = new System.Random();
                }

                yield return null;
                // Read after the yield, so the checks on the next pass see the time as it stands
                // at that pass.
                framecounter = (uint)Main.Time;
            }

            SetAim("");
            // Keeps civilization 0 alive while the closing conversation plays.
            Main.Civilizations[0].IsLivingDead = true;
            for (int i = 0; i < 60; i++) yield return null;
            this.StartTalking();
            Conversation8();
            while (this.UpdateTalking()) yield return null;
            this.EndTalking();
            // Skip(2) releases civilizations 2 and 3, including whichever fell last and skipped
            // its release in the loop. Civilization 1 is not touched here.
            foreach (var civ in Main.Civilizations.Skip(2))
            {
                civ.IsLivingDead = false;
                civ.Rule.CheckAlive();
                civ.AI.NeverGiveup = false;
            }
            while (true) yield return null;
        }

        public override void OnVanish()
        {
            base.OnVanish();
            // IsGameOver fills winner through the ref argument. The clear is saved only when the
            // game is over and civilization 0's team is that winner.
            int winner = 0;
            if (Main.IsGameOver(ref winner))
            {
                if (Main.Civilizations[0].team == winner)
                {
                    // Marks slot 4 of StageCleared and saves right away.
                    SaveData.StageCleared[4] = true;
                    SaveData.Save();
                }
            }
            // Story selection is added whether the stage was won, lost or left unfinished.
            Core.AddScene(new DorsaNia.Scene.SelectStory());
        }

        public override void OnDestruct()
        {
            base.OnDestruct();
            // The opening stream is only faded out in GetUpdateMethod, so it is stopped here when
            // the scene is destroyed.
            ResourceSound.GetStreamSound("Story1").Stop();
        }
    }
}
