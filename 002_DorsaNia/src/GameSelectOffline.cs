/*
 * Runs the game-setup screen for a match on one machine, with the shared GameSelectModel as the
 * only copy of the setup. Each command the base class builds is applied to the model at once
 * instead of being sent anywhere. The constructor loads saved settings, resets the model for
 * offline mode and seats the local player in slot 0. Starting builds and applies a go-to-battle
 * command. OnGoToBattle then saves the chosen options, draws the random seeds and copies the model
 * into ParamaterForInitializeGame for GameVSOffline to read.
 */
using System;
using umw;

namespace DorsaNia.Scene
{
    class GameSelectOffline : GameSelect
    {
        public GameSelectOffline()
        {
            SaveConfig.Load(); 
            GameSelectModel.Reset(GameMode.Offline);
            // The 1024-byte buffer receives one encoded add-player command, and size comes back by
            // reference as the number of bytes written, so only that prefix is applied.
            Byte[] buffers = new Byte[1024];
            int size = 0;
            //プレイヤー0は必ず自分になる
            GameSelectModel.CreateCommand_AddPlayer(SystemData.MyName, 0, buffers, ref size);
            GameSelectModel.ApplyCommand(buffers, size);
        }

        protected override Scene2D GetNextBattleID()
        {
            return new GameVSOffline();
        }

        protected override bool SendBuffer()
        {
            // There is no peer, so the command the base class left in m_temp_send_buffer is
            // applied locally, and the "send" always reports success.
            GameSelectModel.ApplyCommand(m_temp_send_buffer, m_temp_send_buffer_size);
            return true;
        }

        protected override void OnGoToBattle()
        {
            SaveConfig.Map = GameSelectModel.Map;
            SaveConfig.MapSize = GameSelectModel.MapSize;
            SaveConfig.Level = GameSelectModel.Level;
            SaveConfig.GameSpeed = GameSelectModel.GameSpeed;
            SaveConfig.Cheat = GameSelectModel.Cheat;
            SaveConfig.LimitTime = GameSelectModel.LimitTime;
            SaveConfig.Rule = GameSelectModel.Rule;
            SaveConfig.SaveReplay = GameSelectModel.SaveReplay;
            SaveConfig.Save();
            // Seeds are drawn after the settings are saved and are copied below into RandomSeed
            // and MapRandomSeed.
            GameSelectModel.SetRandomValues();   
   
            //  単一PCバージョン
            //プレイヤー数
            ParamaterForInitializeGame.Civ_DirectoryName.Clear();
            // These lists are filled with Add, so without clearing, entries from an earlier match
            // would stay ahead of this match's players.
            ParamaterForInitializeGame.PlayerTeamList.Clear();
            ParamaterForInitializeGame.PlayerNameList.Clear();

            for (int i = 0; i < GameSelectModel.PlayerMax; i++)
            {
                ParamaterForInitializeGame.Civ_DirectoryName.Add(SystemData.Civ_DirectoryBase[GameSelectModel.PlayerCiv[i]]);
                ParamaterForInitializeGame.PlayerNameList.Add(GameSelectModel.PlayerNames[i]);
                // Teams are stored one higher than in the model, so model team 0 becomes 1 here.
                ParamaterForInitializeGame.PlayerTeamList.Add(GameSelectModel.PlayerTeam[i] + 1);
            }

            ParamaterForInitializeGame.MapType = GameSelectModel.Map;
            ParamaterForInitializeGame.MapSize = GameSelectModel.MapSize;
            ParamaterForInitializeGame.GameLevel = (AILevel)GameSelectModel.Level;
            ParamaterForInitializeGame.Rule = GameSelectModel.Rule;
            ParamaterForInitializeGame.LimitTime =  GameSelectModel.LimitTime;
            ParamaterForInitializeGame.RandomSeed = GameSelectModel.RandomSeed;
            ParamaterForInitializeGame.MapRandomSeed = GameSelectModel.MapRandomSeed;

        }

       protected override void OnClickStart()
        {
            // The command is built and then applied straight away, because offline there is no
            // network round trip to deliver it.
            GameSelectModel.CreateCommand_GotoBattle(m_temp_send_buffer, ref m_temp_send_buffer_size);
            GameSelectModel.ApplyCommand(m_temp_send_buffer, m_temp_send_buffer_size);
        }

        protected override void OnClickCancel()
        {
            
        }


    }
}
