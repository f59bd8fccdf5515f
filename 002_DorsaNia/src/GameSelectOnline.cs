/*
 * Runs the game-setup screen over the P2P layer: commands built by the base class are pushed to
 * peers, and when a peer leaves, its human slot is removed from GameSelectModel. While hosting an
 * auto-matched room, each update first submits the room to the matching client until that
 * succeeds, then sends keepalives, and leaving the screen removes the match. OnGoToBattle is a
 * blocking handshake. The host sends the serialized setup and every machine pumps P2P until it
 * reaches the Battle state. Uids are then awaited for human slots and computed locally for CPU
 * slots, and only then is ParamaterForInitializeGame filled for GameVSOnline.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using umw;
using brisarex.Network.MultiPlayer;


namespace DorsaNia.Scene
{
    class GameSelectOnline : GameSelect
    {
        public GameSelectOnline()
        {
            // This handler is detached again in OnDestruct, so the two must stay paired.
            P2P.Client.OnRemoveClient += OnRemoveClient;
        }

        /// <summary>
        /// ロビー(OnlineLounge)で立てた部屋
        /// </summary>
        public GameSelectOnline(string roomName, int port, bool hasPassword)
            : this()
        {
            // Only the port is kept, in the matching client's wait_port; the this() call attaches
            // the leave handler first.
            NetMatchingClient.Match.Instance.wait_port = port;
        }

        public override void OnUpdating()
        {
            if (P2P.IsServer && NetMatchingClient.AutoMatching.Instance.isAutoMatching)
            {
                // Submission is retried on every update until isSubmitted becomes true, and
                // exceptions from the matching client are dropped so the setup screen keeps
                // running.
                if (!NetMatchingClient.AutoMatching.Instance.isSubmitted)
                {
                    try
                    {
                        NetMatchingClient.AutoMatching.Instance.submitMatch();
                    }
                    catch
                    {
                    }
                }
                // This is checked again after the submit attempt, so keepalives begin in the same
                // update in which submission succeeds.
                if (NetMatchingClient.AutoMatching.Instance.isSubmitted)
                {
                    try
                    {
                        NetMatchingClient.AutoMatching.Instance.keepaliveHost();
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            base.OnUpdating();
        }

        public override void OnDestruct()
        {
            base.OnDestruct();
            // Only a host in auto-matching submitted the room, so only that host asks for it to be
            // removed.
            if (P2P.IsServer && NetMatchingClient.AutoMatching.Instance.isAutoMatching)
            {
                try
                {
                    NetMatchingClient.Match.Instance.removeMatch();
                }
                catch
                {
                }
            }
            if (P2P.Client != null)
            {
                // P2P.Client may already be null after a disconnect, which is why the detach is
                // guarded.
                P2P.Client.OnRemoveClient -= OnRemoveClient;
            }
        }

        protected override bool SendBuffer()
        {
            // The result is the connection state, so false means the link dropped rather than that
            // the write failed.
            P2P.Update(P2P.BufferType.Select_Change, m_temp_send_buffer, m_temp_send_buffer_size);
            return P2P.IsConnected();
        }

        protected override Scene2D GetNextBattleID()
        {
            return new GameVSOnline();
        }

        protected override void OnGoToBattle()
        {
            GameSelectModel.SetRandomValues();
            if (P2P.Server != null)
            {
                // The host's client timeout is raised to 60000 for the blocking handshake below;
                // GameVSOnline lowers it to 10*1000 once buffers from more than one peer arrive.
                P2P.Server.ClientTimeout = 60000;
            }

            //NOPを飛ばしておわり
            P2P.Update(P2P.BufferType.None, null, 0);

            //基本は鯖から送る。
            if (P2P.IsServer)
            {
                byte[] array = GameSelectModel.Selialize(false);//リプレイ用は不要なので、指定しました
                P2P.Update(P2P.BufferType.Battle_Initialize, array, array.Length);
               
            }
            else
            {
                P2P.Update(P2P.BufferType.None, null, 0);
            }
            // This blocks the calling thread and pumps P2P about every 16 ms (1000/60 with integer
            // division) until the Battle state is reached or the connection drops.
            while (P2P.State != P2P.TaskState.Battle && P2P.IsConnected())
            {
                P2P.Update(P2P.BufferType.None, null, 0);
                Thread.Sleep(1000/60);
            }
            // If the loop ended because of a disconnect, the method returns without filling
            // ParamaterForInitializeGame.
            if (P2P.State != P2P.TaskState.Battle)
            {
                return;
            }

            NetMatchingClient.Match.Instance.clearUids();
            // The local player's civ directory and team are set on the match client before the uid
            // exchange is requested below.
            NetMatchingClient.Match.Instance.civName = SystemData.Civ_DirectoryBase[GameSelectModel.PlayerCiv[GetMyIndex()]];
            NetMatchingClient.Match.Instance.team_id = GameSelectModel.PlayerTeam[GetMyIndex()];
            P2P.Update(P2P.BufferType.None, null, 0);
            P2P.Update(P2P.BufferType.Exchange_Uid, null, 0);
            // 自分のuidができるまで待機

            for (int i = 0; i < GameSelectModel.PlayerMax; i++)
            {
                if (GameSelectModel.PlayerIsHuman[i])
                {
                    while (NetMatchingClient.Match.Instance.getPlayerUidCount() <= i && P2P.IsConnected())
                    {
                        P2P.Update(P2P.BufferType.None, null, 0);
                        Thread.Sleep(1000 / 60);
                    }
                    // A disconnect during the wait aborts the battle setup at this point.
                    if (!P2P.IsConnected())
                    {
                        return;
                    }
                }
                else
                {
                    // CPUはuidを自分で生成
                    NetMatchingClient.Match.Instance.addPlayer(i, NetMatchingClient.Match.Instance.computeUid(
                        SystemData.Civ_DirectoryBase[GameSelectModel.PlayerCiv[i]],
                        GameSelectModel.PlayerTeam[i])
                        );
                }
            }
            

            //モデルからバトルに送るパラメータを更新
            ParamaterForInitializeGame.Civ_DirectoryName.Clear();
            ParamaterForInitializeGame.PlayerTeamList.Clear();
            ParamaterForInitializeGame.PlayerNameList.Clear();
            for (int i = 0; i < GameSelectModel.PlayerMax; i++)
            {
                ParamaterForInitializeGame.Civ_DirectoryName.Add(SystemData.Civ_DirectoryBase[GameSelectModel.PlayerCiv[i]]);
                ParamaterForInitializeGame.PlayerNameList.Add(GameSelectModel.PlayerNames[i]);
                // As offline, teams are shifted up by one, so model team 0 becomes 1.
                ParamaterForInitializeGame.PlayerTeamList.Add(GameSelectModel.PlayerTeam[i] + 1);
            }

            ParamaterForInitializeGame.MapType = GameSelectModel.Map;
            ParamaterForInitializeGame.MapSize = GameSelectModel.MapSize;
            ParamaterForInitializeGame.GameLevel =(AILevel)GameSelectModel.Level;
            ParamaterForInitializeGame.Rule = GameSelectModel.Rule;
            ParamaterForInitializeGame.LimitTime = GameSelectModel.LimitTime;
            ParamaterForInitializeGame.RandomSeed = GameSelectModel.RandomSeed;
            ParamaterForInitializeGame.MapRandomSeed = GameSelectModel.MapRandomSeed;
            
            /*
             * オートマッチング
             */           
            if (P2P.IsServer)
            {
                try
                {
                    NetMatchingClient.Match.Instance.playerNum = GameSelectModel.PlayerMax;
                    NetMatchingClient.Match.Instance.mapType = GameSelectModel.Map;
                    NetMatchingClient.Match.Instance.mapSize = GameSelectModel.MapSize;
                    NetMatchingClient.Match.Instance.cpuLevel = GameSelectModel.Level;
                    NetMatchingClient.Match.Instance.gameSpeed = GameSelectModel.GameSpeed;
                    NetMatchingClient.Match.Instance.rule = GameSelectModel.Rule;
                    NetMatchingClient.Match.Instance.timeLimit = GameSelectModel.LimitTime;
                    // Cheat is an integer in the model, and any nonzero value is reported as true.
                    NetMatchingClient.Match.Instance.useCheat = GameSelectModel.Cheat != 0;
                    NetMatchingClient.Match.Instance.startMatch();
                }
                catch
                {                    
                }
            }            
        }

        protected override void OnClickStart()
        {
            // Unlike offline, the command is not applied here; its bytes stay in
            // m_temp_send_buffer, which SendBuffer pushes to peers.
            GameSelectModel.CreateCommand_GotoBattle(m_temp_send_buffer, ref m_temp_send_buffer_size);
        }

        protected override void OnClickCancel()
        {
            //通信切断
            P2P.Disconnect();
        }

        protected override bool IsOnline()
        {
            return true;
        }

        protected override bool IsServer()
        {
            return P2P.IsServer;
        }

        protected override int GetMyIndex()
        {
            // Linear search for this machine's ClientID among the slot ids; returns -1 when no
            // slot matches.
            for (int i = 0; i < GameSelectModel.PlayerID.Length; i++)
            {
                if (GameSelectModel.PlayerID[i] == P2P.ClientID)
                {
                    return i;
                }
            }
            return -1;
        }

        private void OnRemoveClient(int id)
        {
            // The leaving peer is identified by its network id, not by its slot index.
            GameSelectModel.RemoveHuman(id);
        }
    }
}
