/*
 * Runs one scripted tutorial stage as a coroutine-driven story scene. GetInitializeMethod loads
 * portrait and explanation textures, starts the music and adjusts the opposing civilization,
 * yielding between steps. GetUpdateMethod then plays dialogue blocks and, between them, polls game
 * state until each goal is met: civilization 0 reaching Age 2, its three army categories and one
 * unique unit reaching rank 1, and the units with pnum 1 being wiped out. OnVanish records the
 * stage as cleared when civilization 0's team won, then always opens the story selection scene.
 * OnDestruct stops the stream started during initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using DorsaNia.Game.Main;

namespace DorsaNia.Game.Stories
{
    internal class Story03 : ScnGameStory
    {
        /// <summary>
        /// Four explanation images, shown one at a time at the same screen position during the
        /// post-upgrade talk and the spell card talk.
        /// </summary>
        private Texture description01;
        private Texture description02;
        private Texture description03;
        private Texture description04;
        /// <summary>
        /// Portrait textures passed to SetHuman; alice_m_Human is the alternate Alice portrait used
        /// while she explains mechanics.
        /// </summary>
        private Texture aliceHuman;
        private Texture alice_m_Human;
        private Texture reimuHuman;
        private Texture marisaHuman;
        private Texture suicaHuman;
        private Texture sunyMilkHuman;
        private Texture starSapphireHuman;
        private Texture lunaChildHuman;
        /// <summary>
        /// Loads one portrait early; GetInitializeMethod later assigns a different image file to
        /// the same aliceHuman field.
        /// </summary>
        public override void OnFirstSync()
        {
            base.OnFirstSync();
            aliceHuman = GraphicsManager.CreateTexture("Story/Human/alice.png");

        }

     

        /// <summary>
        /// Builds the stage's Story from two CSV files, one passed to LoadMap and one to LoadTiles.
        /// </summary>
        protected override Story CreateInitializeStoryParamater()
        {
            Story story = new Story();
            story.LoadMap("Story/Story03.csv");
            story.LoadTiles("Story/Story03Map.csv");
            return story;
        }


        /// <summary>
        /// Written as an iterator so loading is spread out: each yield return null pauses the
        /// sequence until the caller resumes it, so the twelve texture loads, the BGM change and
        /// the setup run over several resumptions instead of all at once.
        /// </summary>
        protected override System.Collections.IEnumerable GetInitializeMethod()
        {
            suicaHuman = GraphicsManager.CreateTexture("Story/Human/suika.png");
            yield return null;
            // Overwrites the texture loaded in OnFirstSync with a different Alice image, which is
            // the one the dialogue below shows.
            aliceHuman = GraphicsManager.CreateTexture("Story/Human/alice2.png");
            yield return null;
            alice_m_Human = GraphicsManager.CreateTexture("Story/Human/alice2_megane.png");
            yield return null;
            reimuHuman = GraphicsManager.CreateTexture("Story/Human/reimu.png");
            yield return null;
            marisaHuman = GraphicsManager.CreateTexture("Story/Human/marisa.png");
            yield return null;
            sunyMilkHuman = GraphicsManager.CreateTexture("Story/Human/sunyMilk.png");
            yield return null;
            starSapphireHuman = GraphicsManager.CreateTexture("Story/Human/starSapphire.png");
            yield return null;
            lunaChildHuman = GraphicsManager.CreateTexture("Story/Human/LunaChild.png");
            yield return null;
            description01 = GraphicsManager.CreateTexture("Story/Story03/Description01.png");
            yield return null;
            description02 = GraphicsManager.CreateTexture("Story/Story03/Description02.png");
            yield return null;
            description03 = GraphicsManager.CreateTexture("Story/Story03/Description03.png");
            yield return null;
            description04 = GraphicsManager.CreateTexture("Story/Story03/Description04.png");
            yield return null;
            // The story BGM is set here, and the Story1 stream is faded in and started at the end
            // of initialization; OnDestruct stops that stream.
            ResourceSound.SetBGM("Sangetsusei");
            yield return null;
            // Civilization 1's IsLivingDead stays true for the whole battle and is only cleared
            // after the closing dialogue in GetUpdateMethod.
            Main.Civilizations[1].AI.NeverGiveup = true;
            Main.Civilizations[1].IsLivingDead = true;
            // First throws InvalidOperationException if civilization 1 has no category whose
            // HotKeyName is "Wall", so the stage data must define one.
            BuildingCategory wallCategory= Main.Civilizations[1].BuildingCategories.Values.Where(c => c.HotKeyName == "Wall").First();
            // Selects buildings by comparing against that single category object, so only
            // buildings of civilization 1's Wall category match.
            Building[] walls = Main.m_BuildingManager.GetBuildings(delegate(Building b) { return b.Category == wallCategory; });
            // Cuts every matching wall to a third of its current HP, for example 900 becomes 300;
            // later dialogue remarks that the barricades are already battered.
            foreach (var wall in walls) wall.HP /= 3f;
            ResourceSound.GetStreamSound("Story1").FadeIn(2.0f, 1f);
            ResourceSound.GetStreamSound("Story1").Play(-1);
            // Forces a collection once all loading is done, before the update script starts.
            GC.Collect();
        }


        /// <summary>
        /// The stage script, resumed repeatedly by the caller; after the last dialogue it loops
        /// forever, so it never finishes by itself.
        /// </summary>
        protected override System.Collections.IEnumerable GetUpdateMethod()
        {
            // Each dialogue block follows one pattern: StartTalking, a run of SetHuman and SetText
            // calls that do not yield, then a loop that yields while UpdateTalking returns true,
            // then EndTalking.
            StartTalking();
            // SetHuman uses slots 0, 1 and 2 here; each line re-sets the speaker's portrait before
            // its text.
            SetHuman(1, sunyMilkHuman);
            SetText("【サニーミルク】\nふっふっふ、ついにわたしたちの時代が来たのね・・・。");
            SetHuman(0, starSapphireHuman);
            SetText("【スターサファイア】\n何が起こったか知らないけど、いつになく力が溢れてくるわね。");
            SetHuman(1, sunyMilkHuman);
            SetText("【サニーミルク】\nこの力、いたずらのために使わず何に使うというのか！今こそ立ち上がる時！");
            SetHuman(2, lunaChildHuman);
            SetText("【ルナチャイルド】\n・・・もしもーし、盛り上がってるところわるいんだけどさ、");
            SetHuman(1, sunyMilkHuman);
            SetText("【サニーミルク】\nん？");
            SetHuman(2, lunaChildHuman);
            SetText("【ルナチャイルド】\n・・・なんでわたしたち姿を見せてないの？");
            SetHuman(0, starSapphireHuman);
            SetText("【スターサファイア】\nルナ、あなた本当に物覚えが悪いわねえ・・・");
            SetHuman(1, sunyMilkHuman);
            SetText("【サニーミルク】\nさっき森の中でいきなり大勢の何者かに囲まれて袋叩きにあったでしょ？");
            SetHuman(2, lunaChildHuman);
            SetText("【ルナチャイルド】\nあー、そういやそんなこともあったね・・・");
            SetHuman(1, sunyMilkHuman);
            SetText("【サニーミルク】\nいつの間にかこのあたりも物騒になったことだし、要するに防犯的な意味合いがあるの。");
            SetHuman(0, starSapphireHuman);
            SetText("【スターサファイア】\nか弱い妖精が自分の身を守るのは当然のことね。");
            SetHuman(1, sunyMilkHuman);
            SetText("【サニーミルク】\nそれと、これにはもう一つ目的があってね。");
            SetHuman(2, lunaChildHuman);
            SetText("【ルナチャイルド】\nというと？");
            SetHuman(1, sunyMilkHuman);
            SetText("【サニーミルク】\nこれから博麗神社にいたずらしにいくんだけど、ちょっと小細工をね。実は・・・");
            // Clears every portrait before the scene switches to the second group of characters.
            ClearHuman();
            SetHuman(2, marisaHuman);
            SetText("【魔理沙】\n・・・で、こいつは一体何が起こってるんだ？");
            SetHuman(1, suicaHuman);
            SetText("【萃香】\n幻想郷中を何かの気が覆っているのはわかるけど、こんなのわたしもわからないよ。");
            SetHuman(0, reimuHuman);
            SetText("【霊夢】\n萃香がわからないものとなると厄介ね。異変なら面倒なことになりそうだわ。");
            SetHuman(2, marisaHuman);
            SetText("【魔理沙】\n面倒とか言うなよ。異変だったらそいつを解決するのが巫女の仕事だろうが。");
            SetHuman(0, reimuHuman);
            SetText("【霊夢】\n規模の問題よ。今回ばかりはわたし一人で手が回るかどうか・・・");
            SetHuman(1, suicaHuman);
            SetText("【萃香】\n霊夢が弱気なんて珍しいね。何か悪いものでも飲んだか？");
            SetHuman(0, reimuHuman);
            SetText("【霊夢】\nあんたと一緒にしないの。");
            SetHuman(2, marisaHuman);
            SetText("【魔理沙】\nところで、さっきから表が騒がしいみたいだが・・・参拝ツアーでも始めたのか？");
            SetHuman(1, suicaHuman);
            SetText("【萃香】\nだったらいいね。あの中途半端に統制が取れてないのはおおかた妖精みたいだけど？");
            SetHuman(0, reimuHuman);
            SetText("【霊夢】\nこんなときに冷やかし？多少数が多くても軽く蹴散らしてきてやるわ！");
            SetHuman(2, marisaHuman);
            SetText("【魔理沙】\n・・・うーむ、何か嫌な予感がするな。わたしたちも出ておいた方がよさそうだな。");
            SetHuman(0, aliceHuman);
            SetText("【アリス】\nあの妖精たちは、中途半端に訓練されているようだから勢力レベルを上げておいたほうが良さそうね。");
            SetHuman(1, suicaHuman);
            SetText("【萃香】\nそうだね・・・っていつの間に？！");
            SetHuman(0, aliceHuman);
            SetText("【アリス】\nちょっと説明のために借りるわよ。");
            ClearHuman();
            // Swaps the centre slot to the alternate Alice portrait for the explanation of the
            // level system.
            SetHuman(1, alice_m_Human);
            // Inserts the player's name from SystemData.MyName into the line.
            SetText("【アリス】\n" + SystemData.MyName + "、勢力レベルについて説明するわね。");
            SetText("【アリス】\n画面左下のミニマップの横に勢力レベルって書いてあるでしょ？それが勢力レベルよ。");
            SetText("【アリス】\n最初はEasyになってるんだけど、Easyじゃやれることが少なくて戦に勝つことは難しい。だからレベルを上げる必要があるわ。");
            SetText("【アリス】\n勢力レベルは前に少し言ったとおり、拠点で上げることができるわ。");
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nじゃあ、実際に上げてみましょう。本来レベルを上げるには多くの資源が必要なんだけど、時間がないからサービスよ。");
            SetText("【アリス】\nちなみに建物が何か生産中だったりするとアップグレード出来ないから注意してね。");
            ClearHuman();
            while (UpdateTalking()) yield return null;
            // Reached only once UpdateTalking reports false, that is once the queued dialogue is
            // done.
            EndTalking();
            ResourceSound.GetStreamSound("Story1").FadeOut(2.0f);
            // Waits 30 resumptions so the two-second fade-out can progress before the battle music
            // fades in.
            for (int i = 0; i < 30; i++) yield return null;
            ResourceSound.Battle_BGM.FadeIn(2f, 1f);
            ResourceSound.Battle_BGM.Play(-1);
            // Adds 500 to civilization 0's first resource counter, matching the dialogue's promise
            // to cover the upgrade cost.
            Main.Civilizations[0].RS[0] += 500;
            // The aim text stays up until SetAim("") clears it after the loop.
            SetAim("目的：勢力レベルNormalにアップグレードする。勢力レベルは博麗神社にてアップグレードできる。");
            // Each pass counts one resumption; hints fire on passes 60, 90 and 150. The Age check
            // runs before the yield, so if the upgrade completes at pass 100 only the first two
            // hints are shown, and if Age is already 2 or more on pass 0 none are.
            for (int i = 0; ; i++)
            {
                if (i == 60) SendMessage("アップグレード完了は結構時間がかかるわよ。");
                if (i == 90) SendMessage("待ってる間に資源を溜めたり、戦闘ユニットを作ってるといいわ。");
                if (i == 150) SendMessage("実戦になると速さが勝負になるからね。");
                if (Main.Civilizations[0].Age >= 2) break;
                yield return null;
            }
            SetAim("");
            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\n勢力レベルのアップグレードが完了したわね。");
            SetText("【アリス】\nこれでやれることが色々と増えたわ。");
            SetHuman(2, alice_m_Human);
            // Moves Alice's alternate portrait into slot 2 and clears slot 1 so the explanation
            // images can be shown.
            ClearHuman(1);
            // The same position is reused for description02 and description03.
            ShowImage(description01, new Vector2D(240f, 270f));
            SetText("【アリス】\nまず醸造所が建てられるようになるの。");
            SetText("【アリス】\n醸造所に農民が駐留することで酒を集めることができるわ。");
            ShowImage(description02, new Vector2D(240f, 270f));
            SetText("【アリス】\nそれと塔も建てられるようになったわ。");
            SetText("【アリス】\n塔は敵が近づいてきたら自動で攻撃してくれるわ。拠点の防衛に役に立ってくれる建物よ。");
            ShowImage(description03, new Vector2D(240f, 270f));
            SetText("【アリス】\nまた、ユニットのアップグレードも行えるようになったわね。");
            SetText("【アリス】\nそれぞれのユニットに対応する施設で、現在の勢力レベルと同じレベルまで強化ができるわ。");
            ClearImage(false);
            ClearHuman();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nというわけで、このユニットのアップグレードをやってみましょうか。");
            SetText("【アリス】\nまずは戦闘ユニットからね。戦闘ユニットのアップグレードはそれぞれの色の魔方陣からできるわ。");
            ClearHuman();
            while (UpdateTalking()) yield return null;
            EndTalking();
            // Goal: civilization 0's red, blue and green army categories each reach rank 1.
            SetAim("目的：３色の戦闘ユニットをNormalにアップグレードする。それぞれの魔方陣にてアップグレードできる。");
            for (int i = 0; ; i++)
            {
                if (i == 10) SendMessage("魔方陣を選択したときに出るコマンドにアイコンが１つ増えてるでしょ？");
                if (i == 40) SendMessage("それがアップグレードを行うアイコンよ。");
                if (i == 80) SendMessage("ユニットを生産中だとアイコンが出ないから気をつけて。");
                // The categories are looked up again on every pass; ToArray()[0] throws
                // IndexOutOfRangeException if no category has the given HotKeyName.
                UnitCategory RA = Main.Civilizations[0].UnitCategories.Values.Where(c => c.HotKeyName == "RedArmy").ToArray()[0];
                UnitCategory BA = Main.Civilizations[0].UnitCategories.Values.Where(c => c.HotKeyName == "BlueArmy").ToArray()[0];
                UnitCategory GA = Main.Civilizations[0].UnitCategories.Values.Where(c => c.HotKeyName == "GreenArmy").ToArray()[0];
                // All three must be at rank 1 or more; upgrading only two keeps the loop waiting.
                if (RA.rank >= 1 && BA.rank >= 1 && GA.rank >= 1) break;
                yield return null;
            }
            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nこれで戦闘ユニットのレベルが上がったわ。");
            SetText("【アリス】\n次にユニークユニットのアップグレードね。ユニークユニットのアップグレードは寺子屋から行えるわ。");
            SetText("【アリス】\nユニークユニットはNormalになってからが本領発揮ね。スペルカードもここから使用可能になるわ。");
            SetText("【アリス】\n寺子屋は右に見える建物がそれよ。Normalからユニットなどの強化を行うことが出来る建物なの。");
            SetText("【アリス】\nユニークユニットのアップグレードは点数が必要よ。点数は入手しにくいから上手く使ってね。");
            SetText("【アリス】\nこれも実際にやってみましょう。とりあえず魔理沙のアップグレードをしてみて。");
            while (UpdateTalking()) yield return null;
            EndTalking();
            // Goal: the unit category named Marisa reaches rank 1.
            SetAim("目的：魔理沙をNormalにアップグレードする。寺子屋にてアップグレードできる。");
            for (int i = 0; ; i++)
            {
                if(i==10)SendMessage("寺子屋を選択するといくつかアイコンが出るでしょ？");
                if(i==70)SendMessage("その中の魔理沙のアイコンを押せばいいわ。");
                // This lookup matches on Name rather than HotKeyName, so it depends on the exact
                // display name in the category data.
                UnitCategory M = Main.Civilizations[0].UnitCategories.Values.Where(c => c.Name == "魔理沙").ToArray()[0];
                if (M.rank >= 1) break;
                yield return null;
            }
            StartTalking();
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nこれで勢力を強化することができたわ。後は十分戦闘ユニットを揃えれば攻めこむ準備は完了ね。");
            SetHuman(0, reimuHuman);
            SetText("【霊夢】\nちょっと待って、全然話についていけないんだけど。その人誰よ？");
            SetHuman(1, aliceHuman);
            SetText("【アリス】\n後で説明するわ。とりあえずあなたたちはこの人の指示に従って。あなたたちよりは頭が回ると思うから。");
            ClearHuman();
            while (UpdateTalking()) yield return null;
            EndTalking();
            // Final goal: destroy all enemy units.
            SetAim("目的：敵ユニットの全滅");
            // Guards the ambush sequence so it can only run once.
            bool movie = false;
            for (; ; )
            {
                // Counts units with pnum 1 on every pass, including the ambushers once they are
                // spawned.
                var ours = Main.m_UnitManager.GetUnits(u => u.pnum == 1);
                // Triggers when the pnum 1 units drop below three, for example when the count
                // falls from 3 to 2 on a pass.
                if (ours.Length < 3 && !movie)
                {
                    movie = true;
                    // A pause of 30 resumptions before the ambush dialogue starts.
                    for (int i = 0; i < 30; i++) yield return null;
                    StartTalking();
                    SetHuman(0, starSapphireHuman);
                    SetText("【スターサファイア】\n少し押されているようね。");
                    SetHuman(2, lunaChildHuman);
                    SetText("【ルナチャイルド】\n大丈夫、大丈夫。わたしたちには秘密兵器がある。");
                    SetHuman(1, sunyMilkHuman);
                    SetText("【サニーミルク】\nよーし、今よ！");
                    SetHuman(0, starSapphireHuman);
                    SetText("【スターサファイア】\nステルス解除！伏兵部隊、一斉攻撃！");
                    SetHuman(2, lunaChildHuman);
                    SetText("【ルナチャイルド】\nイワノフかかれ！頼むぞマジソン！今だクラフト！");
                    while (UpdateTalking()) yield return null;
                    EndTalking();
                    // The ambush uses civilization 1's own army categories; each lookup throws if
                    // the HotKeyName is missing.
                    UnitCategory RA1 = Main.Civilizations[1].UnitCategories.Values.Where(c => c.HotKeyName == "RedArmy").ToArray()[0];
                    UnitCategory GA1 = Main.Civilizations[1].UnitCategories.Values.Where(c => c.HotKeyName == "GreenArmy").ToArray()[0];
                    UnitCategory BA1 = Main.Civilizations[1].UnitCategories.Values.Where(c => c.HotKeyName == "BlueArmy").ToArray()[0];
                    List<Unit> units = new List<Unit>();
                    // Spawns nine units for player 1 in three rows: green at y 28 and red at y 30
                    // across x 59 to 61, blue at y 29 across x 60 to 62.
                    units.Add(AddUnit(59, 28, GA1, 1));
                    units.Add(AddUnit(60, 28, GA1, 1));
                    units.Add(AddUnit(61, 28, GA1, 1));
                    units.Add(AddUnit(59, 30, RA1, 1));
                    units.Add(AddUnit(60, 30, RA1, 1));
                    units.Add(AddUnit(61, 30, RA1, 1));
                    units.Add(AddUnit(60, 29, BA1, 1));
                    units.Add(AddUnit(61, 29, BA1, 1));
                    units.Add(AddUnit(62, 29, BA1, 1));
                    foreach(var unit in units)
                    {
                        // Each ambusher starts at half its HP and is ordered to a point 150
                        // further along Y from where it spawned.
                        unit.HP /= 2f;
                        unit.SetNewOrder(new OrderMove(new Vector2D(unit.PositionX, unit.PositionY + 150f), 1));
                    }
                    // Gives the ambushers 100 resumptions to move before the follow-up dialogue
                    // about them being stuck on their own barricade.
                    for (int i = 0; i < 100; i++) yield return null;
                    StartTalking();
                    SetHuman(1, sunyMilkHuman);
                    SetText("【サニーミルク】\n・・・あれ？");
                    SetHuman(2, marisaHuman);
                    SetText("【魔理沙】\n・・・自分たちの建てたバリケードにつっかかってるみたいだな。しかも既にボロボロだぜ。");
                    SetHuman(0, reimuHuman);
                    SetText("【霊夢】\n所詮妖精ってことね。");
                    SetHuman(1, aliceHuman);
                    SetText("【アリス】\nチャンスね。いい機会だからここでスペルカードの説明をするわ。");
                    SetHuman(2, suicaHuman);
                    SetText("【萃香】\nまた説明が始まるのかぁ。");
                    SetHuman(1, aliceHuman);
                    SetText("【アリス】\nそんなに長くはならないわ。");
                    ClearHuman();
                    SetHuman(2, alice_m_Human);
                    // description04 illustrates the spell card explanation; ClearImage(true) hides
                    // it before the practical instructions.
                    ShowImage(description04, new Vector2D(240f, 270f));
                    SetText("【アリス】\nさて、ユニークユニットはNormalからスペルカードが使えるっていうのはさっき説明したわね。");
                    SetText("【アリス】\n実際に使うためにはチャージが完了するのを待つか、得点を消費する必要があるわ。");
                    SetText("【アリス】\nチャージは時間経過でゲージが溜まっていくわ。アイコンを見れば今のチャージ量がわかる。");
                    SetText("【アリス】\nチャージが完了すれば得点なしで発動できるけど、チャージが溜まってない場合に発動するには得点がかかるってことね。");
                    SetText("【アリス】\n得点があっても連発は出来ないから使いどころをよく考える必要があるわ。");
                    SetHuman(1, aliceHuman);
                    ClearHuman(2);
                    ClearImage(true);
                    SetText("【アリス】\nさて、実際にあの毛玉たちに向かって魔理沙のスペルカード「マスタースパーク」を打ってみましょう。");
                    SetText("【アリス】\nスペルカード発動のアイコンはそのユニークユニットを選択すればそれらしいものがあるはずよ。");
                    SetHuman(2, marisaHuman);
                    SetText("【魔理沙】\nわたしの出番だな。さっさと残りのやつらを倒しちまおうぜ！");
                    ClearHuman();
                    while (UpdateTalking()) yield return null;
                    EndTalking();
                    for (int i = 0; i <= 10; i++)
                    {
                        if (i == 10)SendMessage("魔理沙のスペカはアイコンをクリックした後方向を指定する必要があるから気をつけてね。");
                    }
                    while (Main.m_UnitManager.GetUnits(u => u.pnum == 1).Length != 0) yield return null;
                }
                // Once the ambush sequence has run, its inner wait has already held until no pnum
                // 1 units remain, so breaking here ends the battle phase.
                if (movie) break;
                yield return null;
            }
            // Clears the aim text once the enemy is gone.
            SetAim("");
            // Civilization 0 gets IsLivingDead set before the 120-resumption pause and the closing
            // dialogue.
            Main.Civilizations[0].IsLivingDead = true;
            for (int i = 0; i < 120; i++) yield return null;
            StartTalking();
            SetHuman(0, starSapphireHuman);
            SetHuman(2, lunaChildHuman);
            SetHuman(1, sunyMilkHuman);
            // All three fairy portraits are set before this shared line so they appear together.
            SetText("【サニーミルク】【ルナチャイルド】【スターサファイア】\nお、覚えてろー！！");
            SetHuman(0, reimuHuman);
            SetText("【霊夢】\n今度からこういうのはよそでやりなさいな。");
            ClearHuman(1);
            ClearHuman(2);
            SetText("【霊夢】\n・・・というわけで、アリス。説明してもらおうじゃない。");
            SetHuman(1, aliceHuman);
            // Includes the player's name from SystemData.MyName.
            SetText("【アリス】\nそのことなんだけどね。この人は" + SystemData.MyName + "っていうんだけど、森で迷っていたのよ。");
            SetText("【アリス】\n・・・で、こういうのも貴女のところの仕事でしょ？");
            SetHuman(0, reimuHuman);
            SetText("【霊夢】\nそりゃあ、そういう人を外の世界に送り返す仕事もやってるけど・・・こんな状況じゃできるかどうか。" );
            SetHuman(1, aliceHuman);
            SetText("【アリス】\nさっきの戦いで指揮の才能があるのはわかったでしょ？役に立つと思うわ。");
            SetHuman(2, suicaHuman);
            SetText("【萃香】\nまさかとは思うけど、そいつを異変解決に連れてけとでもいうのかい？");
            SetHuman(0, marisaHuman);
            SetText("【魔理沙】\n・・・それもいいかもな。たしかにそいつになかなか才能があることはわかった。");
            SetHuman(1, reimuHuman);
            SetText("【霊夢】\nちょっと魔理沙、本気で言ってるの？");
            SetHuman(2, suicaHuman);
            SetText("【萃香】\nわたしも賛成だね。似たような事をやったことがあるからわかるけど、指示を出してくれる奴がいたほうが圧倒的に戦いやすい。");
            SetHuman(1, reimuHuman);
            SetText("【霊夢】\nまあこのまま神社に置いておいてもどうしようもないし、だったら使えるものは使った方がいいか・・・。");
            SetHuman(0, marisaHuman);
            SetText("【魔理沙】\n決まりだな。それじゃしばらくよろしく頼むぜ、" + SystemData.MyName + "！");
            SetHuman(1, aliceHuman);
            SetText("【アリス】\n大局観とかの類には縁がないけど、戦闘能力だけは異常に高い連中だから上手く使ってやってね。" );
            ClearHuman();
            while (UpdateTalking()) yield return null;
            EndTalking();
            // IsLivingDead is cleared before Rule.CheckAlive runs, so the check sees civilization
            // 1 with the flag already false.
            Main.Civilizations[1].IsLivingDead = false;
            Main.Civilizations[1].Rule.CheckAlive();
            // Keeps the script alive with no further actions.
            for (; ; ) yield return null;
        }

        /// <summary>
        /// Called when the scene ends; stage progress is saved first, then the story selection
        /// scene is added whatever the outcome.
        /// </summary>
        public override void OnVanish()
        {
            base.OnVanish();
            // Filled in by IsGameOver through the ref argument and only read when that call
            // returns true.
            int winner = 0;
            if(Main.IsGameOver(ref winner))
            {
                // Only a win for civilization 0's team marks the stage; a loss or an unfinished
                // game saves nothing.
                if(Main.Civilizations[0].team==winner)
                {
                    // Sets slot 2 of StageCleared and writes the save data straight away.
                    SaveData.StageCleared[2] = true;
                    SaveData.Save();
                }
            }
            Scene.SelectStory story = new Scene.SelectStory();
            Core.AddScene(story);
        }

        /// <summary>
        /// Stops the Story1 stream started during initialization before the base teardown.
        /// </summary>
        public override void OnDestruct()
        {
            ResourceSound.GetStreamSound("Story1").Stop();
            base.OnDestruct();
        }

    }
}
