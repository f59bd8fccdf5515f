/*
 * Runs one match as a scene that drives a ScnGameVS battle scene frame by frame, while subclasses
 * decide how player input is exchanged. OnStart builds an InitializeData from
 * ParamaterForInitializeGame and GameSelectModel, picks the local slot and adds the battle scene
 * to Core. Each update collects every slot's UserMessage, serializes them and passes them to
 * SendAndReceiveBuffer, then feeds the returned bytes back as that frame's messages; a failed
 * exchange disconnects. Leaving goes through EscapeGame, which pauses and ends the battle and sets
 * escape. This scene then waits for the battle scene to die before vanishing, and goes back to
 * Title only when EscapeSafely is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaNia.Game;
using umw;

namespace DorsaNia.Scene
{
    abstract class GameVS : Scene2D
    {
        protected ScnGameVS game;
        private InitializeData init_data;
        /// <summary>
        /// Holds one UserMessage per slot, created in OnStart and refilled from bytes each frame
        /// instead of being reallocated.
        /// </summary>
        private UserMessage[] received_messages;
        /// <summary>
        /// 終了処理が安全かどうか
        /// falseの場合はバトルが終了していない状態で抜けたという意味
        /// </summary>
        public bool EscapeSafely { get; private set; }
        /// <summary>
        /// Once set, OnUpdating only keeps the battle paused and OnUpdated only waits for the
        /// battle scene to die.
        /// </summary>
        bool escape = false;

        public GameVS()
        {
            EscapeSafely = true;
            GameSetting.Reset();
        }

        /// <summary>
        /// send_data[i] holds slot i's serialized message, and the implementation fills
        /// received_data[i] with the bytes to apply this frame. hash is the game state hash, and
        /// returning false makes OnUpdating disconnect.
        /// </summary>
        abstract protected bool SendAndReceiveBuffer(byte[][] send_data, byte[][] received_data, int hash);

        public override void OnStart()
        {
            // Subclass setup, such as replay recording and frame rate, runs before any battle data
            // is built.
            OnStartInitialize();
            // The player count comes from the civ directory list, and PlayerTeamList is indexed
            // with the same count, so it must be at least as long.
            int UserNumber = ParamaterForInitializeGame.Civ_DirectoryName.Count;
            received_messages = new UserMessage[UserNumber];
            for (int i = 0; i < UserNumber; i++)
            {
                received_messages[i] = new UserMessage();
            }

            int PlayerNumber = GetUserNumber();
            
            init_data = new InitializeData(ParamaterForInitializeGame.Civ_DirectoryName.Count);
            init_data.MainData.SetPlayerMax(ParamaterForInitializeGame.Civ_DirectoryName.Count);
            init_data.MainData.MapType = (GameSetting.MapType)ParamaterForInitializeGame.MapType;
            
            init_data.MainData.SetMapSize(ParamaterForInitializeGame.MapSize);

            for (int i = 0; i < ParamaterForInitializeGame.Civ_DirectoryName.Count; i++) 
            {
                init_data.MainData.Civilizations[i] = CivilizationData.CreateFromDirectoryName(
                    ParamaterForInitializeGame.Civ_DirectoryName[i],
                    ParamaterForInitializeGame.GameLevel);
                
                init_data.MainData.Civilizations[i].SetRule("Default/Default.py");
                init_data.MainData.PlayerTeam[i] = ParamaterForInitializeGame.PlayerTeamList[i];
            }

            // Background music is chosen from the local player's civ directory.
            ResourceSound.SetBGM(ParamaterForInitializeGame.Civ_DirectoryName[PlayerNumber]);

            init_data.MainData.Rule = (Rule)ParamaterForInitializeGame.Rule;
            init_data.MainData.Time = (LimitTime)ParamaterForInitializeGame.LimitTime;
            init_data.MainData.RandomSeed              = ParamaterForInitializeGame.RandomSeed;
            init_data.MainData.MapRandomSeed           = ParamaterForInitializeGame.MapRandomSeed;
            
            //名前リスト
            for (int i = 0; i < init_data.UsersData.Length; i++)
            {
                init_data.UsersData[i] = new Game.User.InitializeData();
                // Name slots beyond PlayerNameList keep a default InitializeData with no name set.
                if (i < ParamaterForInitializeGame.PlayerNameList.Count)
                {
                    init_data.UsersData[i].PlayerName = ParamaterForInitializeGame.PlayerNameList[i];
                }
            }

            //リプレイなので、全員人間
            if (this is GameVSReplay)
            {
                for (int i = 0; i < GameSelectModel.PlayerMax; i++)
                {
                    if (GameSelectModel.PlayerIsHuman[i])
                    {
                        // Unlike the live branch below, no slot is switched to local Human, so
                        // every human slot is driven only by the exchanged messages.
                        init_data.UsersData[i].Type = Game.User.UserType.HumanRemote;
                    }
                }
            }
            else
            {
                for (int i = 0; i < GameSelectModel.PlayerMax; i++)
                {
                    if (GameSelectModel.PlayerIsHuman[i])
                    {
                        init_data.UsersData[i].Type = Game.User.UserType.HumanRemote;
                    }
                }
                // This is set after the loop so it overrides HumanRemote for the local slot;
                // offline, it is slot 0.
                init_data.UsersData[PlayerNumber].Type = Game.User.UserType.Human;
            }
            // プレイヤー
            game = CreateScnVS(init_data, PlayerNumber);
            Core.AddScene(game);
        }

        public override void OnUpdating()
        {
            if (escape)
            {
                if (game != null && game.IsAlive && game.Main != null)
                {
                    game.Main.Pause();
                }
                return;
            }
            else
            {
                // While the battle is loading, nothing is exchanged and no frame advances.
                if (!game.NowLoading)
                {
                    game.UpdateUser();
                    UserMessage[] s_msg = game.GetMessages();
                    byte[][] send_data = new byte[s_msg.Length][];
                    byte[][] received_data = new byte[s_msg.Length][];
                    for (int i = 0; i < s_msg.Length; i++)
                    {
                        send_data[i] = s_msg[i].GetUserMessageBinary();
                    }
                    
                    if (!SendAndReceiveBuffer(send_data, received_data, game.GetHash()))
                    {

                        P2P.Disconnect();
                        return;
                    }

                    for (int i = 0; i < s_msg.Length; i++)
                    {
                        // received_data is read for every slot, so SendAndReceiveBuffer must fill
                        // each entry.
                        received_messages[i].SetUserMessageFromBinary(received_data[i]);
                    }
                    game.SetMessages(received_messages);
                }
            }
        }

        public override void OnUpdated()
        {
            if (escape)
            {
                if (!game.IsAlive)
                {
                    base.BeVanished();
                }
                return;
            }
            else
            {
                if (!IsConnected())
                {
                    Console.WriteLine("回線が切断されました！！！！！！");
                    // A disconnect after the game is over still counts as a safe exit; only a drop
                    // during play clears EscapeSafely.
                    if (!game.Main.IsGameOver())
                    {
                        EscapeSafely = false;//バトルが終了→ ランキング集計等でセーブしてあるので データが残ってしまう
                    }
                    EscapeGame();
                    return;
                }
                else if (Mouse.LeftState == MouseState.FirstPressed && !Game.User.UserBase.IsSafeMiniMapClick(Mouse.Position.X, Mouse.Position.Y) && game.TimeAfterGameOver > 60)
                {
                    // A manual exit needs a fresh left press outside the minimap and
                    // TimeAfterGameOver above 60.
                    EscapeGame();
                    return;
                }

                if (!game.IsAlive)
                {
                    //自然に終了
                    EscapeGame();
                }
            }
        }

        public override void OnVanish()
        {
            if (EscapeSafely)
            {
                Core.AddScene(new Title());
            }
            //回線切断などの場合は切断したゲームのダイアログが出るので
        }

        private void EscapeGame()
        {
            // The battle is paused before GameOver is called, and escape is set before OnStartExit
            // so later updates stop exchanging input.
            if (game != null && game.IsAlive)
            {
                if (game.Main != null)
                {
                    game.Main.Pause();
                }
                game.GameOver();
            }
            escape = true;
            OnStartExit();
        }

        virtual protected int GetUserNumber()
        {
            // Falls back to slot 0 when offline or when no human slot carries this client's id.
            int PlayerNumber = 0;
            if (P2P.IsConnected())
            {
                int my_id = P2P.Client.ID;
                
                for (int i = 0; i < GameSelectModel.PlayerMax; i++)
                {
                    if (GameSelectModel.PlayerIsHuman[i] && 
                        GameSelectModel.PlayerID[i] == my_id)
                    {
                        PlayerNumber = i;
                        break;
                    }
                }
            }
            else
            {
                PlayerNumber = 0;
            }
            return PlayerNumber;
        }

        virtual protected ScnGameVS CreateScnVS(InitializeData data, int userNum)
        {
            return new ScnGameVS(data, userNum);
        }

        virtual protected void OnStartInitialize() { }
        virtual protected void OnStartExit() { }
        virtual protected bool IsConnected() { return true; }

        /// <summary>
        /// Concatenates the inner arrays in order, for example {1,2} and {3} give {1,2,3}; the
        /// first pass sizes the result exactly.
        /// </summary>
        static public T[] CreateArray<T>(T[][] ArrayArray)
        {
            int size = 0;
            foreach(var array in ArrayArray){
                size += array.Length;
            }

            T[] ret = new T[size];
            int count = 0;
            foreach(var array in ArrayArray){
                foreach(var array_value in array){
                    ret[count] = array_value;
                    count ++;
                }
            }
            return ret;
        }

        static public T[] CreateArray<T>(List<T[]> ArrayList)
        {
            return CreateArray<T>(ArrayList.ToArray());
        }
    }
}
