/*
 * Runs one scripted story stage as a pair of coroutines that the ScnGameStory base steps through.
 * GetInitializeMethod loads portraits and music and marks every civilization after the first to
 * keep fighting. GetUpdateMethod plays the opening dialogue, rings the player's start with 結界
 * buildings, and then checks the clock once per frame. Until the TenMinutes tick, enemy waves
 * spawn every HarfMinutes. At that tick SummonDolls adds a fifth-civilization army and the goal
 * switches to wiping out the enemy. Clearing every other side plays Conversation3 or
 * Conversation4, depending on the isConversed flag, and OnVanish records the clear.
 */
using IronPython.Hosting;
using IronPython.Runtime.Types;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using umw;
namespace DorsaNia.Game.Stories
{
    class Story08 : ScnGameStory
    {
        /// <summary>
        /// Counts ticks of Main.Time, which the update loop copies into time each frame. TenMinutes
        /// is ten times OneMinutes and HarfMinutes is half of it.
        /// </summary>
        const int OneMinutes = 1800;
        const int HarfMinutes = 900;
        const int TenMinutes = 18000;
        /// <summary>
        /// Portrait textures, filled in order by GetInitializeMethod and passed to SetHuman by the
        /// Conversation methods.
        /// </summary>
        private Texture 霊夢, 魔理沙, 萃香, アリス,小町;

        /// <summary>
        /// Yields after each load so that loading is spread over several frames.
        /// </summary>
        protected override IEnumerable GetInitializeMethod()
        {
            霊夢 = GraphicsManager.CreateTexture("Story/Human/reimu.png");
            yield return null;

            魔理沙 = GraphicsManager.CreateTexture("Story/Human/marisa.png");
            yield return null;

            萃香 = GraphicsManager.CreateTexture("Story/Human/suika.png");
            yield return null;

            アリス = GraphicsManager.CreateTexture("Story/Human/alice2.png");
            yield return null;

            小町 = GraphicsManager.CreateTexture("Story/Human/komachi.png");
            yield return null;

            ResourceSound.SetBGM("Kaeizuka");
            yield return null;
            // Raises player 0's cap by 190.
            Main.Civilizations[0].PlusMaxPop(200 - 10);
            // Enlarges the Range of every HomeCenter that does not belong to player 0.
            foreach (var 墓 in from a in Main.m_BuildingManager.GetBuildings(a => a.pnum != 0 && a.Category.type == BuildingType.HomeCenter)
                               select a)
            {
                墓.Range = 128;
            }
            // Skip(1) leaves out the player, so only civilizations 1 and up are set to keep
            // fighting. GetUpdateMethod clears these flags again once the game is decided.
            foreach (var c in from a in Main.Civilizations.Skip(1) select a)
            {
                c.AI.NeverGiveup = true;    //終局まで交戦状態を保つ
                c.IsLivingDead = true;     //続行するか
            }
            // Starts the Story2 stream. GetUpdateMethod fades it out after the opening talk, and
            // OnDestruct stops it.
            ResourceSound.GetStreamSound("Story2").FadeIn(2.0f, 1.0f);
            ResourceSound.GetStreamSound("Story2").Play(-1);
            System.GC.Collect();
        }

        /// <summary>
        /// Builds the stage from the unit/building CSV and the separate tile CSV.
        /// </summary>
        protected override Story CreateInitializeStoryParamater()
        {
            var story = new Story();
            story.LoadMap("Story/Story08.csv");
            story.LoadTiles("Story/Story08Map.csv");
            return story;
        }

        /// <summary>
        /// Opening dialogue, shown between StartTalking and EndTalking before the timer starts. The
        /// numbers passed to SetHuman pick a portrait slot from 0 to 2.
        /// </summary>
        private void Conversation1()
        {
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nようやく天界に着いたな。", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\nやけに酒臭いわね。宴会でもやっているのかしら。", true);
            SetHuman(0, 萃香, false);
            SetText("【萃香】\n・・・あの気が萃まっている。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nそうか？わたしにはいつもの天界にみえるぜ？", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\n確かに違うわね。わたしたちの周囲の気の密度が一段と濃くなっているわ。", true);

            SetHuman(2, 小町, false);
            SetText("【小町】\nふっふふふふ・・・", true);
            SetHuman(0, 萃香, false);
            SetText("【萃香】\nあー・・・すっかり酒気にやられてるねえ。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nこいつ出番これだけかよ。", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\n他にもいるわ。どうやらすっかり囲まれてしまったようね。", true);

            SetHuman(0, 萃香, false);
            SetText("【萃香】\nどうする？こんな急に気を動かしているんだ、操っている黒幕が近くにいてもおかしくはないけど。", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\n異変解決に来ているんだもの。黒幕を退治するに決まっているわ。", true);
            SetHuman(0, 萃香, false);
            SetText("【萃香】\n短時間でこれだけの気を集めてるんだ。恐らくこの状態もそんなに長くは続かないはず・・・。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nだとしたら、下手に暴れたりせずに機会をうかがうのもありだろうな。", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\nそうね。結界を張って守りを固めるわ。", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\n立て篭もってばかりだと後から敵が増えてきてつらくなると思うぜ。敵の少ないうちにできるだけ本拠叩いて減らしておくといいかもな。", true);
            ClearHuman(true);
        }

        /// <summary>
        /// Plays at the TenMinutes tick, just before SummonDolls.
        /// </summary>
        private void Conversation2()
        {
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nぐ・・・、もう駄目か？", true);
            SetText("【？？？】\nよかった、まだ生きていたようね。", true);
            SetHuman(1, アリス, false);
            SetText("【アリス】\n助けに来たわ。私が来たからにはもう大丈夫よ。", true);
            ClearHuman(true);
        }

        /// <summary>
        /// Victory dialogue used when isConversed is true, so the dolls have arrived.
        /// SystemData.MyName is spliced into the text.
        /// </summary>
        private void Conversation3()
        {
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\n・・・なんとかアリスのお蔭で凌げたわ。ありがとう。", true);
            SetHuman(2, アリス, false);
            SetText("【アリス】\n" + SystemData.MyName + "に死なれたくなかったから助けただけよ。", true);
            SetText("【アリス】\nじゃあ私は用事があるからこれで。", true);


            SetHuman(0, 萃香, false);
            SetText("【萃香】\nなんだ・・・？あんなに濃かった気が急に引いていく・・・？", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nあっちだ！あの辺一帯だけ、まだ気が異様に残ってる！", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\nあそこに黒幕がいるのね！さあ、覚悟しなさい！", true);
            ClearHuman(true);
        }

        /// <summary>
        /// Victory dialogue used when every enemy falls before the TenMinutes tick.
        /// </summary>
        private void Conversation4()
        {
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\n・・・なんとか凌げたみたいね。", true);

            SetHuman(0, 萃香, false);
            SetText("【萃香】\nなんだ・・・？あんなに濃かった気が急に引いていく・・・？", true);
            SetHuman(2, 魔理沙, false);
            SetText("【魔理沙】\nあっちだ！あの辺一帯だけ、まだ気が異様に残ってる！", true);
            SetHuman(1, 霊夢, false);
            SetText("【霊夢】\nあそこに黒幕がいるのね！さあ、覚悟しなさい！", true);
            ClearHuman(true);
            SetHuman(1, アリス, false);
            SetText("【アリス】\nあら・・・助けてあげようと思ったんだけど、必要なかったみたいね。", true);
            SetText("【アリス】\n強くなったわね、" + SystemData.MyName + "。", true);
            SetText("【アリス】\n会いたいところだけど、用事があるから行かないと。", true);
            ClearHuman(true);
        }
        /// <summary>
        /// Places 200 units on the edge of the 50×50 square from (0,0) to (49,49), walking
        /// clockwise: the top row, then the right column, the bottom row and the left column. Each
        /// corner appears twice, so two units land on it.
        /// </summary>
        private void SummonDolls()
        {
            var poss = new List<Tuple<int, int>>();
            poss.AddRange(Enumerable.Range(0, 50).Select(x => new Tuple<int, int>(x, 0)));
            poss.AddRange(Enumerable.Range(0, 50).Select(y => new Tuple<int, int>(49, y)));
            poss.AddRange(Enumerable.Range(0, 50).Select(x => new Tuple<int, int>(49 - x, 49)));
            poss.AddRange(Enumerable.Range(0, 50).Select(y => new Tuple<int, int>(0, 49 - y)));
            DorsaNia.Game.Main.UnitCategory table = null;
            // Pairs each position with its index so that the type can rotate every unit. Index 0
            // at (0,0) gets RedArmy, index 1 at (1,0) gets GreenArmy, and index 50 at (49,0) gets
            // BlueArmy, since 50 % 3 is 2.
            foreach (var apos in poss.Select((a, __) => new { Index = __, Value = a }))
            {
                switch (apos.Index % 3)
                {
                    case 0:
                        // First() throws if civilization 5 has no category with this HotKeyName.
                        table = Main.Civilizations[5].UnitCategories.Where(a => a.Value.HotKeyName == "RedArmy").Select(a => a.Value).First();
                        break;
                    case 1:
                        table = Main.Civilizations[5].UnitCategories.Where(a => a.Value.HotKeyName == "GreenArmy").Select(a => a.Value).First();
                        break;
                    case 2:
                        table = Main.Civilizations[5].UnitCategories.Where(a => a.Value.HotKeyName == "BlueArmy").Select(a => a.Value).First();
                        break;
                }
                // Units go to player 5, which the victory check in GetUpdateMethod leaves out.
                AddUnit(apos.Value.Item1, apos.Value.Item2, table, 5);
            }
        }
        /// <summary>
        /// Adds 結界 buildings for player 0 on three diamond-shaped rings centred on (24,23), with
        /// radii 13, 14 and 15.
        /// </summary>
        void 結界()
        {
            var poss = new List<Tuple<int, int>>();
            // Each group of four covers one ring's sides. Radius 13 runs from (24,10) to (12,22),
            // from (11,23) to (23,35), from (24,36) to (36,24), and from (37,23) to (25,11). That
            // gives 13 per side with no corner repeated, and 52 + 56 + 60 = 168 buildings in all.
            poss.AddRange(Enumerable.Range(0, 13).Select(a => new Tuple<int, int>(24 - a, 10 + a)));
            poss.AddRange(Enumerable.Range(0, 13).Select(a => new Tuple<int, int>(11 + a, 23 + a)));
            poss.AddRange(Enumerable.Range(0, 13).Select(a => new Tuple<int, int>(24 + a, 36 - a)));
            poss.AddRange(Enumerable.Range(0, 13).Select(a => new Tuple<int, int>(37 - a, 23 - a)));

            poss.AddRange(Enumerable.Range(0, 14).Select(a => new Tuple<int, int>(24 - a, 9 + a)));
            poss.AddRange(Enumerable.Range(0, 14).Select(a => new Tuple<int, int>(10 + a, 23 + a)));
            poss.AddRange(Enumerable.Range(0, 14).Select(a => new Tuple<int, int>(24 + a, 37 - a)));
            poss.AddRange(Enumerable.Range(0, 14).Select(a => new Tuple<int, int>(38 - a, 23 - a)));

            poss.AddRange(Enumerable.Range(0, 15).Select(a => new Tuple<int, int>(24 - a, 8 + a)));
            poss.AddRange(Enumerable.Range(0, 15).Select(a => new Tuple<int, int>(9 + a, 23 + a)));
            poss.AddRange(Enumerable.Range(0, 15).Select(a => new Tuple<int, int>(24 + a, 38 - a)));
            poss.AddRange(Enumerable.Range(0, 15).Select(a => new Tuple<int, int>(39 - a, 23 - a)));
            foreach (var pos in poss)
            {
                AddBuilding(pos.Item1, pos.Item2, 0, Main.Civilizations[0].BuildingCategories["結界"]);
            }
            CommonResource.StaticSounds.GetSound("CreatedBuilding").Play(false);
        }

        /// <summary>
        /// Called once per frame. Each yield return null hands control back until the next frame.
        /// </summary>
        protected override IEnumerable GetUpdateMethod()
        {
            StartTalking();
            Conversation1();
            while (UpdateTalking())
            {
                yield return null;
            }
            EndTalking();
            ResourceSound.GetStreamSound("Story2").FadeOut(2.0f);
            // Waits 30 frames while the story music fades out.
            for (int i = 0; i < 30; i++)
            {
                yield return null;
            }
            結界();
            SetAim("目的：あと10分生存");
            BuildingUnitPos = GetHomeCenter("Story/Story08Map.csv");
            ResourceSound.Battle_BGM.FadeIn(2.0f, 1.0f);
            ResourceSound.Battle_BGM.Play(-1);

            // spawnTime and waveCount are passed to AddRandomUnit. waveCount starts at -1 so that
            // the first tick, time 0, raises it to 0.
            uint spawnTime = 0;

            int waveCount = -1;
            bool isConversed = false;
            var random = new System.Random();
            yield return null;
            uint time = 0;
            while (true)
            {
                if (!isConversed)
                {
                    // time is cast to int before the divisions, and integer division rounds down.
                    // The remaining-minutes figure therefore drops only after a full minute of
                    // frames has passed.
                    SetAim(string.Format("目的：あと{0}分生存", 10 - (int)time / GameSetting.FPS / 60));
                }
                // Once the player is no longer Normal, the other sides lose their keep-fighting
                // flags and are re-checked. This repeats every frame while the player stays in
                // that state.
                if (Main.Civilizations[0].State != DorsaNia.Game.Main.Rule.State.Normal)
                {
                    foreach (var pl in Main.Civilizations.Skip(1))
                    {
                        pl.AI.NeverGiveup = false;  //終局まで交戦状態を保つ
                        pl.IsLivingDead = false;     //続行するか
                        pl.Rule.CheckAlive();       //続行状態の場合は、ここで強制的に再度確認する
                    }
                }

                // Counts only owners above 0 other than 5. The dolls never block the win, and they
                // do not need to be defeated.
                if (0 == Main.m_BuildingManager.Buildings.Where(a => 0 < a.pnum && a.pnum != 5).Count() &&
                    0 == Main.m_UnitManager.Units.Where(a => 0 < a.pnum && a.pnum != 5).Count())
                {
                    SetAim("");
                    // Keeps player 0 in play while the closing dialogue runs.
                    Main.Civilizations[0].IsLivingDead = true;
                    // Pauses 60 frames before the closing dialogue.
                    for (int i = 0; i < 60; i++)
                    {
                        yield return null;
                    }
                    StartTalking();
                    if (isConversed)
                    {
                        Conversation3();
                    }
                    else
                    {
                        Conversation4();
                    }
                    while (UpdateTalking())
                    {
                        yield return null;
                    }
                    EndTalking();

                    foreach (var pl in Main.Civilizations.Skip(1))
                    {
                        pl.IsLivingDead = false;
                        pl.Rule.CheckAlive();       //続行状態の場合は、ここで強制的に再度確認する
                    }
                    //updateのループを抜ける（ゲームオーバーにしたいので）
                    break;
                }
                // The check is an exact equality, so it fires only on a frame where Main.Time
                // reads exactly 18000.
                if (time == TenMinutes)
                {
                    StartTalking();
                    Conversation2();
                    while (UpdateTalking())
                    {
                        yield return null;
                    }
                    EndTalking();
                    SummonDolls();
                    SetAim("目的：敵勢力の殲滅");
                    isConversed = true;
                }
                // Waves stop for good once the dolls have been summoned.
                if (!isConversed)
                {
                    if (time % OneMinutes == 0)
                    {
                        waveCount++;
                    }

                    // Every 900 ticks each of players 1 through 7 gets AddRandomUnit. Trace: times
                    // 0 and 900 use spawnTime 0. At 1800 waveCount becomes 1; that spawn still
                    // uses 0, and spawnTime then becomes 1. At 2700 the spawn uses 1 and spawnTime
                    // becomes 2. At 3600 waveCount becomes 2, the spawn uses 2, and spawnTime
                    // becomes 4.
                    if (time % HarfMinutes == 0)
                    {
                        foreach (var i in Enumerable.Range(1, 7))
                        {
                            AddRandomUnit(random, i, spawnTime, waveCount);
                        }
                        spawnTime += (uint)waveCount;
                        // Replaces the generator after each wave.
                        random = new System.Random();
                    }
                }

                yield return null;
                // Read after the yield, so the first pass through the loop sees time 0 and both
                // modulo checks fire at once.
                time = (uint)Main.Time;
            }
            // Keeps the coroutine alive but idle after the win, so the base class always has a
            // frame to step.
            while (true)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Marks the stage cleared only when the game is over and player 0's team is the winner.
        /// The story-select scene is added either way.
        /// </summary>
        public override void OnVanish()
        {
            base.OnVanish();
            int winnerTeam = 0;
            if (Main.IsGameOver(ref winnerTeam) && Main.Civilizations[0].team == winnerTeam)
            {
                // Index 7 in StageCleared is the entry for this stage.
                SaveData.StageCleared[7] = true;
                SaveData.Save();
            }
            Core.AddScene(new DorsaNia.Scene.SelectStory());
        }

        public override void OnDestruct()
        {
            base.OnDestruct();

            // Stops the Story2 stream even though GetUpdateMethod has already faded it out.
            ResourceSound.GetStreamSound("Story2").Stop();
        }
    }
}
