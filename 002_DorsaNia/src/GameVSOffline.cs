/*
 * Runs a match on one machine, where input exchange is a loopback that returns each slot's own
 * message. When replay saving is on, it records the setup and every frame's human input to
 * ReplayData and writes them to a timestamped file when the match is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorsaNia.Game;

namespace DorsaNia.Scene
{
    class GameVSOffline : GameVS
    {
        protected override void OnStartInitialize()
        {
            if (GameSelectModel.SaveReplay)
            {
                ReplayData.Reset();
                ReplayData.SetUserCount(GameSelectModel.PlayerMax);
                ReplayData.SetPlayerNames(GameSelectModel.PlayerNames.Take(GameSelectModel.PlayerMax).ToArray());
                ReplayData.SetSelectData(GameSelectModel.Selialize(true));
            }

            // Speeds 0 to 4 map to 10, 20, 30, 45 and 60 FPS; any other value leaves DefaultFPS
            // unchanged.
            if (GameSelectModel.GameSpeed == 0) { Program.DefaultFPS =10; }
            if (GameSelectModel.GameSpeed == 1) { Program.DefaultFPS =20; }
            if (GameSelectModel.GameSpeed == 2) { Program.DefaultFPS =30; }
            if (GameSelectModel.GameSpeed == 3) { Program.DefaultFPS =45; }
            if (GameSelectModel.GameSpeed == 4) { Program.DefaultFPS =60; }
        }

        protected override void OnStartExit()
        {
            if (GameSelectModel.SaveReplay)
            {
                DateTime s = DateTime.Now;
                // The file name has the form replay/YYYY_MM_DD_hh_mm_ss.rpy, zero-padded, built
                // from the local time of exit.
                ReplayData.Save("replay/" + s.Year.ToString("0000") + "_" + s.Month.ToString("00") + "_" + s.Day.ToString("00") + "_" + s.Hour.ToString("00") + "_" + s.Minute.ToString("00") + "_" + s.Second.ToString("00") + ".rpy");
            }
        }

        protected override bool SendAndReceiveBuffer(byte[][] send_data, byte[][] received_data, int hash)
        {
            // While paused, the method returns before the loopback and the replay block, so no
            // frame is recorded.
            if (game.Main.IsPaused()) { return true; }
            for (int i = 0; i < send_data.Length; i++)
            {
                received_data[i] = send_data[i];
            }
            if (GameSelectModel.SaveReplay)
            {
                // Frame record: a 4-byte hash, then for each human slot a 4-byte slot index, a
                // 4-byte length and the message bytes. CPU slots are left out. One human with a
                // 10-byte message gives 4+4+4+10 = 22 bytes.
                List<byte[]> data = new List<byte[]>();
                data.Add(BitConverter.GetBytes(hash));
                for (int i = 0; i < received_data.Length; i++)
                {
                    if (GameSelectModel.PlayerIsHuman[i])
                    {
                        data.Add(BitConverter.GetBytes(i));
                        data.Add(BitConverter.GetBytes(received_data[i].Length));
                        data.Add(received_data[i]);
                    }
                }
                ReplayData.AddFrameData(CreateArray<byte>(data));
            }
            return true;
        }

        protected override ScnGameVS CreateScnVS(InitializeData data, int userNum)
        {
            return new ScnGameVSOffline(data, userNum);
        }
    }
}
