/*
 * Runs one match of the game. It builds every civilization, manager, the map and the rule hook
 * from either setup data or a story, then advances the world one tick per Update call. Each tick
 * first applies one UserMessage per player through UseMessage. UseMessage either hands the message
 * to a handler registered in executedMessages or walks a long chain of selection, placement,
 * targeting and button cases, driven by the player's selection, SNewBuilding and SelectAction.
 * After input, civilizations and managers update in a fixed order, team scores are summed, the
 * rule hook runs and the time limit may pick a winner, which IsGameOver reads from civilization
 * states and caches.
 */
namespace DorsaNia.Game.Main
{
    using DorsaNia;
    using DorsaNia.Game;
    using DorsaNia.Game.User;
    using DorsaNia.Scene;
    using Collision2D;
    using ConfigDLL;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using umw;

    /// <summary>
    /// Several handlers reach the message and order managers through this.G.Main rather than this,
    /// so they rely on the scene's Main being this object to affect the managers created in the
    /// Initialize methods.
    /// </summary>
    internal class GameMain
    {
        /// <summary>Civilization.SelectAction の値</summary>
        internal static class Action
        {
            public const int Convert = 1;    // 駐留させる建物を選ぶ
            public const int SpellCast = 2;  // スペルカードを使う方向を選ぶ
        }

        /// <summary>
        /// Per-tick rule hook run at the end of Update. It stays null in story games and for rules
        /// other than Normal and DefenceHomeCenter, which is why Update checks it for null before
        /// calling.
        /// </summary>
        private System.Action ruleEvent;
        /// <summary>
        /// Tick counter. Update increments it before anything else, so it is 0 only before the
        /// first tick (see IsStarted), and it is compared with LimitTime at the end of each tick.
        /// </summary>
        public int Time;
        public int Seed;
        /// <summary>
        /// Written only by Pause and Resume and read only by IsPaused; Update itself does not
        /// consult it.
        /// </summary>
        private bool paused;
        /// <summary>
        /// isGameOver and winner cache the first result found by IsGameOver(ref int). Nothing here
        /// clears them, so later calls return the same team even if civilization states change
        /// afterwards.
        /// </summary>
        private bool isGameOver;
        private int winner;
        public Civilization[] Civilizations;
        public Map map;
        public ActMap MapActor;
        public MessageManager messageManager;
        public MiniMap m_MiniMap;
        public BulletManager m_BulletManager;
        public UnitManager m_UnitManager;
        public BuildingManager m_BuildingManager;
        public ResourceManager resourceManager;
        public ObstacleManager obstacleManager;
        public OrderManager orderManager;
        /// <summary>
        /// Sound erase level and timer written by SetSound; the level only goes down when a short
        /// timer is given.
        /// </summary>
        internal int EraseSoundlevel;
        internal int EraseSoundtime;
        internal ScnGame G;

        /// <summary>
        /// Stores the scene and the drawn player, then registers message handlers.
        /// RegistExecutedMessages uses Dictionary.Add, so it must run once per instance, or the
        /// duplicate keys throw ArgumentException.
        /// </summary>
        public GameMain(ScnGame g, int drawnUserNumber)
        {
            this.G = g;
            this.drawnUserNumber = drawnUserNumber;
            this.RegistExecutedMessages();
        }

        public bool ChangeDrawnUserNumber(int value)
        {
            // Values at or above PlayerCount are rejected: nothing changes and the caller gets
            // false.
            if (value >= this.PlayerCount)
                return false;

            this.drawnUserNumber = value;
            // Cached map drawing and the shown state of every resource and obstacle depend on
            // which player is viewed, so they are reset before the next draw uses the new player's
            // sight.
            this.MapActor.ResetCache();
            foreach (Resource resource in this.resourceManager.Resources)
                resource.ResetShown();
            foreach (Obstacle obstacle in this.obstacleManager.Obstacles)
                obstacle.ResetShown();
            // Flags the new player's civilization so its minimap is redrawn.
            this.Civilizations[this.DrawnUserNumber].DoDrawsMinimapEmegency = true;
            return true;
        }

        /// <summary>
        /// Largest team number across civilizations, starting from 0. Team numbers are used
        /// 1-based, so TeamScore[team - 1] holds each team's sum and TeamScore has TeamMax slots.
        /// </summary>
        public int TeamMax { get; private set; }
        public int[] TeamScore { get; private set; }
        public int MapSize { get; private set; }
        /// <summary>
        /// Users taken from the scene at the end of setup. UpdateScreen reads every entry, and
        /// UseMessage checks whether an entry is a ComBase when a placement has no space.
        /// </summary>
        internal UserBase[] user;
        internal int PlayerCount;
        /// <summary>
        /// Index of the player whose view is drawn. Handlers play click and other sounds only when
        /// the acting player equals it, and ChangeDrawnUserNumber resets view caches when it
        /// changes.
        /// </summary>
        private int drawnUserNumber;
        /// <summary>
        /// Per-player screen positions, sized for eight entries. UpdateScreen fills XinAllScreen,
        /// YinAllScreen and XYinAllMap from each user, and UseMessage fills the ForReplay pair from
        /// each message, so more than eight users or players would index past the end.
        /// </summary>
        internal int[] XinAllScreen = new int[8];
        internal int[] YinAllScreen = new int[8];
        internal int[] XinAllScreenForReplay = new int[8];
        internal int[] YinAllScreenForReplay = new int[8];
        internal float[] XYinAllMap = new float[8];
        /// <summary>
        /// Tick count at which Update starts choosing a winner by points. Initialize overwrites it
        /// from the chosen time limit, while InitializeStory keeps this default.
        /// </summary>
        public int LimitTime = 1073741823;
        public int DrawnUserNumber => this.drawnUserNumber;

        public GameCalculator Calculator { get; private set; }

        /// <summary>
        /// Iterator: nothing runs until the caller enumerates it, and each yield return null hands
        /// control back so setup can be spread over several frames; the match is ready only after
        /// enumeration finishes. The parameter G shadows the field, so the managers below are built
        /// from the argument rather than from the scene given to the constructor.
        /// </summary>
        public IEnumerable Initialize(GameData data, ScnGame G)
        {
            this.MapSize = (int)data.MapSize;
            this.Seed = data.RandomSeed;
            this.PlayerCount = data.Civilizations.Length;
            this.Civilizations = new Civilization[data.Civilizations.Length];
            for (int i = 0; i < this.Civilizations.Length; i++)
            {
                // Each civilization gets its array index as player number, and its team comes from
                // PlayerTeam at the same index.
                this.Civilizations[i] = Civilization.CreateFromInitialize(i, data.Civilizations[i], this, G);
                this.Civilizations[i].team = data.PlayerTeam[i];
                // Example: teams 1, 2, 2 and 3 give TeamMax 3 and a three-slot TeamScore.
                this.TeamMax = Math.Max(this.TeamMax, this.Civilizations[i].team);
                yield return null;
            }
            this.TeamScore = new int[this.TeamMax];
            yield return null;
            this.m_BulletManager = new BulletManager(G);
            this.m_UnitManager = new UnitManager(G);
            this.m_BuildingManager = new BuildingManager(G.Main);
            this.resourceManager = new ResourceManager(G);
            this.obstacleManager = new ObstacleManager(G);
            this.orderManager = new OrderManager();
            // MessageManager takes the civilization array, so it is built only after every
            // civilization exists.
            this.messageManager = new MessageManager(this.Civilizations.Length, this, this.Civilizations);
            int index;
            // CheckTec runs for every civilization before any age catch-up, so each has its
            // technology state set up before research is forced.
            for (index = 0; index < this.Civilizations.Length; ++index)
                this.Civilizations[index].CheckTec(this);
            for (index = 0; index < this.Civilizations.Length; ++index)
            {
                // Raises each civilization to the starting age in the setup data at no cost: every
                // step runs one age research and then four passes of any available research.
                // Example: Age 1 with a target of 3 runs the loop twice, with eight free research
                // passes in all. A civilization already at or above the target is left alone.
                while (this.Civilizations[index].Age < data.Civilizations[index].Age)
                {
                    this.Civilizations[index].ExecuteAgeResearchWithoutResource(this);
                    for (int j = 0; j < 4; ++j)
                        this.Civilizations[index].ExecuteAvailableResearchWithoutResource(this);
                }
            }
            yield return null;
            for (index = 0; index < this.Civilizations.Length; ++index)
                this.Civilizations[index].SpellSet(this);
            for (index = 0; index < this.Civilizations.Length; ++index)
                this.Civilizations[index].mBEM = new ButtonEventManager(data.Civilizations[index], this.Civilizations[index], index);
            for (index = 0; index < this.Civilizations.Length; ++index)
            {
                // Starting stock overwrites RS after all research, in slot order Magic, Alc,
                // Faith, Point; the resource cheats in ReceiveInputedMessage add to the same four
                // slots.
                this.Civilizations[index].RS[0] = data.Civilizations[index].ResourceMagic;
                this.Civilizations[index].RS[1] = data.Civilizations[index].ResourceAlc;
                this.Civilizations[index].RS[2] = data.Civilizations[index].ResourceFaith;
                this.Civilizations[index].RS[3] = data.Civilizations[index].ResourcePoint;
            }
            MapGenerator generator = null;
            // Picks the generator by map type. A type missing from this chain leaves generator
            // null, and the Generate call below then throws NullReferenceException.
            if (data.MapType == GameSetting.MapType.MayoinoMori)
                generator = new MapGeneratorMnM();
            else if (data.MapType == GameSetting.MapType.MayoinoMori_Aki)
                generator = new MapGeneratorMnMA();
            else if (data.MapType == GameSetting.MapType.Chikurin)
                generator = new MapGeneratorChikurin();
            else if (data.MapType == GameSetting.MapType.Kohan)
                generator = new MapGeneratorKohan();
            else if (data.MapType == GameSetting.MapType.Yama)
                generator = new MapGeneratorYama();
            else if (data.MapType == GameSetting.MapType.Tenkai)
                generator = new MapGeneratorTenkai();
            else if (data.MapType == GameSetting.MapType.Akuukan)
                generator = new MapGeneratorAkuukan();
            else if (data.MapType == GameSetting.MapType.Town)
                generator = new MapGeneratorTown();
            yield return null;
            // FinalizeAddResource follows Generate directly, and ActMap is built only after the
            // map has been filled.
            this.map = new Map(this.MapSize);
            generator.Generate(this.map, data.RandomSeed, G);
            this.resourceManager.FinalizeAddResource();
            this.MapActor = new ActMap(this.map, G);
            yield return null;
            // The pathfinding grid has MapSize cells per side over MapSize * 32 world units, 32
            // units per cell. For MapSize 128 that is a 4096-unit square starting at the origin.
            ScnGame.Collision2DManager.SetPathfindingGrid(0.0f, 0.0f, (float) (this.MapSize * 32), this.MapSize);
            yield return null;
            this.m_MiniMap = new MiniMap(G);
            // AssignResourceGroup needs the generated map, and GameCalculator takes every manager
            // plus the map, so both must come after generation.
            this.resourceManager.AssignResourceGroup(this.map);
            this.Calculator = new GameCalculator(G, this.Civilizations, this.m_UnitManager, this.m_BuildingManager, this.resourceManager, this.m_BulletManager, this.map);
            for (int index2 = 0; index2 < this.Civilizations.Length; ++index2)
            {
                // Only civilizations with an AI get SetUP, and only once the calculator and map
                // exist.
                if (this.Civilizations[index2].AI != null)
                    this.Civilizations[index2].AI.SetUP();
            }
            // Limits are tick counts compared with Time at the end of Update. Nonlimit stores the
            // same value as the field default, and an unlisted value keeps whatever LimitTime
            // already holds.
            if (data.Time == DorsaNia.Game.LimitTime.Nonlimit)
                this.LimitTime = 1073741823;
            else if (data.Time == DorsaNia.Game.LimitTime.Time30)
                this.LimitTime = 54000;
            else if (data.Time == DorsaNia.Game.LimitTime.Time45)
                this.LimitTime = 81000;
            else if (data.Time == DorsaNia.Game.LimitTime.Time60)
                this.LimitTime = 108000;
            else if (data.Time == DorsaNia.Game.LimitTime.Time90)
                this.LimitTime = 162000;
            else if (data.Time == DorsaNia.Game.LimitTime.Time120)
                this.LimitTime = 216000;
            else if (data.Time == DorsaNia.Game.LimitTime.Time180)
                this.LimitTime = 324000;
            // The rule is installed after map generation, so DefenceHomeCenter can find each
            // civilization's home building among the generated buildings.
            this.InitializeRule(data.Rule);
            // Shown state for resources and obstacles is initialized here, after generation placed
            // them on the map.
            this.resourceManager.ShownInit();
            this.obstacleManager.ShownInit();
            this.user = G.m_Users;
            yield return null;
            // Each civilization's rule checks its alive state once the world is fully built.
            for (int index2 = 0; index2 < this.Civilizations.Length; ++index2)
                this.Civilizations[index2].Rule.CheckAlive();
        }

        /// <summary>
        /// Story variant of Initialize, also an iterator that must be enumerated to the end. It
        /// takes the map size and tiles from the story, never sets LimitTime, never installs a rule
        /// hook (ruleEvent stays null) and runs no CheckAlive at the end. Inside it, G means the
        /// field, since the parameter is g.
        /// </summary>
        public IEnumerable InitializeStory(ScnGame g, Story story)
        {
            // Only the row count is compared with the first row's length. An empty Tiles array
            // makes Tiles[0] throw IndexOutOfRangeException before this message is reached.
            if (story.Tiles.Length != story.Tiles[0].Length)
                throw new Exception("Story:マップサイズが正方形でない。");
            this.MapSize = story.Tiles.Length;
            this.Seed = story.RandomSeed;
            yield return null;
            this.PlayerCount = story.Civilizations.Length;
            this.Civilizations = new Civilization[story.Civilizations.Length];
            for (int index = 0; index < this.Civilizations.Length; ++index)
            {
                this.Civilizations[index] = Civilization.CreateFromInitialize(index, story.Civilizations[index], this, g);
                this.Civilizations[index].team = story.PlayerTeam[index];
                this.TeamMax = Math.Max(this.TeamMax, this.Civilizations[index].team);
                yield return null;
            }
            this.TeamScore = new int[this.TeamMax];
            this.m_BulletManager = new BulletManager(this.G);
            yield return null;
            this.m_UnitManager = new UnitManager(this.G);
            yield return null;
            this.m_BuildingManager = new BuildingManager(this.G.Main);
            yield return null;
            this.resourceManager = new ResourceManager(this.G);
            this.obstacleManager = new ObstacleManager(this.G);
            this.orderManager = new OrderManager();
            this.messageManager = new MessageManager(this.Civilizations.Length, this, this.Civilizations);
            int index1;
            for (index1 = 0; index1 < this.Civilizations.Length; ++index1)
                this.Civilizations[index1].CheckTec(this);
            for (index1 = 0; index1 < this.Civilizations.Length; ++index1)
            {
                // Same free age catch-up as in Initialize: one age research plus four
                // available-research passes per step, until the story's starting age is reached.
                while (this.Civilizations[index1].Age < story.Civilizations[index1].Age)
                {
                    this.Civilizations[index1].ExecuteAgeResearchWithoutResource(this);
                    for (int index2 = 0; index2 < 4; ++index2)
                        this.Civilizations[index1].ExecuteAvailableResearchWithoutResource(this);
                }
            }
            for (index1 = 0; index1 < this.Civilizations.Length; ++index1)
                this.Civilizations[index1].SpellSet(this);
            for (index1 = 0; index1 < this.Civilizations.Length; ++index1)
            {
                this.Civilizations[index1].mBEM = new ButtonEventManager(story.Civilizations[index1], this.Civilizations[index1], index1);
                yield return null;
            }
            for (index1 = 0; index1 < this.Civilizations.Length; ++index1)
            {
                this.Civilizations[index1].RS[0] = story.Civilizations[index1].ResourceMagic;
                this.Civilizations[index1].RS[1] = story.Civilizations[index1].ResourceAlc;
                this.Civilizations[index1].RS[2] = story.Civilizations[index1].ResourceFaith;
                this.Civilizations[index1].RS[3] = story.Civilizations[index1].ResourcePoint;
            }
            MapGenerator generator = null;
            if (story.MapType == GameSetting.MapType.MayoinoMori)
                generator = new MapGeneratorMnM();
            else if (story.MapType == GameSetting.MapType.MayoinoMori_Aki)
                generator = new MapGeneratorMnMA();
            else if (story.MapType == GameSetting.MapType.Chikurin)
                generator = new MapGeneratorChikurin();
            else if (story.MapType == GameSetting.MapType.Kohan)
                generator = new MapGeneratorKohan();
            else if (story.MapType == GameSetting.MapType.Yama)
                generator = new MapGeneratorYama();
            else if (story.MapType == GameSetting.MapType.Tenkai)
                generator = new MapGeneratorTenkai();
            else if (story.MapType == GameSetting.MapType.Akuukan)
                generator = new MapGeneratorAkuukan();
            else if (story.MapType == GameSetting.MapType.Town)
                generator = new MapGeneratorTown();
            yield return null;
            this.map = new Map(this.MapSize);
            yield return null;
            // Unlike Initialize, the generator receives the story tiles as well as the seed.
            generator.Generate(this.map, story.Tiles, story.RandomSeed, G);
            this.resourceManager.FinalizeAddResource();
            this.MapActor = new ActMap(this.map, G);
            yield return null;
            ScnGame.Collision2DManager.SetPathfindingGrid(0.0f, 0.0f, (float) (this.MapSize * 32), this.MapSize);
            this.m_MiniMap = new MiniMap(G);
            yield return null;
            this.resourceManager.AssignResourceGroup(this.map);
            this.Calculator = new GameCalculator(G, this.Civilizations, this.m_UnitManager, this.m_BuildingManager, this.resourceManager, this.m_BulletManager, this.map);
            for (int index2 = 0; index2 < this.Civilizations.Length; ++index2)
            {
                if (this.Civilizations[index2].AI != null)
                    this.Civilizations[index2].AI.SetUP();
            }
            this.resourceManager.ShownInit();
            this.obstacleManager.ShownInit();
            this.user = G.m_Users;
        }

        public bool IsPaused()
        {
            return this.paused;
        }

        /// <summary>
        /// True once Update has run at least once, because Update increments Time before anything
        /// else.
        /// </summary>
        public bool IsStarted()
        {
            return this.Time > 0;
        }

        /// <summary>
        /// Records, for every user, the screen position and a coarse map coordinate derived from
        /// it.
        /// </summary>
        public void UpdateScreen()
        {

            //リプレイ用の画面情報
            for (int i = 0; i < user.Length; i++)
            {
                XinAllScreen[i] = user[i].AllScreenX;
                YinAllScreen[i] = user[i].AllScreenY;

                float mapX = 0;
                float mapY = 0;
                // A point offset by (400, 700) from the user's screen position is converted to map
                // coordinates, then mapX + mapY is floored to a multiple of 8. Example: mapX 20.5
                // and mapY 33.2 sum to 53.7; 53.7 / 8 = 6.71, floored to 6, so XYinAllMap is 48.
                Utls.ScreenPostoMapPos(400 + XinAllScreen[i], 700 + YinAllScreen[i], out mapX, out mapY);
                XYinAllMap[i] = 8 * (float)Math.Floor((mapX + mapY) / 8);
            }

        }

        /// <summary>
        /// After the match ends, only the resource manager keeps updating through this call.
        /// </summary>
        public void UpdateAfterGameOver()
        {
            this.resourceManager.UpdateAfterGameOver(this.m_UnitManager, this.Civilizations);
        }

        /// <summary>
        /// One game tick. Time rises first, then every player's message is applied before any
        /// object moves, so all input for the tick sees the same world. Civilizations, map,
        /// bullets, units, buildings, resources and the calculator then update in that order, team
        /// scores are summed, the rule hook runs and the time limit is checked.
        /// </summary>
        public void Update(UserMessage[] messeages, UserBase[] user)
        {
            this.Time++;
            // messeages must hold one non-null entry per player up to PlayerCount. A missing entry
            // throws at once, leaving the earlier players' messages of this tick already applied.
            if (messeages == null)
                throw new Exception("messages is null.");
            for (int index = 0; index < this.PlayerCount; ++index)
            {
                if (messeages[index] == null)
                    throw new Exception("messages[" + index.ToString() + "] is null.");
                // With a debugger attached the original exception surfaces where it happened.
                // Otherwise it is rethrown as a new exception whose text carries the message, the
                // inner exception and the tick.
                if (Debugger.IsAttached)
                    this.UseMessage(index, messeages[index]);
                else
                    try
                    {
                        this.UseMessage(index, messeages[index]);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Message error\nmessage = " + messeages[index].ToString() + "\nerror = " + ex.ToString() + "\nTime = " + this.Time.ToString());
                    }
            }

            for (int index = 0; index < this.PlayerCount; ++index)
            {
                // Each civilization is updated with the user at the same index, so user must be at
                // least PlayerCount long.
                this.Civilizations[index].Update(this.map, this.G.SceneUI, user[index]);
            }
            this.map.Update();
            this.m_BulletManager.Update(this.m_UnitManager, this.m_BuildingManager, this.Civilizations);
            this.m_UnitManager.Update(this);
            this.m_BuildingManager.Update(this, this.Civilizations);
            this.resourceManager.Update(this.m_UnitManager, this.Civilizations);
            this.Calculator.UpdateUnits();
            this.Calculator.BulletUpdate();
            // TeamScore is cleared and summed fresh each tick; a team's entry is the total Score
            // of its civilizations.
            for (int index = 0; index < this.TeamScore.Length; ++index)
                this.TeamScore[index] = 0;
            foreach (Civilization civilization in this.Civilizations)
                this.TeamScore[civilization.team - 1] += civilization.Score;
            if (this.ruleEvent != null)
                this.ruleEvent();
            // Once Time reaches LimitTime, the point winner is chosen again on every later tick,
            // not just once.
            if (this.Time < this.LimitTime)
                return;
            this.SetWinnerUsingPoints();
        }

        public void Pause()
        {
            this.paused = true;
        }

        public void Resume()
        {
            this.paused = false;
        }

        /// <summary>
        /// Normal installs an empty hook; DefenceHomeCenter installs one that defeats a
        /// civilization once its home building is gone; any other rule returns without setting
        /// ruleEvent.
        /// </summary>
        private void InitializeRule(DorsaNia.Game.Rule rule)
        {
            if (rule == DorsaNia.Game.Rule.Normal)
            {
                this.ruleEvent = () => {};
            }
            else
            {
                if (rule != DorsaNia.Game.Rule.DefenceHomeCenter)
                    return;
                Dictionary<Civilization, Building> targets = new Dictionary<Civilization, Building>();
                foreach (Civilization civ in this.Civilizations)
                {
                    Civilization civilization = civ;
                    // The home building is found by HotKeyName "HomeCenter" among buildings owned
                    // by this civilization. Only the first match is kept, and a civilization with
                    // none is absent from targets and can never be defeated by this rule.
                    Building[] buildings = this.m_BuildingManager.GetBuildings(b => b.pnum == civilization.pnum && b.Category.HotKeyName == "HomeCenter");
                    if (buildings.Length > 0)
                        targets.Add(civ, buildings[0]);
                }
                // The hook captures the targets found now, so a home building built later is never
                // tracked; only the building found at setup counts.
                this.ruleEvent = () =>
                {
                    foreach (KeyValuePair<Civilization, Building> keyValuePair in targets)
                    {
                        // Only civilizations still in Normal state are checked, so the defeat
                        // message, sight opening and change to Death happen once per civilization.
                        if (keyValuePair.Key.State == Rule.State.Normal && !keyValuePair.Value.Alives())
                        {
                            this.messageManager.AddMessage(keyValuePair.Key.pnum, keyValuePair.Key.PlayerNameAndTeam + "は敗北しました。", 1, false, null);
                            this.map.OpenSights(keyValuePair.Key.pnum, keyValuePair.Key.team);
                            keyValuePair.Key.State = Rule.State.Death;
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Keeps the highest pending level: a lower level replaces the current one only when etime
        /// is 1 or less, while the timer always takes etime. Example: with level 3 pending,
        /// SetSound(2, 10) keeps 3 and sets time 10; SetSound(2, 1) sets level 2.
        /// </summary>
        internal void SetSound(int level, int etime)
        {
            if (this.EraseSoundlevel < level || etime <= 1)
                this.EraseSoundlevel = level;
            this.EraseSoundtime = etime;
        }

        /// <summary>
        /// Marks every civilization of the best-scoring team as Win, which IsGameOver then picks up
        /// on its next call.
        /// </summary>
        private void SetWinnerUsingPoints()
        {
            int[] teamScores = new int[this.TeamMax];
            foreach (Civilization civilization in this.Civilizations)
                teamScores[civilization.team - 1] += civilization.Score;
            // Starts from score 0 with a strict greater-than, so a team needs a positive score and
            // ties go to the lowest team number. Example: scores 30, 50, 50 for teams 1 to 3 give
            // team 2. If no team is above 0, bestTeamIndex stays -1 and no civilization in a team
            // numbered 1 or higher changes.
            int bestTeamIndex = -1;
            int bestScore = 0;
            for (int index = 0; index < teamScores.Length; ++index)
            {
                if (teamScores[index] > bestScore)
                {
                    bestScore = teamScores[index];
                    bestTeamIndex = index;
                }
            }
            foreach (Civilization civilization in this.Civilizations)
            {
                if (civilization.team == bestTeamIndex + 1)
                    civilization.State = Rule.State.Win;
            }
        }

        /// <summary>
        /// Wraps the ref overload and, once the game is over, reports the winner and every
        /// civilization's score to the match client; this repeats on every call after the end.
        /// </summary>
        public bool IsGameOver()
        {
            int winner = 0;
            if (this.IsGameOver(ref winner))
            {
                // winner_team is 0-based: the cached 1-based team number minus one.
                NetMatchingClient.Match.Instance.winner_team = this.winner - 1;

                foreach (Civilization civilization in this.Civilizations)
                {
                    NetMatchingClient.Match.Instance.setScore(civilization.pnum, civilization.Score);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the cached result if one was found before. Otherwise a null civilization means
        /// setup has not finished, so nothing is decided yet, and a civilization in Win state
        /// decides first, in array order.
        /// </summary>
        public bool IsGameOver(ref int winner)
        {
            if (this.isGameOver)
            {
                winner = this.winner;
                return true;
            }
            foreach (Civilization civilization in this.Civilizations)
            {
                if (civilization == null)
                    return false;
            }
            foreach (Civilization civilization in this.Civilizations)
            {
                if (civilization != null && civilization.State == Rule.State.Win)
                {
                    this.isGameOver = true;
                    winner = civilization.team;
                    this.winner = winner;
                    return true;
                }
            }
            // Team numbers 1 to TeamMax are then tried in order; a team wins as soon as no
            // civilization of any other team is still Normal. Example: teams 1 and 2, with both
            // team 2 players in Death or GiveUp, give winner 1. The candidate team's own states
            // are not counted.
            for (int index = 1; index <= this.TeamMax; ++index)
            {
                int othersAlive = 0;
                foreach (Civilization civilization in this.Civilizations)
                {
                    if (civilization != null && civilization.team != index && civilization.State == Rule.State.Normal)
                        ++othersAlive;
                }
                if (othersAlive == 0)
                {
                    this.isGameOver = true;
                    winner = index;
                    this.winner = winner;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Message types handled by a fixed delegate. UseMessage tries this table before its own
        /// chain of cases, so a type registered here never reaches that chain.
        /// </summary>
        private Dictionary<UserMessage.MessageType, Action<UserMessage, int>> executedMessages = new Dictionary<UserMessage.MessageType, Action<UserMessage, int>>();

        private void RegistExecutedMessages()
        {
            // None is registered as a no-op, although UseMessage already returns for None before
            // the lookup.
            this.executedMessages.Add(UserMessage.MessageType.None, (m, n) => { });
            this.executedMessages.Add(UserMessage.MessageType.AddNumberedUnits, this.AddNumberedUnits);
            this.executedMessages.Add(UserMessage.MessageType.AddNumberedBuildings, this.AddNumberedBuildings);
            this.executedMessages.Add(UserMessage.MessageType.SendMessage, this.ReceiveInputedMessage);
            this.executedMessages.Add(UserMessage.MessageType.OutUnit, this.OutUnitsWhoStationInTheBuilding);
            this.executedMessages.Add(UserMessage.MessageType.SelectStartWallPosition, this.SelectStartWallPosition);
            this.executedMessages.Add(UserMessage.MessageType.Flare, this.Flare);
            this.executedMessages.Add(UserMessage.MessageType.GiveUp, this.GiveUp);

        }

        /// <summary>
        /// Returns false when the type has no handler, which tells UseMessage to go on with its
        /// built-in cases.
        /// </summary>
        private bool ExecuteMessage(UserMessage message, int civNum)
        {
            if (this.executedMessages.ContainsKey(message.Type))
            {
                this.executedMessages[message.Type](message, civNum);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the whole selection plus any building placement and pending target action for
        /// player n.
        /// </summary>
        public void CancelAll(int n)
        {
            this.CancelUnit(n);
            this.CancelBuilding(n);
            this.CancelResource(n);
            this.Civilizations[n].SNewBuilding = null;
            this.Civilizations[n].SelectAction = -1;
        }

        /// <summary>
        /// Nulls every slot rather than only the first SUnitCount, so later checks of SUnit[0] see
        /// an empty selection.
        /// </summary>
        public void CancelUnit(int n)
        {
            for (int index = 0; index < this.Civilizations[n].SUnit.Length; ++index)
                this.Civilizations[n].SUnit[index] = null;
            this.Civilizations[n].SUnitCount = 0;
        }

        public void CancelBuilding(int n)
        {
            this.Civilizations[n].SelectedBuildings.Clear();
        }

        public void CancelResource(int n)
        {
            this.Civilizations[n].SResource = null;
        }

        /// <summary>
        /// Handles the Cancel message: drops the pending action and stops the selected units, which
        /// in StopUnits also clears building placement.
        /// </summary>
        private void Cancel(int n)
        {
            this.Civilizations[n].SelectAction = -1;
            this.StopUnits(this.Civilizations[n]);
        }

        /// <summary>
        /// Clears the target marker, resets the click timer, hides the gather marker and drops any
        /// pending action; order handlers call it before setting a new TargetObj.
        /// </summary>
        public void ResetTargetMarker(int n)
        {
            this.Civilizations[n].TargetObj = null;
            this.Civilizations[n].ClickTime = 0;
            this.Civilizations[n].gather.enable = false;
            this.Civilizations[n].SelectAction = -1;
        }

        /// <summary>
        /// Same reset as ResetTargetMarker, plus clearing the building's own unit and building
        /// targets before a new target is given.
        /// </summary>
        public void targetResetBuild(int n, Building b)
        {
            b.Targetb = null;
            b.Targetu = null;
            this.Civilizations[n].TargetObj = null;
            this.Civilizations[n].ClickTime = 0;
            this.Civilizations[n].gather.enable = false;
            this.Civilizations[n].SelectAction = -1;
        }

        /// <summary>
        /// Returns a building's rally point to none, using -1 for unset coordinates, and resets
        /// UnitSpace to the category size; the target handlers then write the new point.
        /// </summary>
        public void GatherReset(int n, Building b)
        {
            b.GatherPoint = false;
            b.Gathero = null;
            b.GatherX = -1f;
            b.GatherY = -1f;
            b.UnitSpace = (byte)b.Category.Size;
        }

        /// <summary>
        /// Moves the player's selected controllable units to (TX, TY) as one group. reset_relay is
        /// passed through to UnitArray: AddPosition passes false, SelectTargetPosition and
        /// SelectTargetUnit pass true.
        /// </summary>
        public void Move(int n, float TX, float TY, bool reset_relay)
        {
            int unitCount = 0;
            uint relayGroupID = this.m_UnitManager.CreateNewArrayID();
            // Each live controllable unit gets a staggered GetPathTime, the first 140, the next
            // 139 and so on, and unitCount ends as the number of such units.
            foreach (Unit target in this.Civilizations[n].SUnit.Where(a =>
            {
                if (a != null && a.Alives())
                    return a.IsControl;
                return false;
            }))
            {
                target.GetPathTime = 140 - unitCount;
                ++unitCount;
            }
            // The marker reset turns gather.enable off, so it is switched back on and pointed at
            // the destination afterwards.
            this.ResetTargetMarker(n);
            this.Civilizations[n].gather.enable = true;
            this.Civilizations[n].gather.PositionX = TX;
            this.Civilizations[n].gather.PositionY = TY;
            this.Civilizations[n].ClickTime = 0;
            this.Calculator.UnitArray(this.Civilizations[n].SUnit, unitCount, TX, TY, reset_relay, relayGroupID);
            if (n != this.DrawnUserNumber)
                return;
            CommonResource.StaticSounds.GetSound("PointPosition").Play(false);
        }

        /// <summary>
        /// buttonKind uses the same numbers as the ButtonEvents kind in ExecPushButtonMessage: 0
        /// study, 1 build, 2 make unit, 3 spell card, 30 repair. Every other kind counts as usable.
        /// </summary>
        public bool CanExecute(int playerIndex, int buttonKind, int buttonID)
        {
            switch (buttonKind)
            {
                case 0:
                    return this.CanStudy(playerIndex, buttonID);
                case 1:
                    return this.CanBuild(playerIndex, buttonID);
                case 2:
                    return this.CanMakeUnit(playerIndex, buttonID);
                case 3:
                    return this.CanUseSpellCard(playerIndex, buttonID);
                case 30:
                    return this.CanRepair(playerIndex);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Mirrors case 0 of ExecPushButtonMessage without spending anything.
        /// </summary>
        public bool CanStudy(int playerIndex, int buttonID)
        {
            Building sbuilding = this.Civilizations[playerIndex].SBuilding;
            // The selected building must exist, have DeathTime 0, be fully built and have no
            // research or production under way.
            if (sbuilding == null || sbuilding.DeathTime != 0 || sbuilding.madepercent < 100.0 || sbuilding.buttonorder != Building.ButtonOrder.None)
                return false;
            for (int index = 0; index < this.Civilizations[playerIndex].Technologys.Length; ++index)
            {
                // A technology matches by name with the button and must be affordable, unfinished
                // and not started. Starting research sets percent to a tiny positive value, so a
                // technology just started already fails the percent == 0 test here.
                if (this.Civilizations[playerIndex].Technologys[index].Name == this.Civilizations[playerIndex].mBEM.ButtonEvents[buttonID].Name && Utls.isCostEnough(this.Civilizations[playerIndex].RS, this.Civilizations[playerIndex].Technologys[index].mv.Cost) && (!this.Civilizations[playerIndex].Technologys[index].IsFinished && this.Civilizations[playerIndex].Technologys[index].percent == 0.0))
                    return true;
            }
            return false;
        }

        public bool CanBuild(int playerIndex, int buttonID)
        {
            // The first category whose Name equals the button's Category decides the answer; later
            // categories are not tried.
            foreach (KeyValuePair<string, BuildingCategory> buildingCategory in this.Civilizations[playerIndex].BuildingCategories)
            {
                if (buildingCategory.Value.Name == this.Civilizations[playerIndex].mBEM.ButtonEvents[buttonID].Category)
                {
                    // Blocked when a positive MAX count is reached or a rebuild penalty is still
                    // running; a MAX of 0 or less means no count limit. Example: MAX 2 with
                    // allcount 2 returns false.
                    if (buildingCategory.Value.GetKind().v.MAX > 0 && buildingCategory.Value.allcount >= buildingCategory.Value.GetKind().v.MAX || buildingCategory.Value.PenaltyFrame > 0)
                        return false;
                    // Also needs enough resources and a rank of 0 or more.
                    if (Utls.isCostEnough(this.Civilizations[playerIndex].RS, buildingCategory.Value.mv.Cost) && buildingCategory.Value.rank >= 0)
                        return true;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirrors case 2 of ExecPushButtonMessage: a building already making units still accepts
        /// more, but one that is researching does not.
        /// </summary>
        public bool CanMakeUnit(int playerIndex, int buttonID)
        {
            Building sbuilding = this.Civilizations[playerIndex].SBuilding;
            if (sbuilding == null || sbuilding.DeathTime != 0 || (sbuilding.madepercent < 100.0 || sbuilding.buttonorder == Building.ButtonOrder.Studying))
                return false;
            foreach (KeyValuePair<string, UnitCategory> unitCategory in this.Civilizations[playerIndex].UnitCategories)
            {
                UnitCategory unitCategory1 = unitCategory.Value;
                if (unitCategory1.Name == this.Civilizations[playerIndex].mBEM.ButtonEvents[buttonID].Category)
                {
                    // With uniques enabled, a unique category is refused while a live unit of it
                    // exists for this player or it already sits in this building's queue.
                    if (unitCategory1.Unique && GameSetting.EnableUnique)
                    {
                        foreach (Unit unit in this.m_UnitManager.Units)
                        {
                            if (unit.DeathTime <= 0 && unit.Category.Unique && unit.pnum == playerIndex && unit.Category == unitCategory1)
                                return false;
                        }
                        foreach (string str in sbuilding.makeID)
                        {
                            if (!(str == string.Empty) && this.Civilizations[playerIndex].UnitCategories.ContainsKey(str) && this.Civilizations[playerIndex].UnitCategories[str] == unitCategory1)
                                return false;
                        }
                    }
                    // The queue holds at most 15 entries. If this category fails, the loop goes on
                    // to any other category with the same name instead of returning.
                    if (Utls.isCostEnough(this.Civilizations[playerIndex].RS, unitCategory1.mv.Cost) && sbuilding.makeamount < 15 && unitCategory1.rank > -1)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first selected unit is checked: it must be alive, its spell name must equal the
        /// button's name, and Ability decides whether RS covers the cost.
        /// </summary>
        public bool CanUseSpellCard(int playerIndex, int buttonID)
        {
            if (this.Civilizations[playerIndex].SUnit[0] != null && this.Civilizations[playerIndex].SUnit[0].DeathTime == 0 && this.Civilizations[playerIndex].SUnit[0].Kind.spell.name == this.Civilizations[playerIndex].mBEM.ButtonEvents[buttonID].Name)
            {
                Ability spell = this.Civilizations[playerIndex].SUnit[0].Kind.spell;
                if (Ability.isCostEnough(spell, this.Civilizations[playerIndex].RS, spell.Cost))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Repair is offered only while StopRepairTime is 0; case 30 of ExecPushButtonMessage shows
        /// a notice when it is not.
        /// </summary>
        public bool CanRepair(int playerIndex)
        {
            Building sbuilding = this.Civilizations[playerIndex].SBuilding;
            if (sbuilding == null || sbuilding.DeathTime != 0)
                return false;
            return sbuilding.StopRepairTime == 0;
        }

        /// <summary>
        /// Control group assignment for units. Any building of civNum carrying this group number
        /// loses it first, so a number names either units or buildings, then each listed live unit
        /// gets the number.
        /// </summary>
        private void AddNumberedUnits(UserMessage message, int civNum)
        {
            if (message.Type != UserMessage.MessageType.AddNumberedUnits)
                throw new Exception();
            for (int index = 0; index < this.m_BuildingManager.Buildings.Count; ++index)
            {
                if ((int)this.m_BuildingManager.Buildings[index].GroupNum[civNum] == message.ButtonID)
                    this.m_BuildingManager.Buildings[index].GroupNum[civNum] = (byte)0;
            }
            foreach (int id in message.ID)
            {
                // The group slot written is the unit's own pnum, not civNum; -1 ids are padding
                // and are skipped. Units already in this group but not listed keep the number.
                if (id != -1 && this.m_UnitManager.Units[id].DeathTime == 0)
                    this.m_UnitManager.Units[id].GroupNum[this.m_UnitManager.Units[id].pnum] = (byte)message.ButtonID;
            }
        }

        /// <summary>
        /// Building counterpart of AddNumberedUnits: units of civNum holding the number lose it,
        /// then each listed alive building gets it in its owner's slot.
        /// </summary>
        private void AddNumberedBuildings(UserMessage message, int civNum)
        {
            if (message.Type != UserMessage.MessageType.AddNumberedBuildings)
                throw new Exception();
            foreach (Unit unit in this.m_UnitManager.Units)
            {
                if ((int)unit.GroupNum[civNum] == message.ButtonID)
                    unit.GroupNum[civNum] = (byte)0;
            }
            foreach (int id in message.ID)
            {
                if (id != -1 && this.m_BuildingManager.Buildings[id].Alives())
                    this.m_BuildingManager.Buildings[id].GroupNum[this.m_BuildingManager.Buildings[id].pnum] = (byte)message.ButtonID;
            }
        }

        /// <summary>
        /// Shows the sender's flare to every civilization that Utls.SameTeam pairs with the sender;
        /// the sound plays only when the drawn player is one of them.
        /// </summary>
        private void Flare(UserMessage message, int civNum)
        {
            for (int index = 0; index < this.Civilizations.Length; ++index)
            {
                if (Utls.SameTeam(civNum, this.Civilizations[index].pnum, this.Civilizations))
                {
                    if (this.Civilizations[index].pnum == this.DrawnUserNumber)
                        CommonResource.StaticSounds.GetSound("Flare").Play(false);
                    this.Civilizations[index].point.SetFlare(message.PositionX, message.PositionY, civNum, this);
                }
            }
        }

        /// <summary>
        /// Chat input. When the cheat setting is 1, an exact cheat phrase changes settings or the
        /// sender's civilization and is echoed as a kind 0 message, skipping the chat path; any
        /// other text falls through to normal chat.
        /// </summary>
        private void ReceiveInputedMessage(UserMessage message, int civNum)
        {
            if (GameSelectModel.Cheat == 1)
            {
                // The four resource phrases each add 10000 to one RS slot, indices 0 to 3, the
                // slots Initialize fills from Magic, Alc, Faith and Point.
                bool isCheat = true;
                if (message.Message == "the world")
                    GameSetting.WorkSpeed = 1;
                else if (message.Message == "luna clock")
                    GameSetting.WorkSpeed = Math.Max(10, GameSetting.WorkSpeed);
                else if (message.Message == "private square")
                    GameSetting.WorkSpeed = Math.Max(100, GameSetting.WorkSpeed);
                else if (message.Message == "little bug storm")
                    GameSetting.CreatingUnitSpeed = 100;
                else if (message.Message == "pandemonium")
                {
                    // Raises both the global population cap and the sender's own maximum.
                    GameSetting.MAXPOP = 999;
                    this.Civilizations[civNum].PlusMaxPop(999);
                }
                else if (message.Message == "pandemonium of the same oni")
                    GameSetting.EnableUnique = false;
                else if (message.Message == "tengu psychography")
                    this.map.OpenSights(civNum, this.Civilizations[civNum].team);
                else if (message.Message == "magic butterfly")
                    this.Civilizations[civNum].RS[0] += 10000;
                else if (message.Message == "the great galaxy of spiritus")
                    this.Civilizations[civNum].RS[1] += 10000;
                else if (message.Message == "mountain of faith")
                    this.Civilizations[civNum].RS[2] += 10000;
                else if (message.Message == "score desire eater")
                    this.Civilizations[civNum].RS[3] += 10000;
                else if (message.Message == "blood of asura")
                    GameSetting.BulletColorTime = 600;
                else if (message.Message == "next history")
                {
                    // Advances one age with the same free research step used at setup, only while
                    // Age is below 4.
                    if (this.Civilizations[civNum].Age < 4)
                    {
                        this.Civilizations[civNum].ExecuteAgeResearchWithoutResource(this);
                        for (int index = 0; index < 4; ++index)
                            this.Civilizations[civNum].ExecuteAvailableResearchWithoutResource(this);
                    }
                }
                else
                    isCheat = false;
                if (isCheat)
                {
                    this.G.Main.messageManager.AddMessage(civNum, this.Civilizations[civNum].PlayerNameAndTeam + " : " + message.Message, 0, true, message.Message);
                    return;
                }
            }
            if (message.Message.Length > 0 && (int) message.Message[0] == 59)
                this.G.Main.messageManager.AddMessage(civNum, this.Civilizations[civNum].PlayerNameAndTeam + " : " + message.Message, 2, true, message.Message);
            // The first character decides the kind passed to AddMessage: codes 42 and 65290 give
            // kind 1, anything else, including an empty message, kind 2.
            if (message.Message.Length > 0 && ((int) message.Message[0] == 42 || (int) message.Message[0] == 65290))
                this.G.Main.messageManager.AddMessage(civNum, this.Civilizations[civNum].PlayerNameAndTeam + " : " + message.Message, 1, true, message.Message);
            else
                this.G.Main.messageManager.AddMessage(civNum, this.Civilizations[civNum].PlayerNameAndTeam + " : " + message.Message, 2, true, message.Message);
        }

        /// <summary>
        /// Releases one stationed unit. TargetID names the building, which must belong to the
        /// sender, and ButtonID is the index into its slist.
        /// </summary>
        private void OutUnitsWhoStationInTheBuilding(UserMessage message, int civNum)
        {
            if (message.Type != UserMessage.MessageType.OutUnit)
                throw new Exception();
            Building building = this.m_BuildingManager.GetBuilding(message.TargetID);
            if (building == null || building.pnum != civNum)
                return;
            int buttonId = message.ButtonID;
            if (buttonId >= building.slist.Count || building.slist[buttonId] == null || !building.slist[buttonId].Alives())
                return;
            float pX = 0.0f;
            float pY = 0.0f;
            // Team is a bit flag built from the 1-based team number: team 1 gives 1, team 2 gives
            // 2, team 3 gives 4.
            Team team = (Team)(int)Math.Pow(2.0, (double)(this.Civilizations[civNum].team - 1));
            // If no exit position is found, the unit stays inside and no sound plays.
            if (!Utls.GetUnitGetOutPosition(building, ref pX, ref pY, building.slist[buttonId].Radius, building.UnitSpace, this.map, this.map.MapSize, team))
                return;
            if (civNum == this.drawnUserNumber)
                CommonResource.StaticSounds.GetSound("Click").Play(false);
            Event.StationRelease(building, buttonId, pX, pY, this.Civilizations);
        }

        /// <summary>
        /// Sets the wall start point only while a building is being placed; otherwise the message
        /// is ignored.
        /// </summary>
        private void SelectStartWallPosition(UserMessage message, int civNum)
        {
            if (message.Type != UserMessage.MessageType.SelectStartWallPosition)
                throw new Exception();
            BuildingCategory newBuilding = this.Civilizations[civNum].SNewBuilding;
            if (newBuilding == null)
                return;
            newBuilding.NewWallSet(message.PositionX, message.PositionY, this.map.MapSize, this.Civilizations[civNum]);
        }

        /// <summary>
        /// Only a Normal civilization can give up, so repeats do nothing; in story mode its sight
        /// is not opened.
        /// </summary>
        private void GiveUp(UserMessage message, int civNum)
        {
            if (this.Civilizations[civNum].State != Rule.State.Normal)
                return;
            this.G.Main.messageManager.AddMessage(civNum, this.Civilizations[civNum].PlayerNameAndTeam + "はゲームを放棄しました。", 1, false, (string)null);
            this.Civilizations[civNum].State = Rule.State.GiveUp;
            if (this.G.IsStoryMode)
                return;
            this.map.OpenSights(civNum, this.Civilizations[civNum].team);
        }

        /// <summary>
        /// Applies one player's message for a tick. It records the screen position, stops if the
        /// civilization is no longer Normal, moves the placement preview, tries registered
        /// handlers, then handles Cancel, group numbering, selection, placement confirmation, the
        /// pending SelectAction and finally target and button messages. Most cases return as soon
        /// as they act.
        /// </summary>
        public void UseMessage(int n, UserMessage message)
        {
            // Screen positions are recorded before any state check, so every player's view is
            // tracked even after defeat.
            this.XinAllScreenForReplay[n] = message.ScreenX;
            this.YinAllScreenForReplay[n] = message.ScreenY;

            // A civilization that has won, died or given up keeps no pending placement or action
            // and ignores every message.
            if (this.Civilizations[n].State != Rule.State.Normal)
            {
                this.Civilizations[n].SelectAction = -1;
                this.Civilizations[n].SNewBuilding = null;
                return;
            }
            if (message.Type == UserMessage.MessageType.None)
                return;
            // Every non-None message first moves the pending building to the message position,
            // before dispatch, so a placement confirmed later in this call uses that point.
            if (this.Civilizations[n].SNewBuilding != null)
                this.Civilizations[n].SNewBuilding.NewBuild(message.PositionX, message.PositionY, this.map.MapSize, this.map, n, false);
            if (this.ExecuteMessage(message, n))
                return;
            if (message.Type == UserMessage.MessageType.Cancel)
            {
                this.Cancel(n);
                return;
            }
            int index;
            // NumberingUnit and NumberingBuilding clear the group number from both units and
            // buildings of player n before assigning it, while the AddNumbered handlers clear only
            // the other kind.
            if (message.Type == UserMessage.MessageType.NumberingUnit)
            {
                foreach (Unit unit in this.m_UnitManager.Units)
                {
                    if ((int)unit.GroupNum[n] == message.ButtonID)
                        unit.GroupNum[n] = (byte)0;
                }
                for (index = 0; index < this.m_BuildingManager.Buildings.Count; ++index)
                {
                    if ((int)this.m_BuildingManager.Buildings[index].GroupNum[n] == message.ButtonID)
                        this.m_BuildingManager.Buildings[index].GroupNum[n] = (byte)0;
                }
                foreach (int id in message.ID)
                {
                    if (id != -1 && this.m_UnitManager.Units[id].DeathTime == 0)
                        this.m_UnitManager.Units[id].GroupNum[this.m_UnitManager.Units[id].pnum] = (byte)message.ButtonID;
                }
                return;
            }
            if (message.Type == UserMessage.MessageType.NumberingBuilding)
            {
                foreach (Unit unit in this.m_UnitManager.Units)
                {
                    if ((int)unit.GroupNum[n] == message.ButtonID)
                        unit.GroupNum[n] = (byte)0;
                }
                for (index = 0; index < this.m_BuildingManager.Buildings.Count; ++index)
                {
                    if ((int)this.m_BuildingManager.Buildings[index].GroupNum[n] == message.ButtonID)
                        this.m_BuildingManager.Buildings[index].GroupNum[n] = (byte)0;
                }
                foreach (int id in message.ID)
                {
                    if (id != -1 && this.m_BuildingManager.Buildings[id].DeathTime == 0)
                        this.m_BuildingManager.Buildings[id].GroupNum[this.m_BuildingManager.Buildings[id].pnum] = (byte)message.ButtonID;
                }
                return;
            }
            // Selection messages apply only when no building is being placed and no target action
            // is pending. Otherwise add and remove messages are dropped in the else branch, and
            // new-selection messages go on to placement or action handling.
            if (this.Civilizations[n].SNewBuilding == null && this.Civilizations[n].SelectAction <= 0)
            {
                if (message.Type == UserMessage.MessageType.SelectNewUnit)
                {
                    // Replaces the selection with at most 40 live units; -1 ids and dead units are
                    // skipped.
                    this.CancelAll(n);
                    int count = 0;
                    foreach (int id in message.ID)
                    {
                        if (id != -1 && this.m_UnitManager.Units[id].DeathTime == 0)
                        {
                            this.Civilizations[n].SUnit[count] = this.m_UnitManager.Units[id];
                            // Keeps a unique unit in slot 0 when one is selected: the new unit
                            // swaps with slot 0 if it is unique and slot 0 is not. Example: ids A
                            // then B with only B unique; A goes to slot 0, B to slot 1, then they
                            // swap so B is at 0 and A at 1. Spells and buttons read SUnit[0].
                            if (this.m_UnitManager.Units[id].Category.Unique && !this.Civilizations[n].SUnit[0].Category.Unique)
                            {
                                this.Civilizations[n].SUnit[count] = this.Civilizations[n].SUnit[0];
                                this.Civilizations[n].SUnit[0] = this.m_UnitManager.Units[id];
                            }
                            ++count;
                            this.Civilizations[n].SUnitCount = count;
                            if (count >= 40)
                                break;
                        }
                    }
                    return;
                }
                if (message.Type == UserMessage.MessageType.SelectNewBuilding)
                {
                    // Dead buildings are skipped without counting, and the list stops at 40.
                    this.CancelAll(n);
                    foreach (int id in message.ID)
                    {
                        if (id != -1)
                        {
                            if (this.m_BuildingManager.Buildings[id].Alives())
                                this.Civilizations[n].SelectedBuildings.Add(this.m_BuildingManager.Buildings[id]);
                            if (this.Civilizations[n].SelectedBuildings.Count >= 40)
                                return;
                        }
                    }
                    return;
                }
                if (message.Type == UserMessage.MessageType.SelectNewResource)
                {
                    this.CancelAll(n);
                    // Only the first id is used; -1 leaves the selection empty after CancelAll.
                    if (message.ID[0] == -1)
                        return;
                    if (this.resourceManager.Resources[message.ID[0]].Alives)
                        this.Civilizations[n].SResource = this.resourceManager.Resources[message.ID[0]];
                    return;
                }
                if (message.Type == UserMessage.MessageType.SelectAddUnit)
                {
                    // Adding is refused while another player's unit is selected, so a selection
                    // never mixes owners.
                    if (this.Civilizations[n].SUnit[0] != null && this.Civilizations[n].SUnit[0].pnum != n)
                        return;
                    this.CancelBuilding(n);
                    this.CancelResource(n);
                    foreach (int id in message.ID)
                    {
                        if (id != -1 && this.m_UnitManager.Units[id].Alives() && this.m_UnitManager.Units[id].pnum == n)
                        {
                            // Fills the first empty slot and sets SUnitCount to that slot plus
                            // one; meeting the same GameID first stops without a duplicate.
                            // Example: slots A, B, null and an add of C put C in slot 2 with count
                            // 3.
                            for (index = 0; index < this.Civilizations[n].SUnit.Length; ++index)
                            {
                                if (this.Civilizations[n].SUnit[index] == null)
                                {
                                    this.Civilizations[n].SUnit[index] = this.m_UnitManager.Units[id];
                                    this.Civilizations[n].SUnitCount = index + 1;
                                    break;
                                }
                                if (this.Civilizations[n].SUnit[index].GameID == this.m_UnitManager.Units[id].GameID)
                                    break;
                            }
                        }
                    }
                    return;
                }
                if (message.Type == UserMessage.MessageType.SelectRemoveUnit)
                {
                    this.CancelBuilding(n);
                    this.CancelResource(n);
                    // Removes only the first live listed unit, and only if it belongs to player n;
                    // a foreign unit ends the loop with nothing removed.
                    foreach (int id in message.ID)
                    {
                        if (id != -1 && this.m_UnitManager.Units[id].DeathTime == 0)
                        {
                            if (n != this.m_UnitManager.Units[id].pnum)
                                break;
                            Utls.RemovefromSelect(this.Civilizations, this.m_UnitManager.Units[id]);
                            return;
                        }
                    }
                    return;
                }
                if (message.Type == UserMessage.MessageType.SelectAddBuilding)
                {
                    // Refused when the selection is another player's or already holds 40; only the
                    // first alive owned building in the list is added.
                    if (this.Civilizations[n].SelectedBuildings.Count > 0 && this.Civilizations[n].SelectedBuildings[0].pnum != n)
                        return;
                    if (this.Civilizations[n].SelectedBuildings.Count >= 40)
                        return;
                    this.CancelUnit(n);
                    this.CancelResource(n);
                    foreach (int id in message.ID)
                    {
                        if (id != -1)
                        {
                            if (this.m_BuildingManager.Buildings[id].Alives() && this.m_BuildingManager.Buildings[id].pnum == n)
                            {
                                this.Civilizations[n].SelectedBuildings.Add(this.m_BuildingManager.Buildings[id]);
                                return;
                            }
                            if (this.Civilizations[n].SelectedBuildings.Count >= 40)
                                return;
                        }
                    }
                    return;
                }
                if (message.Type == UserMessage.MessageType.SelectRemoveBuilding)
                {
                    // Removes every occurrence of the first alive listed building from the
                    // selection.
                    this.CancelUnit(n);
                    this.CancelResource(n);
                    foreach (int id in message.ID)
                    {
                        if (id != -1 && this.m_BuildingManager.Buildings[id].Alives())
                        {
                            Building removed = this.m_BuildingManager.Buildings[id];
                            this.Civilizations[n].SelectedBuildings.RemoveAll(b => b == removed);
                            return;
                        }
                    }
                    return;
                }
            }
            else if (message.Type == UserMessage.MessageType.SelectAddUnit || message.Type == UserMessage.MessageType.SelectRemoveUnit || message.Type == UserMessage.MessageType.SelectAddBuilding || message.Type == UserMessage.MessageType.SelectRemoveBuilding)
            {
                return;
            }

            // Read before the ownership guard; the target cases below use it to decide whether
            // selected buildings also respond.
            Building selectedBuilding = this.Civilizations[n].SBuilding;
            // Orders are given past this point. If the selected building or first unit belongs to
            // another player, placement is dropped and only SelectNewPosition also clears the
            // selection.
            if ((selectedBuilding != null && selectedBuilding.pnum != n) || (this.Civilizations[n].SUnit[0] != null && this.Civilizations[n].SUnit[0].pnum != n))
            {
                this.Civilizations[n].SNewBuilding = null;
                if (message.Type == UserMessage.MessageType.SelectNewPosition)
                    this.CancelAll(n);
                return;
            }

            // A new-selection or new-position click while a building is pending confirms the
            // placement instead of changing the selection. A builder in SUnit[0] is needed;
            // without one nothing is built, and the pending building is dropped unless ButtonID is
            // 1.
            if (this.Civilizations[n].SNewBuilding != null && (message.Type == UserMessage.MessageType.SelectNewPosition || message.Type == UserMessage.MessageType.SelectNewBuilding || (message.Type == UserMessage.MessageType.SelectNewUnit || message.Type == UserMessage.MessageType.SelectNewResource)))
            {
                Civilization civilization = this.Civilizations[n];
                if (civilization.SUnit[0] != null)
                {
                    if (civilization.SNewBuilding.type != BuildingType.Wall)
                    {
                        // No free space: a computer player drops the pending building and stops
                        // its units, while a human keeps it pending.
                        if (!civilization.SNewBuilding.GetSpace)
                        {
                            if (user[n] is ComBase)
                                this.Cancel(n);
                            return;
                        }
                        if (civilization.SNewBuilding.GetKind().v.MAX > 0 && civilization.SNewBuilding.allcount >= civilization.SNewBuilding.GetKind().v.MAX)
                            return;
                        // Cost is paid up front, the building is added at the preview position
                        // with progress 0, and one OrderBuild is shared by all live selected
                        // units. ButtonID 1 appends it to their queues; any other value replaces
                        // their orders. Without enough resources nothing happens.
                        if (Utls.isCostEnough(civilization.RS, civilization.SNewBuilding.mv.Cost))
                        {
                            Utls.PayCost(civilization.RS, civilization.SNewBuilding.mv.Cost);
                            OrderBuild orderAdd = new OrderBuild(this.m_BuildingManager.AddBuilding(civilization.SNewBuilding.BX, civilization.SNewBuilding.BY, n, civilization.SNewBuilding, 0.0f));
                            this.G.Main.orderManager.AddOrder(orderAdd);
                            foreach (Unit unit in this.Civilizations[n].SUnit)
                            {
                                if (unit != null && unit.DeathTime == 0)
                                {
                                    this.ResetTargetMarker(n);
                                    if (message.ButtonID == 1)
                                        unit.AddOrder(orderAdd);
                                    else
                                        unit.SetNewOrder(orderAdd);
                                }
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("Player {0} StartCreateWall {1},{2}", (object)n, (object)message.PositionX, (object)message.PositionY);
                        // Walls: unless ButtonID is 1, the units' orders are cleared first. Each
                        // segment from NewWallCount that NewWallBuild accepts and that can still
                        // be paid for is added and queued to every live selected unit; segments
                        // are paid one by one, so running out partway keeps those already placed.
                        if (message.ButtonID != 1)
                        {
                            foreach (Unit unit in this.Civilizations[n].SUnit)
                            {
                                if (unit != null && unit.DeathTime == 0)
                                    unit.ClearOrder();
                            }
                        }
                        int wallCount = civilization.SNewBuilding.NewWallCount();
                        for (int index2 = 0; index2 < wallCount; ++index2)
                        {
                            if (civilization.SNewBuilding.NewWallBuild(message.PositionX, message.PositionY, this.map.MapSize, this.map, n, index2, false) && Utls.isCostEnough(this.Civilizations[n].RS, this.Civilizations[n].SNewBuilding.mv.Cost))
                            {
                                Utls.PayCost(this.Civilizations[n].RS, this.Civilizations[n].SNewBuilding.mv.Cost);
                                Building building = this.m_BuildingManager.AddBuilding(this.Civilizations[n].SNewBuilding.BX, this.Civilizations[n].SNewBuilding.BY, n, this.Civilizations[n].SNewBuilding, 0.0f);
                                OrderBuild orderBuild = new OrderBuild(building);
                                this.G.Main.orderManager.AddOrder(orderBuild);
                                foreach (Unit unit in this.Civilizations[n].SUnit)
                                {
                                    if (unit != null && unit.DeathTime == 0)
                                    {
                                        this.ResetTargetMarker(n);
                                        unit.AddOrder(orderBuild);
                                    }
                                }
                            }
                        }
                    }
                }
                // With ButtonID 1 the pending building stays set, so the next confirming message
                // places another one.
                this.Civilizations[n].wall = false;
                if (message.ButtonID != 1)
                    this.Civilizations[n].SNewBuilding = null;
                return;
            }
            else if (this.Civilizations[n].SNewBuilding != null && (message.Type == UserMessage.MessageType.SelectTargetPosition || message.Type == UserMessage.MessageType.SelectTargetBuilding || message.Type == UserMessage.MessageType.SelectTargetResource || message.Type == UserMessage.MessageType.SelectTargetUnit))
            {
                // Any target message while a building is pending cancels the placement and does
                // nothing else.
                this.Civilizations[n].SNewBuilding = null;
                return;
            }
            else if (message.Type == UserMessage.MessageType.SelectStation && this.Civilizations[n].SelectAction == -1 && (this.Civilizations[n].SNewBuilding == null && this.Civilizations[n].SUnit[0] != null) && this.Civilizations[n].SUnit[0].pnum == n)
                this.Civilizations[n].SelectAction = 1;

            // SelectAction 1 is Action.Convert (pick a building to station in) and 2 is
            // Action.SpellCast (pick a spell target).
            if (this.Civilizations[n].SelectAction >= 0)
            {
                if (this.Civilizations[n].SelectAction == 1)
                {
                    if (message.Type == UserMessage.MessageType.SelectNewBuilding || message.Type == UserMessage.MessageType.SelectTargetBuilding)
                    {
                        // The building comes from ID[0] and must be finished, alive and have an
                        // slist. Only units with the same owner as that building get the order,
                        // and the pending action clears only if one of them did.
                        if (this.Civilizations[n].SUnit[0] == null || this.m_BuildingManager.Buildings[message.ID[0]].madepercent < 100.0 || (this.m_BuildingManager.Buildings[message.ID[0]].slist == null || this.m_BuildingManager.Buildings[message.ID[0]].DeathTime != 0))
                            return;
                        OrderStation order = new OrderStation(this.m_BuildingManager.Buildings[message.ID[0]]);
                        this.G.Main.orderManager.AddOrder(order);
                        foreach (Unit unit in this.Civilizations[n].SUnit)
                        {
                            if (unit != null && unit.DeathTime == 0 && unit.pnum == this.m_BuildingManager.Buildings[message.ID[0]].pnum)
                            {
                                this.ResetTargetMarker(n);
                                if (message.IsShift)
                                    unit.AddOrder(order);
                                else
                                    unit.SetNewOrder(order);
                                this.Civilizations[n].TargetObj = this.m_BuildingManager.Buildings[message.ID[0]];
                                this.Civilizations[n].ClickTime = 0;
                                this.Civilizations[n].SelectAction = -1;
                            }
                        }
                        return;
                    }
                    if (message.Type == UserMessage.MessageType.SelectNewUnit || message.Type == UserMessage.MessageType.SelectTargetUnit || message.Type == UserMessage.MessageType.SelectStation)
                    {
                        CollisionObject[] result = null;
                        int numCollObjs = 0;
                        // The position is hit-tested with GameObj.AllMaskAttribute and the first
                        // Building among the hits is used; other hits are skipped.
                        ScnGame.Collision2DManager.GetHitPoint(message.PositionX, message.PositionY, ref GameObj.AllMaskAttribute, ref result, ref numCollObjs);
                        for (index = 0; index < numCollObjs; ++index)
                        {
                            if (result[index].UserData is Building)
                            {
                                Building building = (Building)result[index].UserData;
                                if (this.Civilizations[n].SUnit[0] != null)
                                {
                                    if (building.madepercent < 100.0 || building.DeathTime != 0)
                                        return;
                                    // An ID[0] of -1 also returns without an order, even when a
                                    // building was hit.
                                    if (message.ID[0] == -1)
                                        return;
                                    OrderStation order = new OrderStation(building);
                                    this.G.Main.orderManager.AddOrder(order);
                                    foreach (Unit unit in this.Civilizations[n].SUnit)
                                    {
                                        if (unit != null && unit.DeathTime == 0 && unit.pnum == building.pnum)
                                        {
                                            this.ResetTargetMarker(n);
                                            if (message.IsShift)
                                                unit.AddOrder(order);
                                            else
                                                unit.SetNewOrder(order);
                                            this.Civilizations[n].TargetObj = building;
                                            this.Civilizations[n].ClickTime = 0;
                                            this.Civilizations[n].SelectAction = -1;
                                        }
                                    }
                                }
                                return;
                            }
                        }
                        // No building under the point ends station mode.
                        this.Civilizations[n].SelectAction = -1;
                        return;
                    }
                    if (message.Type == UserMessage.MessageType.SelectTargetPosition || message.Type == UserMessage.MessageType.SelectTargetResource || message.Type == UserMessage.MessageType.SelectNewPosition || message.Type == UserMessage.MessageType.SelectNewResource)
                    {
                        this.Civilizations[n].SelectAction = -1;
                        return;
                    }
                }
                // Spell targeting: any position or target click aims the spell stored in SpellName
                // at the message position, and the pending action clears whether or not the spell
                // fired.
                if (this.Civilizations[n].SelectAction == 2 && (message.Type == UserMessage.MessageType.SelectNewUnit || message.Type == UserMessage.MessageType.SelectNewPosition || message.Type == UserMessage.MessageType.SelectNewBuilding || message.Type == UserMessage.MessageType.SelectNewResource || message.Type == UserMessage.MessageType.SelectTargetUnit || message.Type == UserMessage.MessageType.SelectTargetPosition || message.Type == UserMessage.MessageType.SelectTargetBuilding || message.Type == UserMessage.MessageType.SelectTargetResource))
                {
                    if (this.Civilizations[n].SUnit[0] != null)
                    {
                        Unit sUnit = this.Civilizations[n].SUnit[0];
                        // Fires only if the first unit is alive, its spell still has the name
                        // stored when targeting began, the spell is enabled, SpellTime has run out
                        // and resources cover the cost.
                        if (sUnit.DeathTime == 0 && sUnit.Category.GetKind().spell.name == this.Civilizations[n].SpellName && (sUnit.Category.GetKind().spell.enable && sUnit.SpellTime <= 0))
                        {
                            Ability spell = this.Civilizations[n].SUnit[0].Kind.spell;
                            if (Ability.isCostEnough(spell, this.Civilizations[n].RS, spell.Cost))
                            {
                                this.ResetTargetMarker(n);
                                // The caster's movement, orders and current action are cleared
                                // before paying, then it is turned to face the target point.
                                sUnit.ResetMove(true);
                                sUnit.ClearOrder();
                                sUnit.BeSettedNewOrder = false;
                                sUnit.SetOrder(Order.Type.None);
                                sUnit.action = DorsaNia.Game.Main.Action.Type.None;
                                Event.FrameReset(sUnit);
                                Ability.PayCost(spell, this.Civilizations[n].RS, spell.Cost);
                                sUnit.TargetX = message.PositionX;
                                sUnit.TargetY = message.PositionY;
                                spell.TargetX = message.PositionX;
                                spell.TargetY = message.PositionY;
                                sUnit.Direction = Utls.GetDir(sUnit.TargetX - sUnit.PositionX, sUnit.TargetY - sUnit.PositionY);
                                spell.StatusSet(this.Civilizations[n].SUnit[0], this.Civilizations[this.Civilizations[n].SUnit[0].pnum]);
                                spell.StartAbility();
                                spell.Init();
                                Unit unit = this.Civilizations[n].SUnit[0];
                                // The start sound plays only if IsPointInPlayerScreenRough reports
                                // the caster in the drawn player's view; the unit's own sound set
                                // is tried before the common one.
                                if (Utls.IsPointInPlayerScreenRough(unit.PositionX, unit.PositionY, unit.main, unit.main.DrawnUserNumber))
                                {
                                    StaticSound sound = StaticSoundContainer.GetSound("StartSpell", new StaticSoundContainer[2]
                                    {
                                        unit.Kind.SEContainer,
                                        CommonResource.StaticSounds
                                    });
                                    if (sound != null)
                                        sound.Play(false);
                                }
                            }
                        }
                    }
                    this.Civilizations[n].SelectAction = -1;
                    return;
                }
            }

            // A plain ground click with nothing else pending clears the selection.
            if (message.Type == UserMessage.MessageType.SelectNewPosition)
            {
                this.CancelAll(n);
                return;
            }
            // Appends a move for the player's own units: TrimPosition clamps the point onto the
            // map in place, and Move gets reset_relay false, unlike SelectTargetPosition.
            if (message.Type == UserMessage.MessageType.AddPosition)
            {
                if (!this.Civilizations[n].DidSelectMyUnits())
                    return;
                float TieX = message.PositionX;
                float TieY = message.PositionY;
                this.map.TrimPosition(ref TieX, ref TieY);
                this.Move(n, TieX, TieY, false);
                this.Civilizations[n].point.SetPoint(TieX, TieY, PointMessageType.Move, PointMessage.MTIME, this);
                return;
            }
            if (message.Type == UserMessage.MessageType.SelectTargetPosition)
            {
                float TieX = message.PositionX;
                float TieY = message.PositionY;
                this.map.TrimPosition(ref TieX, ref TieY);
                if (this.Civilizations[n].SUnit[0] != null)
                {
                    this.Move(n, TieX, TieY, true);
                    this.Civilizations[n].point.SetPoint(TieX, TieY, PointMessageType.Move, PointMessage.MTIME, this);
                }
                // Selected own buildings take the clamped point as their rally point, and
                // GetUnitSpaceNum is run for it.
                if (selectedBuilding != null)
                {
                    foreach (Building building in this.Civilizations[n].SelectedBuildings)
                    {
                        if (building != null && building.Alives() && building.pnum == n)
                        {
                            this.GatherReset(n, building);
                            building.GatherX = TieX;
                            building.GatherY = TieY;
                            building.GatherPoint = true;
                            Utls.GetUnitSpaceNum(building, TieX, TieY, 7f);
                        }
                    }
                    if (n == this.DrawnUserNumber)
                        CommonResource.StaticSounds.GetSound("PointPosition").Play(false);
                }
            }
            else if (message.Type == UserMessage.MessageType.SelectTargetUnit)
            {
                // A dead target unit makes both units and buildings ignore the message.
                if (this.m_UnitManager.Units[message.ID[0]].DeathTime != 0)
                    return;
                if (this.Civilizations[n].DidSelectUnits())
                {
                    // Own units facing a unit of another team get one shared attack order, queued
                    // with Shift and replacing orders otherwise; a same-team target becomes a move
                    // to the clicked point.
                    if (this.Civilizations[n].SUnit[0].pnum == this.Civilizations[n].pnum && !Utls.SameTeam(this.Civilizations[n].SUnit[0].pnum, this.m_UnitManager.Units[message.ID[0]].pnum, this.Civilizations))
                    {
                        OrderAttack order = new OrderAttack(this.m_UnitManager.Units[message.ID[0]]);
                        this.G.Main.orderManager.AddOrder(order);
                        foreach (Unit unit in this.Civilizations[n].SUnit)
                        {
                            if (unit != null && unit.DeathTime == 0 && unit.IsControl)
                            {
                                if (message.IsShift)
                                    unit.AddOrder(order);
                                else
                                    unit.SetNewOrder(order);
                            }
                        }
                        this.ResetTargetMarker(n);
                        this.Civilizations[n].TargetObj = this.m_UnitManager.Units[message.ID[0]];
                        this.Civilizations[n].ClickTime = 0;
                    }
                    else
                    {
                        float TieX = message.PositionX;
                        float TieY = message.PositionY;
                        this.map.TrimPosition(ref TieX, ref TieY);
                        this.Move(n, TieX, TieY, true);
                    }
                }
                if (selectedBuilding != null)
                {
                    // A selected building told to target an enemy unit attacks it itself; a
                    // friendly unit makes the clicked point its rally point instead.
                    if (!Utls.SameTeam(selectedBuilding.pnum, this.m_UnitManager.Units[message.ID[0]].pnum, this.Civilizations))
                    {
                        this.targetResetBuild(n, selectedBuilding);
                        Event.FrameReset(selectedBuilding);
                        selectedBuilding.Targetu = this.m_UnitManager.Units[message.ID[0]];
                        this.Civilizations[n].TargetObj = this.m_UnitManager.Units[message.ID[0]];
                        this.Civilizations[n].ClickTime = 0;
                    }
                    else
                    {
                        float gatherX = message.PositionX;
                        float gatherY = message.PositionY;
                        // The rally point is clamped to the square [0, MapSize * 32]; for MapSize
                        // 128, x = 5000 becomes 4096 and x = -3 becomes 0.
                        if (gatherX < 0.0)
                            gatherX = 0.0f;
                        if (gatherY < 0.0)
                            gatherY = 0.0f;
                        if (gatherX > (double)this.map.MapSize * 32.0)
                            gatherX = (float)this.map.MapSize * 32f;
                        if (gatherY > (double)this.map.MapSize * 32.0)
                            gatherY = (float)this.map.MapSize * 32f;
                        foreach (Building building in this.Civilizations[n].SelectedBuildings)
                        {
                            if (building != null && building.Alives() && building.pnum == n)
                            {
                                this.GatherReset(n, building);
                                building.GatherX = gatherX;
                                building.GatherY = gatherY;
                                building.GatherPoint = true;
                                Utls.GetUnitSpaceNum(building, gatherX, gatherY, 7f);
                            }
                        }
                    }
                }
            }
            else if (message.Type == UserMessage.MessageType.SelectTargetBuilding)
            {
                if (!this.m_BuildingManager.Buildings[message.ID[0]].Alives())
                    return;
                if (this.Civilizations[n].SUnit[0] != null)
                {
                    // The order depends on the target: a finished building of player n itself gets
                    // OrderStation, any other same-team building, including an unfinished own one,
                    // gets OrderBuild, and anything else gets OrderAttack.
                    Building building = this.m_BuildingManager.Buildings[message.ID[0]];
                    if (this.Civilizations[n].SUnit[0].pnum != n)
                        throw new Exception("敵ユニットを選択しています");
                    Order order = null;
                    if (Utls.SameTeam(n, building.pnum, this.Civilizations))
                    {
                        if (building.IsCompleted() && building.pnum == n)
                            order = new OrderStation(building);
                        else
                            order = new OrderBuild(building);
                    }
                    else
                        order = new OrderAttack(building);
                    this.G.Main.orderManager.AddOrder(order);
                    foreach (Unit unit in this.Civilizations[n].SUnit)
                    {
                        if (unit != null && unit.DeathTime == 0)
                        {
                            this.ResetTargetMarker(n);
                            if (message.IsShift)
                                unit.AddOrder(order);
                            else
                                unit.SetNewOrder(order);
                            this.Civilizations[n].TargetObj = building;
                            this.Civilizations[n].ClickTime = 0;
                        }
                    }
                }
                else if (selectedBuilding != null)
                {
                    foreach (Building building in this.Civilizations[n].SelectedBuildings)
                    {
                        if (building != null && building.Alives() && building.pnum == n)
                        {
                            this.GatherReset(n, building);
                            // Each selected own building rallies to the target building unless it
                            // is the target itself, in which case its rally point is only cleared.
                            if (building != this.m_BuildingManager.Buildings[message.ID[0]])
                            {
                                building.Gathero = this.m_BuildingManager.Buildings[message.ID[0]];
                                building.GatherX = this.m_BuildingManager.Buildings[message.ID[0]].PositionX;
                                building.GatherY = this.m_BuildingManager.Buildings[message.ID[0]].PositionY;
                                Utls.GetUnitSpaceNum(building, building.GatherX, building.GatherY, 7f);
                                this.Civilizations[n].TargetObj = this.m_BuildingManager.Buildings[message.ID[0]];
                                this.Civilizations[n].ClickTime = 0;
                            }
                        }
                    }
                }
            }
            else if (message.Type == UserMessage.MessageType.SelectTargetResource)
            {
                if (this.Civilizations[n].SUnit[0] != null)
                {
                    // One gather order on the resource is shared by all live controllable selected
                    // units.
                    OrderGet order = new OrderGet(this.resourceManager.Resources[message.ID[0]]);
                    this.G.Main.orderManager.AddOrder(order);
                    foreach (Unit target in this.Civilizations[n].SUnit.Where(a =>
                    {
                        if (a != null && a.DeathTime == 0)
                            return a.IsControl;
                        return false;
                    }))
                    {
                        this.ResetTargetMarker(n);
                        if (message.IsShift)
                            target.AddOrder(order);
                        else
                            target.SetNewOrder(order);
                        this.Civilizations[n].TargetObj = this.resourceManager.Resources[message.ID[0]];
                        this.Civilizations[n].ClickTime = 0;
                    }
                }
                if (selectedBuilding != null)
                {
                    foreach (Building building in this.Civilizations[n].SelectedBuildings)
                    {
                        // Selected own buildings rally to the resource's position.
                        if (building != null && building.Alives() && building.pnum == n)
                        {
                            this.GatherReset(n, building);
                            building.Gathero = this.resourceManager.Resources[message.ID[0]];
                            building.GatherX = this.resourceManager.Resources[message.ID[0]].PositionX;
                            building.GatherY = this.resourceManager.Resources[message.ID[0]].PositionY;
                            Utls.GetUnitSpaceNum(building, building.GatherX, building.GatherY, 7f);
                            this.Civilizations[n].TargetObj = this.resourceManager.Resources[message.ID[0]];
                            this.Civilizations[n].ClickTime = 0;
                        }
                    }
                }
            }
            else if (message.Type == UserMessage.MessageType.SelectCPUTargetBuilding)
            {
                // Each live selected unit is reset and set straight to Move with Targetb on the
                // building, without creating an Order or an orderManager entry.
                if (this.m_BuildingManager.Buildings[message.ID[0]].DeathTime != 0)
                    return;
                if (this.Civilizations[n].SUnit[0] != null)
                {
                    foreach (Unit target in this.Civilizations[n].SUnit.Where(a =>
                    {
                        if (a != null)
                            return a.DeathTime == 0;
                        return false;
                    }))
                    {
                        this.ResetTargetMarker(n);
                        target.ResetMove(true);
                        target.ClearOrder();
                        target.BeSettedNewOrder = false;
                        target.SetOrder(Order.Type.None);
                        target.action = DorsaNia.Game.Main.Action.Type.Move;
                        Event.FrameReset(target);
                        target.Targetb = this.m_BuildingManager.Buildings[message.ID[0]];
                        this.Civilizations[n].TargetObj = this.m_BuildingManager.Buildings[message.ID[0]];
                        this.Civilizations[n].ClickTime = 0;
                    }
                }
            }
            else if (message.Type == UserMessage.MessageType.PushButton)
                this.ExecPushButtonMessage(n, message);
            else if (message.Type == UserMessage.MessageType.PushMiddleCancelButton)
            {
                // Cancel button on a selected building: drops pending action and placement, then
                // cancels research, one queued unit, or an unfinished building.
                this.Civilizations[n].SelectAction = -1;
                this.Civilizations[n].SNewBuilding = null;
                if (selectedBuilding == null)
                    return;
                if (selectedBuilding.DeathTime != 0)
                    return;
                if (selectedBuilding.madepercent >= 100.0)
                {
                    if (selectedBuilding.buttonorder == Building.ButtonOrder.Studying)
                    {
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        // Research is refunded through ReturnCost and its progress reset, so
                        // CanStudy sees percent 0 and the technology can be started again.
                        Utls.ReturnCost(this.Civilizations[selectedBuilding.pnum].RS, this.Civilizations[selectedBuilding.pnum].Technologys[selectedBuilding.newID].mv.Cost, 0.0f);
                        this.Civilizations[selectedBuilding.pnum].Technologys[selectedBuilding.newID].percent = 0.0f;
                        selectedBuilding.buttonorder = Building.ButtonOrder.None;
                        selectedBuilding.newID = -1;
                    }
                    if (selectedBuilding.buttonorder == Building.ButtonOrder.Making)
                    {
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        // ButtonID indexes the queue slot to cancel; slot 0 is the one in
                        // progress, so its progress is reset too.
                        if (selectedBuilding.makeID[message.ButtonID] != string.Empty)
                        {
                            Utls.ReturnCost(this.Civilizations[selectedBuilding.pnum].RS, this.Civilizations[selectedBuilding.pnum].UnitCategories[selectedBuilding.makeID[message.ButtonID]].mv.Cost, 0.0f);
                            if (message.ButtonID == 0)
                                selectedBuilding.unitpercent = 0.0f;
                            --selectedBuilding.makeamount;
                            if (selectedBuilding.makeamount == 0)
                            {
                                selectedBuilding.buttonorder = Building.ButtonOrder.None;
                                selectedBuilding.makeID[0] = string.Empty;
                            }
                            else
                            {
                                // Later entries shift down one slot and the old last slot is
                                // emptied. Example: queue A, B, C with makeamount 3 and ButtonID
                                // 1; B is refunded, makeamount becomes 2, C moves to slot 1 and
                                // slot 2 is set empty, giving A, C. Slots 0 to 14 are touched,
                                // matching the 15-entry cap.
                                for (index = message.ButtonID; index < 14; ++index)
                                    selectedBuilding.makeID[index] = selectedBuilding.makeID[index + 1];
                                selectedBuilding.makeID[selectedBuilding.makeamount] = string.Empty;
                            }
                        }
                    }
                }
                else
                {
                    if (n == this.drawnUserNumber)
                        CommonResource.StaticSounds.GetSound("Click").Play(false);
                    // An unfinished building is destroyed instead: HP 0 and a nonzero DeathTime,
                    // which the checks here treat as not alive.
                    selectedBuilding.DeathTime = 60;
                    selectedBuilding.HP = 0.0f;
                }
            }
        }

        /// <summary>
        /// Resolves the selected building and first unit, treating dead ones as null, and runs the
        /// button once. With no live unit, it repeats for later entries of SelectedBuildings from
        /// the second on, while they are alive and of the same Kind as the building, stopping at
        /// the first that is not.
        /// </summary>
        private void ExecPushButtonMessage(int n, UserMessage message)
        {
            Building building = this.Civilizations[n].SBuilding;
            if (building != null && !building.Alives())
                building = null;
            Unit unit = this.Civilizations[n].SUnit[0];
            if (unit != null && !unit.Alives())
                unit = null;
            this.ExecPushButtonMessage(n, unit, building, message);
            if (unit != null || building == null)
                return;
            for (int index = 1; index < this.Civilizations[n].SelectedBuildings.Count; ++index)
            {
                if (this.Civilizations[n].SelectedBuildings[index] == null || !this.Civilizations[n].SelectedBuildings[index].Alives() || this.Civilizations[n].SelectedBuildings[index].Kind != building.Kind)
                    break;
                this.ExecPushButtonMessage(n, unit, this.Civilizations[n].SelectedBuildings[index], message);
            }
        }

        /// <summary>
        /// Runs one button press against su and sb. CheckButton must confirm the button is
        /// currently offered; a positive ID[0] then repeats the action that many times, so 5 tries
        /// to queue five units. A return inside the switch ends all remaining repeats, while break
        /// ends only the current one.
        /// </summary>
        private void ExecPushButtonMessage(int n, Unit su, Building sb, UserMessage message)
        {
            int repeatCount = 1;
            if (!this.CheckButton(n, message, sb))
                return;
            if (message.ID[0] > 0)
                repeatCount = message.ID[0];
            for (int index = 0; index < repeatCount; ++index)
            {
                // Each repeat drops any pending target action and building placement before
                // acting.
                this.Civilizations[n].SelectAction = -1;
                this.Civilizations[n].SNewBuilding = null;
                // kind uses the same numbering as CanExecute.
                switch (this.Civilizations[n].mBEM.ButtonEvents[message.ButtonID].kind)
                {
                    case 0:
                        if (sb == null || sb.madepercent < 100.0 || sb.buttonorder != Building.ButtonOrder.None)
                            return;
                        for (int index1 = 0; index1 < this.Civilizations[n].Technologys.Length; ++index1)
                        {
                            if (this.Civilizations[n].Technologys[index1].Name != this.Civilizations[n].mBEM.ButtonEvents[message.ButtonID].Name)
                                continue;
                            // A name match without enough resources posts a notice and stops; an
                            // affordable one that is finished or started is skipped, so another
                            // technology of the same name can be tried.
                            if (!Utls.isCostEnough(this.Civilizations[n].RS, this.Civilizations[n].Technologys[index1].mv.Cost))
                            {
                                this.G.Main.messageManager.AddMessage(n, this.Civilizations[n].Technologys[index1].Name + "を研究するのにコストが足りません。", 0, false, (string)null);
                                return;
                            }
                            if (this.Civilizations[n].Technologys[index1].IsFinished || this.Civilizations[n].Technologys[index1].percent != 0.0)
                                continue;
                            if (n == this.drawnUserNumber)
                                CommonResource.StaticSounds.GetSound("Click").Play(false);
                            Utls.PayCost(this.Civilizations[n].RS, this.Civilizations[n].Technologys[index1].mv.Cost);
                            sb.buttonorder = Building.ButtonOrder.Studying;
                            sb.newID = index1;
                            // The tiny nonzero percent marks the technology as started at once, so
                            // CanStudy and this loop refuse it again before progress builds up.
                            this.Civilizations[n].Technologys[index1].percent += 1E-06f;
                            break;
                        }
                        break;
                    case 1:
                        foreach (KeyValuePair<string, BuildingCategory> buildingCategory in this.Civilizations[n].BuildingCategories)
                        {
                            if (buildingCategory.Value.Name != this.Civilizations[n].mBEM.ButtonEvents[message.ButtonID].Category)
                                continue;
                            // A reached MAX count ends the search silently, while a running
                            // penalty or missing resources post a notice with the reason.
                            if (buildingCategory.Value.GetKind().v.MAX > 0 && buildingCategory.Value.allcount >= buildingCategory.Value.GetKind().v.MAX)
                                break;
                            if (buildingCategory.Value.PenaltyFrame > 0)
                            {
                                // The wait shown is PenaltyFrame / Core.TargetFPS; for example 90
                                // and 30 give 3.
                                this.G.Main.messageManager.AddMessage(n, buildingCategory.Value.Name + "を建築するには" + (buildingCategory.Value.PenaltyFrame / Core.TargetFPS).ToString() + "秒待つ必要があります。", 0, false, (string)null);
                                return;
                            }
                            if (!Utls.isCostEnough(this.Civilizations[n].RS, buildingCategory.Value.mv.Cost))
                            {
                                this.G.Main.messageManager.AddMessage(n, buildingCategory.Value.Name + "を作成するのにコストが足りません。", 0, false, (string)null);
                                return;
                            }
                            if (buildingCategory.Value.rank >= 0)
                            {
                                if (n == this.drawnUserNumber)
                                    CommonResource.StaticSounds.GetSound("Click").Play(false);
                                // Choosing a building only starts placement: SNewBuilding is set
                                // and previewed at the press position with no map, and the cost is
                                // paid later when UseMessage confirms the spot.
                                this.Civilizations[n].SNewBuilding = buildingCategory.Value;
                                this.Civilizations[n].SNewBuilding.NewBuild(message.PositionX, message.PositionY, this.map.MapSize, (Map)null, n, false);
                                this.Civilizations[n].wall = false;
                            }
                            break;
                        }
                        break;
                    case 2:
                        if (sb == null || sb.madepercent < 100.0 || sb.buttonorder == Building.ButtonOrder.Studying)
                            return;
                        foreach (KeyValuePair<string, UnitCategory> unitCategory in this.Civilizations[n].UnitCategories)
                        {
                            UnitCategory unitCategory1 = unitCategory.Value;
                            if (unitCategory1.Name != this.Civilizations[n].mBEM.ButtonEvents[message.ButtonID].Category)
                                continue;
                            if (unitCategory1.Unique && GameSetting.EnableUnique)
                            {
                                foreach (Unit unit in this.m_UnitManager.Units)
                                {
                                    if (unit.DeathTime <= 0 && unit.Category.Unique && unit.pnum == n && unit.Category == unitCategory1)
                                    {
                                        this.G.Main.messageManager.AddMessage(n, unitCategory1.Name + "は既に最大存在数に達しています。", 0, false, (string)null);
                                        return;
                                    }
                                }
                                foreach (string str in sb.makeID)
                                {
                                    if (!(str == string.Empty) && this.Civilizations[n].UnitCategories.ContainsKey(str) && this.Civilizations[n].UnitCategories[str] == unitCategory1)
                                    {
                                        this.G.Main.messageManager.AddMessage(n, unitCategory1.Name + "は既にこの建物で生産中です。", 0, false, (string)null);
                                        return;
                                    }
                                }
                            }
                            if (!Utls.isCostEnough(this.Civilizations[n].RS, unitCategory1.mv.Cost))
                            {
                                this.G.Main.messageManager.AddMessage(n, unitCategory1.Name + "を作成するのにコストが足りません。", 0, false, (string)null);
                                return;
                            }
                            // A full queue of 15 or a rank of -1 or less skips to the next
                            // category instead of stopping.
                            if (sb.makeamount >= 15 || unitCategory1.rank <= -1)
                                continue;
                            if (n == this.drawnUserNumber)
                                CommonResource.StaticSounds.GetSound("Click").Play(false);
                            Utls.PayCost(this.Civilizations[n].RS, unitCategory1.mv.Cost);
                            sb.buttonorder = Building.ButtonOrder.Making;
                            // The category key, not its display name, goes into the next free
                            // queue slot; PushMiddleCancelButton looks it up by that key to
                            // refund.
                            sb.makeID[sb.makeamount] = unitCategory.Key;
                            ++sb.makeamount;
                            break;
                        }
                        break;
                    case 3:
                    {
                        if (this.Civilizations[n].SUnit[0] == null || this.Civilizations[n].SUnit[0].DeathTime != 0 || this.Civilizations[n].SUnit[0].Kind.spell.name != this.Civilizations[n].mBEM.ButtonEvents[message.ButtonID].Name)
                            break;
                        Ability spell = this.Civilizations[n].SUnit[0].Kind.spell;
                        if (!Ability.isCostEnough(spell, this.Civilizations[n].RS, spell.Cost))
                        {
                            this.G.Main.messageManager.AddMessage(n, this.Civilizations[n].SUnit[0].Category.GetKind().spell.name + "を使用するのにコストが足りません。", 0, false, (string)null);
                            return;
                        }
                        // Type 0 fires at once from the caster. Type 1 only enters SelectAction 2
                        // and stores SpellName, and the next target click in UseMessage fires and
                        // pays for it.
                        if (spell.type == 0)
                        {
                            if (n == this.drawnUserNumber)
                                CommonResource.StaticSounds.GetSound("Click").Play(false);
                            Ability.PayCost(spell, this.Civilizations[n].RS, spell.Cost);
                            spell.StatusSet(this.Civilizations[n].SUnit[0], this.Civilizations[this.Civilizations[n].SUnit[0].pnum]);
                            spell.StartAbility();
                            spell.Init();
                            Unit caster = this.Civilizations[n].SUnit[0];
                            if (Utls.IsPointInPlayerScreenRough(caster.PositionX, caster.PositionY, caster.main, caster.main.DrawnUserNumber))
                            {
                                StaticSound sound = StaticSoundContainer.GetSound("StartSpell", new StaticSoundContainer[2]
                                {
                                    caster.Kind.SEContainer,
                                    CommonResource.StaticSounds
                                });
                                if (sound != null)
                                    sound.Play(false);
                            }
                        }
                        if (spell.type == 1)
                        {
                            if (n == this.drawnUserNumber)
                                CommonResource.StaticSounds.GetSound("Click").Play(false);
                            this.Civilizations[n].SelectAction = 2;
                            this.Civilizations[n].SpellName = this.Civilizations[n].SUnit[0].Category.GetKind().spell.name;
                        }
                        break;
                    }
                    // These kinds do nothing here.
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 24:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                        break;
                    // Kills the selected building and the first selected unit, whichever are
                    // present.
                    case 10:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        if (sb != null)
                            sb.Die();
                        if (su == null)
                            break;
                        su.Die();
                        break;
                    case 11:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        this.StopUnits(this.Civilizations[n]);
                        break;
                    case 12:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        for (int index2 = 0; index2 < this.Civilizations[n].SUnit.Length; ++index2)
                        {
                            // Enters station mode if any selected unit is alive.
                            if (this.Civilizations[n].SUnit[index2] != null && this.Civilizations[n].SUnit[index2].DeathTime == 0)
                            {
                                this.Civilizations[n].SelectAction = 1;
                                break;
                            }
                        }
                        break;
                    case 13:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        float tPX = 0.0f;
                        float tPY = 0.0f;
                        if (sb == null || sb.DeathTime != 0 || sb.slist == null)
                            return;
                        // Releases stationed units from slot 0 for up to 40 tries, stopping once
                        // slot 0 is empty; a try with no free exit position releases nothing but
                        // still counts.
                        for (int index2 = 0; index2 < 40 && sb.slist[0] != null; ++index2)
                        {
                            if (Utls.GetUnitGetOutPosition(sb, ref tPX, ref tPY, sb.slist[0].Radius, sb.UnitSpace, this.map, this.map.MapSize, (Team)(int)Math.Pow(2.0, (double)(this.Civilizations[sb.pnum].team - 1))))
                                Event.StationRelease(sb, 0, tPX, tPY, this.Civilizations);
                        }
                        break;
                    // Kinds 21, 22, 23 and 25 set the command mode of every live selected unit
                    // whose category has Pattern[1] set; other units keep their mode.
                    case 21:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        foreach (Unit unit in this.Civilizations[n].SUnit)
                        {
                            if (unit != null && unit.DeathTime == 0 && unit.Category.Pattern[1])
                                unit.Command = CommandType.Normal;
                        }
                        break;
                    case 22:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        foreach (Unit unit in this.Civilizations[n].SUnit)
                        {
                            if (unit != null && unit.DeathTime == 0 && unit.Category.Pattern[1])
                                unit.Command = CommandType.Attack;
                        }
                        break;
                    case 23:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        foreach (Unit unit in this.Civilizations[n].SUnit)
                        {
                            if (unit != null && unit.DeathTime == 0 && unit.Category.Pattern[1])
                                unit.Command = CommandType.PositionFire;
                        }
                        break;
                    case 25:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        foreach (Unit unit in this.Civilizations[n].SUnit)
                        {
                            if (unit != null && unit.DeathTime == 0 && unit.Category.Pattern[1])
                                unit.Command = CommandType.OrderOnly;
                        }
                        break;
                    case 30:
                        // Repair starts only on a completed, living building; while StopRepairTime
                        // is nonzero the owner gets a notice instead.
                        if (sb == null || sb.DeathTime != 0 || !sb.IsCompleted())
                            return;
                        if (sb.StopRepairTime == 0)
                        {
                            if (n == this.drawnUserNumber)
                                CommonResource.StaticSounds.GetSound("Click").Play(false);
                            sb.repairing = true;
                            break;
                        }
                        else
                        {
                            this.messageManager.Notice(sb.pnum, "攻撃されています。修理できません。");
                            break;
                        }
                    // Stop repair; the click sound plays before the building is checked.
                    case 31:
                        if (n == this.drawnUserNumber)
                            CommonResource.StaticSounds.GetSound("Click").Play(false);
                        if (sb == null || sb.DeathTime != 0)
                            return;
                        sb.repairing = false;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Clears targets, orders, action, AI state and animation frame for each live selected
        /// unit; SNewBuilding is cleared only when at least one such unit exists.
        /// </summary>
        private void StopUnits(Civilization civ)
        {
            foreach (Unit unit in civ.SUnit)
            {
                if (unit != null && unit.DeathTime == 0)
                {
                    unit.Targetu = null;
                    unit.Targetb = null;
                    unit.Targetr = null;
                    unit.TargetrType = -1;
                    unit.SetOrder(Order.Type.None);
                    unit.ClearOrder();
                    unit.BeSettedNewOrder = false;
                    unit.action = DorsaNia.Game.Main.Action.Type.None;
                    unit.AIReset();
                    Event.FrameReset(unit);
                    civ.SNewBuilding = null;
                }
            }
        }

        /// <summary>
        /// Confirms the pressed button is among the buttons now offered to player n.
        /// ButtonState.getButton rebuilds the shared checkbs array for the given building, then a
        /// match by name, by hot key name, or by category with an own selection counts, each
        /// needing Number above -1.
        /// </summary>
        private bool CheckButton(int n, UserMessage message, Building sb)
        {
            int buttonInd = 0;
            ButtonState.getButton(this.G.m_Button.checkbs, n, this, sb);
            string buttonName = this.Civilizations[n].mBEM.ButtonEvents[message.ButtonID].Name;
            if (this.GetButtonIndex(this.G.m_Button.checkbs, n, buttonName, ref buttonInd) && this.G.m_Button.checkbs[buttonInd].Number > -1)
                return true;
            if (this.GetButtonIndexUsingHotKeyName(this.G.m_Button.checkbs, n, buttonName, ref buttonInd) && this.G.m_Button.checkbs[buttonInd].Number > -1)
                return true;
            string downCategory = this.Civilizations[n].mBEM.ButtonEvents[message.ButtonID].Category;
            // A button with no Category can only pass by name or hot key.
            if (downCategory == "")
                return false;
            if (this.Civilizations[n].SBuilding != null && this.Civilizations[n].SBuilding.pnum == n)
            {
                for (int index = 0; index < this.G.m_Button.checkbs.Length; ++index)
                {
                    if (this.G.m_Button.checkbs[index] != null && this.G.m_Button.checkbs[index].Category == downCategory && this.G.m_Button.checkbs[index].Number > -1)
                        return true;
                }
            }
            if (this.Civilizations[n].SUnit[0] != null && this.Civilizations[n].SUnit[0].pnum == n)
            {
                for (int index = 0; index < this.G.m_Button.checkbs.Length; ++index)
                {
                    if (this.G.m_Button.checkbs[index] != null && this.G.m_Button.checkbs[index].Category == downCategory && this.G.m_Button.checkbs[index].Number > -1)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first entry of bs whose Name equals buttonName, only for a selection owned by
        /// player n. A foreign selected building returns false at once; an own building with no
        /// match falls through to the first-unit check.
        /// </summary>
        public bool GetButtonIndex(ButtonState[] bs, int n, string buttonName, ref int buttonInd)
        {
            Civilization civilization = this.Civilizations[n];
            if (civilization.SBuilding != null)
            {
                if (civilization.SBuilding.pnum != n)
                    return false;
                for (int index = 0; index < bs.Length; ++index)
                {
                    if (bs[index] != null && bs[index].Name == buttonName)
                    {
                        buttonInd = index;
                        return true;
                    }
                }
            }
            if (civilization.SUnit[0] != null)
            {
                if (civilization.SUnit[0].pnum != n)
                    return false;
                for (int index = 0; index < bs.Length; ++index)
                {
                    if (bs[index] != null && bs[index].Name == buttonName)
                    {
                        buttonInd = index;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as GetButtonIndex but against HotKeyName; CheckButton passes the button's
        /// Name here as the key.
        /// </summary>
        public bool GetButtonIndexUsingHotKeyName(ButtonState[] bs, int n, string hotKeyName, ref int buttonInd)
        {
            Civilization civilization = this.Civilizations[n];
            if (civilization.SBuilding != null)
            {
                if (civilization.SBuilding.pnum != n)
                    return false;
                for (int index = 0; index < bs.Length; ++index)
                {
                    if (bs[index] != null && bs[index].HotKeyName == hotKeyName)
                    {
                        buttonInd = index;
                        return true;
                    }
                }
            }
            if (civilization.SUnit[0] != null)
            {
                if (civilization.SUnit[0].pnum != n)
                    return false;
                for (int index = 0; index < bs.Length; ++index)
                {
                    if (bs[index] != null && bs[index].HotKeyName == hotKeyName)
                    {
                        buttonInd = index;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
