/*
 * Runs a networked match in lockstep: each frame, this machine sends the input of the slots it
 * owns and parses the input of the other slots from peers' buffers. Each record carries a state
 * hash and a frame counter that must agree across all received records. Human slots with no
 * arriving record get an empty message, or a one-time GiveUp when OnRemoveClient has flagged that
 * player, while CPU slots use their locally generated message. A hash or frame mismatch, or a lost
 * connection, ends the exchange with false; a mismatch during play also opens a ScnDisconnect
 * scene. When replay saving is on, frames are recorded in the same layout as offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorsaNia.Game;
using umw;
using Client = brisarex.Network.MultiPlayer.Client;

namespace DorsaNia.Scene
{
    class GameVSOnline : GameVS
    {
        /// <summary>
        /// Goes out in every record and rises once per exchange; peers must be on the same count or
        /// the frames are treated as out of sync.
        /// </summary>
        int send_frame_count = 0;
        UserMessage emptyMessage = new UserMessage();
        /// <summary>
        /// Marks the slots whose input this machine sends: the human slots whose PlayerID equals
        /// this client's id. The eight entries cap the slots that can be sent.
        /// </summary>
        bool[] is_sent = new bool[8];
        List<byte> sentBufferCache = new List<byte>();
        /// <summary>
        /// Set by OnRemoveClient and consumed once in SendAndReceiveBuffer, which turns it into a
        /// single GiveUp message.
        /// </summary>
        private bool[] givesUp = new bool[8]; //降参者

        public GameVSOnline()
        {
            int sent_number = 0;
            for (int i = 0; i < givesUp.Length; i++){
                givesUp[i] = false;
            }
            for (int i = 0; i < is_sent.Length; i++) {
                is_sent[i] = false;
                if (GameSelectModel.PlayerMax > i) {
                    int client_id = P2P.Client.ID;
                    if (GameSelectModel.PlayerIsHuman[i] &&
                        GameSelectModel.PlayerID[i] == client_id) {
                        sent_number++;
                        is_sent[i] = true;
                    }
                }
            }

            if (P2P.Client != null)
            {
                P2P.Client.OnRemoveClient += OnRemoveClient;
                P2P.Client.OnDisconnect += OnDisconnect;
            }
        }

        public override void OnFirstSync()
        {
 	         base.OnFirstSync();
        }

        public override void OnDestruct()
        {
            base.OnDestruct();
            if (P2P.Client != null)
            {
                P2P.Client.OnRemoveClient -= OnRemoveClient;
                P2P.Client.OnDisconnect -= OnDisconnect;
            }
        }


        protected override void OnStartInitialize()
        {
            if (GameSelectModel.SaveReplay)
            {
                ReplayData.Reset();
                ReplayData.SetUserCount(GameSelectModel.PlayerMax);
                ReplayData.SetPlayerNames(GameSelectModel.PlayerNames.Take(GameSelectModel.PlayerMax).ToArray());
                ReplayData.SetSelectData(GameSelectModel.Selialize(true));
            }
            if (GameSelectModel.GameSpeed == 0) { Program.DefaultFPS = 10; }
            if (GameSelectModel.GameSpeed == 1) { Program.DefaultFPS = 20; }
            if (GameSelectModel.GameSpeed == 2) { Program.DefaultFPS = 30; }
            if (GameSelectModel.GameSpeed == 3) { Program.DefaultFPS = 45; }
            if (GameSelectModel.GameSpeed == 4) { Program.DefaultFPS = 60; }
        }
        protected override void OnStartExit()
        {
            P2P.Disconnect();
            if (GameSelectModel.SaveReplay)
            {
                DateTime s = DateTime.Now;
                ReplayData.Save("replay/" + s.Year.ToString("0000") + "_" + s.Month.ToString("00") + "_" + s.Day.ToString("00") + "_" + s.Hour.ToString("00") + "_" + s.Minute.ToString("00") + "_" + s.Second.ToString("00") + ".rpy");
            }
        }

        protected override bool SendAndReceiveBuffer(byte[][] send_data, byte[][] received_data, int hash)
        {
            // Each sent record has a 16-byte header (slot, hash, frame count, length, 4 bytes
            // each) followed by the message; records for several owned slots are concatenated.
            sentBufferCache.Clear();
            for (int i = 0; i < is_sent.Length; i++)
            {
                if (is_sent[i])
                {
                    sentBufferCache.AddRange(BitConverter.GetBytes(i));
                    sentBufferCache.AddRange(BitConverter.GetBytes(game.GetHash()));
                    sentBufferCache.AddRange(BitConverter.GetBytes(send_frame_count));
                    sentBufferCache.AddRange(BitConverter.GetBytes(send_data[i].Length));
                    sentBufferCache.AddRange(send_data[i]);
                }
            }
            send_frame_count++;

            P2P.Client.SetSentBuffer(sentBufferCache.ToArray());
            P2P.Client.Update();
            if (!P2P.IsConnected())
            {
                return false;
            }


            // Defaults are set before parsing. Human slots get an empty message, or GiveUp once
            // after a disconnect, and CPU slots reuse their own message. A human whose record does
            // not arrive therefore acts idle this frame.
            for (int i = 0; i < received_data.Length; i++)
            {
                if (GameSelectModel.PlayerIsHuman[i])
                {
                    emptyMessage.Reset();
                    if (givesUp[i]){
                        emptyMessage.Type = UserMessage.MessageType.GiveUp;
                        givesUp[i] = false;//サーバから送信股任せたので、このマシン （CPD）内では初期化
                    }
                    received_data[i] = emptyMessage.GetUserMessageBinary();
                }
                else
                {
                    received_data[i] = send_data[i];
                }
            }
            // int.MinValue marks "not yet seen"; the first parsed record sets the reference hash
            // and frame count, and every later record is compared with it.
            int first_hash = int.MinValue;
            int first_frame_count = int.MinValue;

            int received_buffer_count = 0;

            foreach (KeyValuePair<int, byte[]> pair in P2P.Client.GetReceivedBuffer())
            {
                //データが一つ、もしくはそれ以下のときはパケットの束ではなく偶数パケットのはず
                if (pair.Value.Length >= 12)
                {
                    received_buffer_count++;
                    int buffer_offset = 0;
                    while (pair.Value.Length > buffer_offset)
                    {
                        // A record needs at least its 16-byte header, so any shorter remainder
                        // ends parsing of this buffer.
                        if (pair.Value.Length - buffer_offset < 16)
                        {
                            break;
                        }
                        int PlayerNumber = BitConverter.ToInt32(pair.Value, buffer_offset);
                        buffer_offset += 4;
                        int hashFromReceivedBuffer = BitConverter.ToInt32(pair.Value, buffer_offset);
                        buffer_offset += 4;
                        int FrameCount = BitConverter.ToInt32(pair.Value, buffer_offset);
                        buffer_offset += 4;
                        int size = BitConverter.ToInt32(pair.Value, buffer_offset);
                        buffer_offset += 4;

                        // An out-of-range slot, or a size larger than the bytes left, stops
                        // parsing this buffer instead of reading past it. A 20-byte message takes
                        // 16+20 = 36 bytes, so the next record starts at offset 36.
                        if (PlayerNumber < 0 || PlayerNumber >= received_data.Length ||
                            size < 0 || size > pair.Value.Length - buffer_offset)
                        {
                            break;
                        }

                        if (first_hash == int.MinValue)
                        {
                            first_hash = hashFromReceivedBuffer;
                        }
                        if (first_frame_count == int.MinValue)
                        {
                            first_frame_count = FrameCount;
                        }
                        if (hashFromReceivedBuffer != first_hash) //ハッシュがずれた
                        {
                            // After the game is over, a mismatch quietly returns false; during
                            // play it also dumps state to hash.txt and opens a disconnect scene.
                            if (game == null || game.Main.IsGameOver())
                            {
                                return false;
                            }
                            else
                            {
                                game.ExportGameData("hash.txt");
                                Console.WriteLine("同期がずれました(ハッシュより)");
                                Core.AddScene(new ScnDisconnect("ハッシュの同期がずれました。"));
                                return false;
                            }
                        }
                        else if (FrameCount != first_frame_count) //フレームがずれた
                        {
                            if (game == null || game.Main.IsGameOver())
                            {
                                return false;
                            }
                            else
                            {
                                Console.WriteLine("同期がずれました(フレーム数より)");
                                Core.AddScene(new ScnDisconnect("フレーム数の同期がずれました。"));
                                return false;
                            }
                        }

                        // A parsed record replaces that slot's default, so the last record for a
                        // slot wins.
                        received_data[PlayerNumber] = new byte[size];
                        for (int j = 0; j < size; j++)
                        {
                            received_data[PlayerNumber][j] = pair.Value[buffer_offset + j];
                        }
                        buffer_offset += size;
                    }
                }
            }

            if (received_buffer_count > 1 && P2P.Server != null)
            {
                // Once buffers from more than one peer have arrived, the host's timeout drops from
                // the handshake's 60000 to 10*1000.
                P2P.Server.ClientTimeout = 1000*10;
            }

            if (GameSelectModel.SaveReplay)
            {
                List<byte[]> data = new List<byte[]>();
                // Same replay frame layout as offline, built from the final received_data, so
                // remote input is recorded as well.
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

        protected override bool IsConnected()
        {
            return P2P.IsConnected();
        }

        protected override ScnGameVS CreateScnVS(InitializeData data, int userNum)
        {
            return new ScnGameVSOnline(data, userNum);
        }

        private void OnRemoveClient(int id)
        {
            // Peer loss is ignored when the disconnect is marked safe, before the battle exists,
            // or after game over.
            if (P2P.IsSafeDisconnect)
            {
                return;
            }
            if (game == null)
            {
                return;
            }
            if (game.Main != null && game.Main.IsGameOver())
            {
                return;
            }

            int index = -1;
            if (P2P.Client != null)
            {
                for (int i = 0; i < GameSelectModel.PlayerID.Length; i++)
                {
                    if (GameSelectModel.PlayerID[i] == id)
                    {
                        index = i;
                        break;
                    }
                }
            }

            // Only another player's slot is flagged; that player gives up on the next exchange,
            // and a notice with their name is shown.
            if (index >= 0 && GameSelectModel.PlayerID[index] != P2P.Client.ID)
            {
                givesUp[index] = true;
                if (game != null && game.Main != null && game.Main.messageManager != null)
                {
                    game.Main.messageManager.AddMessage(0, GameSelectModel.PlayerNames[index] + " のネットワークが切断されました。", 1, true);
                }
            }
        }

        private void OnDisconnect(Client o)
        {
            if (P2P.IsSafeDisconnect)
            {
                return;
            }
            if (game == null || game.Main.IsGameOver())
            {
                return;
            }
            // Reached only for an unexpected loss of this machine's own connection during play,
            // and opens the disconnect scene.
            Core.AddScene(new ScnDisconnect("何らかの原因でサーバー、もしくは自身のネットワークが切断されました。"));
        }
    }
}
