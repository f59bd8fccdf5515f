/*
 * Runs the multiplayer link as a set of static state shared across the game. A host starts a
 * Server, polls it on a background thread, and connects its own Client to loopback; a joining
 * player only starts a Client. The game calls Update each frame: it queues outgoing data for the
 * current TaskState, advances the Client, then applies received buffers to GameSelectModel.
 * OnConnect moves State to Select, a received Battle_Initialize moves it to Battle, and
 * OnDisconnect or Disconnect returns it to Disconnect. Each message is a 4-byte BufferType header
 * followed by its payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using umw;

namespace DorsaNia.Scene
{
    class P2P
    {
        /// <summary>
        /// Scratch space reused by every outgoing command built in Update; the size field holds how
        /// many bytes the last build wrote.
        /// </summary>
        static byte[] m_temp_buffer = new byte[4096];
        static int m_temp_buffer_size = 0;

        /// <summary>
        /// State of the local Client, which the server thread also reads to choose how many clients
        /// to admit.
        /// </summary>
        public static TaskState State { get; private set; }

        public static brisarex.Network.MultiPlayer.Server Server { get; private set; }
        public static brisarex.Network.MultiPlayer.Client Client { get; private set; }
        public static bool IsServer { get; private set; }
        /// <summary>
        /// Set to true only by Disconnect, and reset on each new connection, so readers can tell a
        /// locally requested disconnect from one reported by the Client.
        /// </summary>
        public static bool IsSafeDisconnect { get; private set; }
        public static int ClientCount { get; private set; }
        public static int ClientID { get; private set; }

        /// <summary>
        /// Cleared on every connect and disconnect, so each new session sends its AddPlayer and
        /// account-info commands once.
        /// </summary>
        static bool m_sent_personal_data = false;
        static bool m_sent_acc_info_data = false;

        /// <summary>
        /// Shared between the server thread, which refreshes it, and the frame-buffer callback;
        /// both touch it only while holding its lock.
        /// </summary>
        public static Dictionary<int, int> IDAndRTTTime { get; private set; }

        static Thread ServerThread = null;
        /// <summary>
        /// Cleared by Disconnect to end the server loop before the thread is joined.
        /// </summary>
        static volatile bool runServer = false;
        static volatile int serverTimeCount = 0;
        /// <summary>
        /// Client IDs marked in the edit callback during a Server.Update; the server thread removes
        /// them after that update and then empties the set.
        /// </summary>
        static HashSet<int> removingClient = new HashSet<int>();

        /// <summary>
        /// 接続中でないかを返します。
        /// </summary>
        public static bool IsDisconnect()
        {
            if (Client == null) return true;
            return Client.State == brisarex.Network.MultiPlayer.ClientState.Disconnect;
        }

        /// <summary>
        /// 接続中であるかを返します。
        /// </summary>
        public static bool IsConnecting()
        {
            if (Client == null) return false;
            return Client.State == brisarex.Network.MultiPlayer.ClientState.Connecting;
        }

        /// <summary>
        /// 接続済みかを返します。
        /// </summary>
        public static bool IsConnected()
        {
            if (Client == null) return false;
            return Client.State == brisarex.Network.MultiPlayer.ClientState.Connected;
        }

        public static bool ConnectAsServer(int port, int max_connect, int delay, int game_type = 0)
        {
            return ConnectAsServer(port, max_connect, delay, string.Empty, game_type);
        }

        public static bool ConnectAsServer(int port, int max_connect, int delay, string password, int game_type = 0)
        {
            // Only one server may run at a time; Disconnect must be called before hosting again.
            if (Server != null) throw new Exception("サーバーの多重起動です。");

            if (Client != null)
            {
                Client.Stop();
                Client = null;
            }
            State = TaskState.Disconnect;
            IsSafeDisconnect = false;
            ClientID = -1;

            IsServer = true;

            // RTT data, the loop counter and pending removals are reset so the new session starts
            // without values from an earlier one.
            IDAndRTTTime = new Dictionary<int, int>();
            serverTimeCount = 0;
            removingClient.Clear();

            Server = new brisarex.Network.MultiPlayer.Server(port, max_connect, delay);
            Server.ClientTimeout = 4000;
            Server.GetInitializeBuffer = GetInitializeBuffer;
            Server.VersionID = Version.VersionID;
            Server.Password = password;
            // On a failed start the Server is dropped and false is returned before any thread or
            // local client exists.
            if (!Server.Start())
            {
                Server = null;
                return false;
            }

            // The select-phase callbacks are set after the thread object is built but before it
            // starts, so the first Server.Update already uses them.
            runServer = true;
            ServerThread = new Thread(ServerThreadFunc);

            Server.DoesCheckRTT = true;
            Server.GetServerFrameBuffer = OnGetServerFrameBufferInSelect;
            Server.EditFrameBuffer = OnEditFrameBufferInSelect;

            ServerThread.Start();

            // The host also plays through its own client on loopback, so hosting and joining share
            // the same Update path.
            Client = new brisarex.Network.MultiPlayer.Client("127.0.0.1", port);
            Client.SetInitializeBuffer = SetInitializeBuffer;
            Client.OnConnect = OnConnect;
            Client.OnDisconnect = OnDisconnect;
            Client.VersionID = Version.VersionID;
            Client.Password = password;
            m_sent_personal_data = false;
            m_sent_acc_info_data = false;
            return Client.Start();
        }

        public static bool ConnectAsClient(string dns_or_address, int port, int game_type = 0)
        {
            return ConnectAsClient(dns_or_address, port, string.Empty, game_type);
        }

        public static bool ConnectAsClient(string dns_or_address, int port, string password, int game_type = 0)
        {            
            // An existing client is stopped before a new one replaces it; a running Server is left
            // as it is.
            if (Client != null)
            {
                Client.Stop();
                Client = null;
            }
            State = TaskState.Disconnect;
            IsSafeDisconnect = false;
            ClientID = -1;

            IsServer = false;
            Client = new brisarex.Network.MultiPlayer.Client(dns_or_address, port);
            Client.SetInitializeBuffer = SetInitializeBuffer;
            Client.OnConnect = OnConnect;
            Client.OnDisconnect = OnDisconnect;
            Client.VersionID = Version.VersionID;
            Client.Password = password;
            m_sent_personal_data = false;
            m_sent_acc_info_data = false;
            return Client.Start();
        }

        /// <summary>
        /// サーバーかクライアントを破棄し切断を通知します。
        /// </summary>
        public static bool Disconnect()
        {
            bool result = false;
            if (Client != null)
            {
                // The flag is set before Stop so it is already true when any disconnect notice
                // arrives.
                IsSafeDisconnect = true;
                Client.Stop();
                Client = null;
                State = TaskState.Disconnect;
                m_sent_personal_data = false;
                m_sent_acc_info_data = false;
                result = true;
            }

            if (Server != null)
            {
                // runServer must go false before Join, or the loop in ServerThreadFunc would never
                // exit and Join would block.
                runServer = false;
                Server.Stop();
                ServerThread.Join();
                Server = null;
                ServerThread = null;
            }

            return result;
        }

        static void ConfigureRTT(byte[] buf)
        {
            // Reads consecutive 16-bit values into PlayerRTT, stopping at whichever runs out
            // first: a 16-byte server buffer fills 8 entries, and a trailing odd byte is ignored.
            for (int i = 0, j = 0; j < GameSelectModel.PlayerRTT.Length && i + 2 <= buf.Length; i += 2, j++)
                GameSelectModel.PlayerRTT[j] = BitConverter.ToInt16(buf, i);
        }

        /// <summary>
        /// Has no body, so the calls marked ping queue nothing.
        /// </summary>
        static void SetSendBuffer()
        {
        }

        /// <summary>
        /// send miscs
        /// </summary>
        public static void Update(BufferType buffer_type, byte[] input_data = null, int input_size = 0)
        {
            // send
            if (Client == null) return;
            // Send phase: what is queued depends on State, and it must happen before Client.Update
            // so the data goes out this frame.
            if (State == TaskState.Disconnect)
            {
                SetSendBuffer(); // ping
            }
            else if (State == TaskState.Select)
            {
                // On the first Select-state call the player's name is announced; on the next call,
                // or whenever Exchange_AccInfo is passed, the account info is sent; only after
                // both does caller input go out.
                if (!m_sent_personal_data)
                {
                    m_sent_personal_data = true;
                    GameSelectModel.CreateCommand_AddPlayer(SystemData.MyName, Client.ID, m_temp_buffer, ref m_temp_buffer_size);
                    SetSendBuffer(BufferType.Select_Change, m_temp_buffer, m_temp_buffer_size);
                }
                else if (!m_sent_acc_info_data || buffer_type == BufferType.Exchange_AccInfo)
                {
                    m_sent_acc_info_data = true;
                    // Any exception while building account info is ignored, and the flag is
                    // already set, so it is not retried unless a caller asks for Exchange_AccInfo.
                    try
                    {
                        GameSelectModel.CreateCommand_AddPlayerAccountInfo(
                            NetMatchingClient.Account.Instance.type, NetMatchingClient.Account.Instance.rate,
                            NetMatchingClient.Account.Instance.numOfGame, NetMatchingClient.Account.Instance.numOfAutoGame,
                            Client.ID, m_temp_buffer, ref m_temp_buffer_size);
                        SetSendBuffer(BufferType.Exchange_AccInfo, m_temp_buffer, m_temp_buffer_size);
                    }
                    catch
                    {
                    }
                }
                else if (input_data != null && input_size > 0) SetSendBuffer(buffer_type, input_data, input_size);
                else SetSendBuffer(); // ping
            }
            else if (State == TaskState.Battle)
            {
                // Passing Exchange_Uid sends the match uid instead of input_data; otherwise
                // input_size bytes of input_data are forwarded, so input_size must not exceed its
                // length.
                if (buffer_type == BufferType.Exchange_Uid)
                {
                    GameSelectModel.CreateCommand_AddPlayerUid(NetMatchingClient.Match.Instance.computeUid(), Client.ID, m_temp_buffer, ref m_temp_buffer_size);
                    SetSendBuffer(BufferType.Exchange_Uid, m_temp_buffer, m_temp_buffer_size);
                }
                else
                    SetSendBuffer(buffer_type, input_data, input_size);
            }
            // Advances the connection; this can fire OnConnect or OnDisconnect and change State
            // before the receive phase checks it.
            Client.Update();

            // receive
            if (State == TaskState.Disconnect) return;

            if (State == TaskState.Select)
            {
                // Buffers from other players are applied in order; once a Battle_Initialize
                // arrives, State is Battle, but the rest of this batch is still handled by the
                // select rules.
                var bufs = Client.GetReceivedBuffer();
                foreach (var kvp in bufs)
                {
                    BufferType recv_type = BufferType.None;
                    byte[] b;
                    ReceiveBuffer(kvp.Value, out recv_type, out b);

                    if (recv_type == BufferType.Select_Change)
                    {
                        GameSelectModel.ApplyCommand(b, b.Length);
                        Console.WriteLine("P2P : ApplyCommand");
                    }
                    else if (recv_type == BufferType.Battle_Initialize)
                    {
                        // Replaces the whole select model with the server's snapshot and then
                        // switches to battle.
                        GameSelectModel.Deselialize(b, false);
                        State = TaskState.Battle;
                        Console.WriteLine("P2P : InitializeBattle");
                    }
                    else if (recv_type == BufferType.Exchange_AccInfo)
                    {
                        GameSelectModel.ApplyCommand(b, b.Length);
                        Console.WriteLine("P2P : ApplyCommand");
                    }
                    else if (recv_type != BufferType.None)
                        Console.WriteLine("P2P : GetBuffer " + recv_type.ToString());
                }

                // The server's own buffer in this phase carries the per-player RTT table built in
                // OnGetServerFrameBufferInSelect.
                var buf_for_rtt = Client.GetReceivedServerBuffer();
                ConfigureRTT(buf_for_rtt);
            }
            else if (State == TaskState.Battle)
            {
                // In battle only uid exchanges are applied here; every other received buffer is
                // dropped by this loop.
                var bufs = Client.GetReceivedBuffer();
                foreach (var kvp in bufs)
                {
                    BufferType recv_type = BufferType.None;
                    byte[] b;
                    ReceiveBuffer(kvp.Value, out recv_type, out b);

                    if (recv_type == BufferType.Exchange_Uid)
                    {
                        GameSelectModel.ApplyCommand(b, b.Length);
                        Console.WriteLine("P2P : ApplyCommand");
                    }
                }
            }
        }

        private static void SetSendBuffer(BufferType buffertype, byte[] data, int size)
        {
            if (buffertype == BufferType.None) return;
            // Layout is a 4-byte int header and then the payload: Select_Change (2) with a 3-byte
            // payload gives a 7-byte buffer, with the int written in the machine's byte order.
            byte[] buf = new byte[sizeof(int) + size];
            BitConverter.GetBytes((int)buffertype).CopyTo(buf, 0);
            for (int i = 0; i < size; i++)
                buf[4 + i] = data[i];
            Client.SetSentBuffer(buf);
        }

        public enum BufferType : int
        {
            None = 0,
            Select_Disconnect = 1,
            Select_Change = 2,
            Battle_Initialize = 3,
            Battle_Change = 4,
            Exchange_Uid = 5,
            Exchange_AccInfo = 6,
        }

        private static void ReceiveBuffer(byte[] buf, out BufferType buffertype, out byte[] o)
        {
            // Buffers shorter than the header give None and a null payload; callers check the type
            // before touching the payload.
            if (buf.Length < 4)
            {
                buffertype = BufferType.None;
                o = null;
                return;
            }
            // Any int is cast without checking, so an unknown header value reaches the caller as
            // an undefined BufferType.
            buffertype = (BufferType)BitConverter.ToInt32(buf, 0);
            o = new byte[buf.Length - 4];
            Array.Copy(buf, 4, o, 0, o.Length);
        }

        public enum TaskState : int
        {
            Disconnect = 0,
            Select = 1,
            Battle = 2,
        }

        /// <summary>
        /// Supplies the snapshot sent to a joining client: nothing before the host's own client
        /// connects, the serialized select model during selection, and an exception during battle.
        /// </summary>
        static byte[] GetInitializeBuffer(int id)
        {
            if (State == TaskState.Disconnect) { return new byte[0]; }
            else if (State == TaskState.Select) { return GameSelectModel.Selialize(false); }
            else if (State == TaskState.Battle) { throw new Exception(); }
            return new byte[0];
        }

        static void SetInitializeBuffer(byte[] buffer, brisarex.Network.MultiPlayer.Client client)
        {
            // Accepts the snapshot only before OnConnect has moved State to Select; an empty
            // snapshot, such as the host's own, is skipped.
            if (State == TaskState.Disconnect)
            {
                if (buffer.Length == 0) return;
                GameSelectModel.Deselialize(buffer, false);
                // After loading the snapshot, the client stops itself when the version carried in
                // it differs from this build's VersionID.
                if (Version.VersionID != GameSelectModel.VersionID) client.Stop();
            }
            else if (State == TaskState.Select) { throw new Exception(); }
            else if (State == TaskState.Battle) { throw new Exception(); }
        }

        // removingClient に追加して削除
        static void OnEditFrameBufferInSelect(IDictionary<int, byte[]> buffers)
        {
            // Runs on each frame's per-client buffers, keyed by client ID, while selection is
            // open.
            foreach (var kvp in buffers)
            {
                BufferType recv_type = BufferType.None;
                byte[] b;
                ReceiveBuffer(kvp.Value, out recv_type, out b);

                if (recv_type == BufferType.Select_Change)
                {
                    GameSelectModel.CommandType command_type = GameSelectModel.GetCommandType(b, b.Length);
                    if (command_type == GameSelectModel.CommandType.IntValueCommand)
                    {
                        // An IntValueCommand from anyone but the host's own client marks its
                        // sender for removal.
                        if (kvp.Key != ClientID) removingClient.Add(kvp.Key);
                    }
                    else if (command_type == GameSelectModel.CommandType.AddMessageCommand)
                    {
                        string name, mes;
                        GameSelectModel.GetPlayerMessage(b, out name, out mes);

                        // if IsServer
                        if (kvp.Key == ClientID)
                        {
                            // A host chat message such as "/kick 2" marks PlayerID[2] for removal,
                            // provided the slot is in range and is not the host itself.
                            string[] split = mes.Split(' ');
                            if (split.Length >= 2 && split[0] == "/kick")
                            {
                                int kick_player_no;
                                if (int.TryParse(split[1], out kick_player_no))
                                {
                                    if (0 <= kick_player_no && kick_player_no < GameSelectModel.PlayerID.Length &&
                                        GameSelectModel.PlayerID[kick_player_no] != ClientID)
                                        removingClient.Add(GameSelectModel.PlayerID[kick_player_no]);
                                }
                            }
                        }
                    }
                }
            }
            // The marked clients' buffers are dropped from this frame so they are not forwarded;
            // the clients themselves are removed in the server loop.
            foreach (var kvp in removingClient) buffers.Remove(kvp);
        }

        static byte[] OnGetServerFrameBufferInSelect()
        {
            // Eight 16-bit slots, one per player position, 16 bytes in all; this reads PlayerID[0]
            // to PlayerID[7], so PlayerID needs at least 8 entries.
            byte[] buf = new byte[sizeof(short) * 8];
            int start_index = 0;
            for (int i = 0; i < 8; i++)
            {
                short rtt = short.MaxValue;
                lock (IDAndRTTTime)
                {
                    int rtt_plus;
                    // A player with no measured RTT gets int.MaxValue, which the clamp below turns
                    // into 32767.
                    if (!IDAndRTTTime.TryGetValue(GameSelectModel.PlayerID[i], out rtt_plus)) rtt_plus = int.MaxValue;
                    // Clamps into the short range, so 120 stays 120 and anything above 32767
                    // becomes 32767.
                    rtt = (short)Math.Max(Math.Min(short.MaxValue, rtt_plus), short.MinValue);
                }
                BitConverter.GetBytes(rtt).CopyTo(buf, start_index);
                start_index += sizeof(short);
            }
            return buf;
        }

        /// <summary>
        /// サーバーからの接続通知。
        /// </summary>
        static void OnConnect(brisarex.Network.MultiPlayer.Client o)
        {
            // The ID assigned on connect is stored; the edit callback compares senders against it
            // to recognise the host's own client.
            State = P2P.TaskState.Select;
            ClientID = o.ID;
        }

        /// <summary>
        /// サーバーからの切断通知。
        /// </summary>
        static void OnDisconnect(brisarex.Network.MultiPlayer.Client o)
        {
            State = P2P.TaskState.Disconnect;
        }

        /// <summary>
        /// The server loop runs about once per millisecond until runServer is cleared, keeping the
        /// server's admission limit and callbacks in step with the local State.
        /// </summary>
        static void ServerThreadFunc()
        {
            while (runServer)
            {
                if (State == TaskState.Disconnect)
                {
                    // Before the host's own client connects, only one slot is open, so it is
                    // admitted first.
                    Server.MaxClientCount = 1;
                }
                else if (State == TaskState.Select)
                {
                    Server.MaxClientCount = GameSelectModel.PlayerMax;
                }
                else
                {
                    Server.MaxClientCount = 1;
                    // Battle closes joining and detaches the select-phase callbacks; they are set
                    // again only by a new ConnectAsServer.
                    Server.GetServerFrameBuffer = null;
                    Server.EditFrameBuffer = null;
                }

                ClientCount = Server.ClientCount;
                Server.Update();

                // Clients marked by the edit callback during the update above are removed here,
                // and the set is emptied for the next pass.
                foreach (int i in removingClient) Server.RemoveClient(i, true);
                removingClient.Clear();

                // The RTT table is rebuilt on iterations 0, 30, 60 and so on, so it is ready from
                // the first pass.
                if (serverTimeCount % 30 == 0)
                {
                    lock (IDAndRTTTime)
                    {
                        IDAndRTTTime.Clear();
                        var rtt_info = Server.GetRTTTimes();
                        foreach (var kvp in rtt_info) IDAndRTTTime.Add(kvp.Item1, kvp.Item2);
                    }
                }

                Thread.Sleep(1);
                ++serverTimeCount;
            }
        }
    }
}
