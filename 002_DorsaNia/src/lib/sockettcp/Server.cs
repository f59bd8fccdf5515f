using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace brisarex.Network.MultiPlayer
{
    /// <summary>毎フレーム、サーバーから全クライアントへ送るバッファを返すデリゲート</summary>
    public delegate byte[] GetServerFrameBuffer();
    /// <summary>送信前に、IDをキーとした１フレーム分のバッファを編集するデリゲート</summary>
    public delegate void EditFrameBuffer(IDictionary<int, byte[]> buffers);

    //----------------------------------------------------------------------------
    #region Server

    /// <summary>
    /// サーバー。
    /// 全クライアントから同じフレームのデータが揃ったら、それをまとめて全クライアントへ送る（ロックステップの中継）。
    /// </summary>
    public class Server
    {
        #region プロパティ

        /// <summary>
        /// データが届かないクライアントを切断するまでの時間（ミリ秒）。
        /// </summary>
        public int ClientTimeout { get; set; }

        /// <summary>
        /// 受け付けるクライアントの最大数。既に接続しているクライアントは切らない。
        /// </summary>
        public int MaxClientCount { get; set; }

        /// <summary>
        /// 接続中（受付済みを含む）のクライアント数を取得します。
        /// </summary>
        public int ClientCount
        {
            get
            {
                lock (lockObj)
                {
                    // This also counts sockets that passed the handshake but have not yet become
                    // members in Update, so the MaxClientCount check in OnAccept includes them.
                    return members.Count + acceptedSockets.Count;
                }
            }
        }

        /// <summary>
        /// バージョンID。クライアントのものと一致しなければ接続を拒否する。
        /// </summary>
        public int VersionID { get; set; }

        /// <summary>
        /// 接続に使用するパスワード。
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// RTTを計測するかどうか。
        /// </summary>
        public bool DoesCheckRTT { get; set; }

        /// <summary>
        /// 新しいクライアントに送る初期化データを返すデリゲート。
        /// </summary>
        public GetInitializeBuffer GetInitializeBuffer { get; set; }

        /// <summary>
        /// 毎フレーム、サーバーから送るバッファを返すデリゲート。
        /// </summary>
        public GetServerFrameBuffer GetServerFrameBuffer { get; set; }

        /// <summary>
        /// 送信前にフレームのバッファを編集するデリゲート。
        /// </summary>
        public EditFrameBuffer EditFrameBuffer { get; set; }

        #endregion

        #region フィールド

        /// <summary>
        /// サーバーから見たクライアントひとつ。
        /// </summary>
        private class Member
        {
            public InternalClient Client;
            /// <summary>このクライアントのデータが入る最初のフレーム。</summary>
            public int StartFrame;
            /// <summary>フレーム番号と受信したバッファ。</summary>
            public Dictionary<int, byte[]> Frames = new Dictionary<int, byte[]>();
            /// <summary>最後にデータを受信した時刻（Environment.TickCount）。</summary>
            public int LastDataTime = Environment.TickCount;
        }

        private int port;
        private int delay;
        private Socket listener;
        private object lockObj = new object();
        private List<Member> members = new List<Member>();
        private List<Socket> acceptedSockets = new List<Socket>();
        private List<int> addedIDs = new List<int>();
        private List<int> removedIDs = new List<int>();
        /// <summary>
        /// IDs only increase and are never reused while this Server lives, so a departed client's
        /// ID is never given to a later one.
        /// </summary>
        private int nextID = 0;
        private int frame = 0;
        private int lastRTTTime;
        /// <summary>
        /// 今のフレームを待ち始めた時刻。
        /// </summary>
        private int frameTime;

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="port">待ち受けポート。</param>
        /// <param name="maxConnect">受け付けるクライアントの最大数（MaxClientCountの初期値）。</param>
        /// <param name="delay">遅延フレーム。</param>
        public Server(int port, int maxConnect, int delay)
        {
            this.port = port;
            this.delay = delay;
            MaxClientCount = maxConnect;
            ClientTimeout = 10000;
            Password = string.Empty;
        }

        /// <summary>
        /// 待ち受け開始。
        /// </summary>
        /// <returns>ポートを開けたかどうか。</returns>
        public bool Start()
        {
            try
            {
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.Bind(new IPEndPoint(IPAddress.Any, port));
                listener.Listen(16);
                listener.BeginAccept(OnAccept, listener);
            }
            catch (SocketException)
            {
                listener.Close();
                listener = null;
                return false;
            }
            // Both timers start here, so the first RTT round goes out one second after Start and
            // the first frame's stall is measured from Start.
            lastRTTTime = frameTime = Environment.TickCount;
            return true;
        }

        /// <summary>
        /// 終了。全クライアントを切断する。
        /// </summary>
        public void Stop()
        {
            lock (lockObj)
            {
                if (listener != null)
                {
                    listener.Close();
                    listener = null;
                }
                foreach (Member m in members) m.Client.Stop();
                members.Clear();
                foreach (Socket s in acceptedSockets) s.Close();
                acceptedSockets.Clear();
            }
        }

        /// <summary>
        /// 毎フレーム呼ぶ（止まらない）。新しいクライアントの受付、受信、タイムアウト、揃ったフレームの送信を行う。
        /// </summary>
        public void Update()
        {
            lock (lockObj)
            {
                //新しいクライアント
                foreach (Socket socket in acceptedSockets)
                {
                    int id = nextID++;
                    // The joiner's data is first required `delay` frames ahead, because the frames
                    // before that are already being sent without it. For example, at frame 10 with
                    // delay 3, StartFrame is 13 and frames 10–12 do not wait for it.
                    Member m = new Member { Client = new InternalClient(id, socket), StartFrame = frame + delay };
                    m.Client.Name = id.ToString() + " in Server";
                    m.Client.Start();

                    // The client receives the current frame and the delay, so it can work out the
                    // same StartFrame.
                    InitializeData init = new InitializeData { ID = id, Frame = frame, Delay = delay };
                    init.Buffer = GetInitializeBuffer != null ? GetInitializeBuffer(id) : new byte[0];
                    m.Client.Send(BufferController.CreateData(init));
                    members.Add(m);
                    // The ID is announced in the next SendFrame, so every client learns of the
                    // join in the same frame.
                    addedIDs.Add(id);
                }
                acceptedSockets.Clear();

                //受信（切断されたクライアントも、届いていた分は送る）
                int now = Environment.TickCount;
                // A copy is iterated because RemoveClient removes from members inside this loop.
                foreach (Member m in members.ToArray())
                {
                    // This is read before draining, so data that arrived before a disconnect is
                    // still stored. A disconnected client is removed only once the current frame
                    // has no data from it.
                    bool connected = m.Client.IsConnected;
                    BufferObject obj;
                    while ((obj = m.Client.PopRecievedQueue()) != null)
                    {
                        Data data = BufferController.ResumeData(obj) as Data;
                        obj.Discard();
                        if (data == null) continue;
                        m.Frames[data.Frame] = data.Buffer;
                        m.LastDataTime = now;
                    }

                    //今のフレームのデータが無く、切断されたかClientTimeoutより長く届かないクライアントは抜ける
                    if (m.StartFrame <= frame && !m.Frames.ContainsKey(frame) &&
                        (!connected || (now - m.LastDataTime > ClientTimeout && now - frameTime > ClientTimeout)))
                    {
                        // A timeout needs both conditions: this client has been silent for
                        // ClientTimeout, and the current frame has been waiting for ClientTimeout.
                        // Removing it lets the send loop below go on.
                        RemoveClient(m.Client.ID, true);
                    }
                }

                // Subtracting TickCount values as int stays correct across its wrap-around.
                if (DoesCheckRTT && Environment.TickCount - lastRTTTime >= 1000)
                {
                    lastRTTTime = Environment.TickCount;
                    foreach (Member m in members) m.Client.SendRTT();
                }

                //揃ったフレームを送る
                if (members.Count == 0) removedIDs.Clear();
                // Sends every frame that is already complete, so a backlog clears in one Update.
                // Members whose StartFrame is still ahead do not block. With no members nothing is
                // sent and the frame stops advancing.
                while (members.Count > 0 && members.All(m => m.StartFrame > frame || m.Frames.ContainsKey(frame)))
                {
                    SendFrame();
                }
            }
        }

        /// <summary>
        /// １フレーム分を全クライアントに送る。
        /// 中身は [新しいID数][ID...][抜けたID数][ID...][バッファ数]{[ID][長さ][バッファ]}...[サーバーバッファ長][サーバーバッファ]。
        /// </summary>
        private void SendFrame()
        {
            // A sorted dictionary writes buffers in ascending ID order, so every client reads the
            // same order.
            IDictionary<int, byte[]> buffers = new SortedDictionary<int, byte[]>();
            foreach (Member m in members)
            {
                if (m.StartFrame > frame) continue;
                // This entry exists, because Update calls this only when every started member has
                // data for the frame.
                buffers.Add(m.Client.ID, m.Frames[frame]);
                m.Frames.Remove(frame);
            }
            // The callback may add, replace or remove entries. The count is taken afterwards, and
            // every value must be non-null because its Length is written.
            if (EditFrameBuffer != null) EditFrameBuffer(buffers);
            byte[] serverBuffer = GetServerFrameBuffer != null ? GetServerFrameBuffer() : null;
            if (serverBuffer == null) serverBuffer = new byte[0];

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // BinaryWriter writes little-endian int32. For example, one added ID, none removed,
            // one 3-byte buffer and an empty server buffer give 4+4+4+4+4+4+3+4 = 31 bytes.
            writer.Write(addedIDs.Count);
            foreach (int id in addedIDs) writer.Write(id);
            writer.Write(removedIDs.Count);
            foreach (int id in removedIDs) writer.Write(id);
            writer.Write(buffers.Count);
            foreach (KeyValuePair<int, byte[]> pair in buffers)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.Length);
                writer.Write(pair.Value);
            }
            writer.Write(serverBuffer.Length);
            writer.Write(serverBuffer);

            // One BufferObject is built and the same one is sent to all members.
            BufferObject obj = BufferController.CreateData(new Data { Frame = frame, Buffer = stream.ToArray() });
            foreach (Member m in members) m.Client.Send(obj);

            // Cleared only after sending, so each join or leave is reported in exactly one frame.
            addedIDs.Clear();
            removedIDs.Clear();
            frame++;
            // Restarts the stall timer that the timeout check in Update uses.
            frameTime = Environment.TickCount;
        }

        /// <summary>
        /// クライアントを切断する。
        /// </summary>
        /// <param name="id">クライアントのＩＤ。</param>
        /// <param name="notify">他のクライアントに抜けたことを知らせるかどうか。</param>
        public void RemoveClient(int id, bool notify)
        {
            lock (lockObj)
            {
                // An unknown or already removed ID does nothing.
                Member m = members.Find(a => a.Client.ID == id);
                if (m == null) return;
                members.Remove(m);
                m.Client.Stop();
                // With notify false, other clients get no leave entry in the frame stream.
                if (notify) removedIDs.Add(id);
            }
        }

        /// <summary>
        /// 計測済みのRTTを (ＩＤ, ミリ秒) で返す。
        /// </summary>
        public IEnumerable<Tuple<int, int>> GetRTTTimes()
        {
            lock (lockObj)
            {
                // A negative RTT means not yet measured. ToList copies inside the lock, so the
                // caller enumerates without touching members.
                return members.Where(m => m.Client.RTT >= 0).Select(m => Tuple.Create(m.Client.ID, m.Client.RTT)).ToList();
            }
        }

        /// <summary>
        /// 接続受付。ハンドシェイク（[int バージョンID][int パスワード長][パスワード]）を読み、
        /// 受け入れるなら int 1、拒否するなら int 0 を返す。受け入れたソケットは次の Update でクライアントになる。
        /// </summary>
        private void OnAccept(IAsyncResult ar)
        {
            Socket _listener = (Socket)ar.AsyncState;
            Socket socket;
            try
            {
                socket = _listener.EndAccept(ar);
                // Accepting is re-armed before the handshake, so one slow peer's reads of up to 5
                // s do not hold up the next connection.
                _listener.BeginAccept(OnAccept, _listener);
            }
            catch (SocketException) { return; }
            catch (ObjectDisposedException) { return; }

            try
            {
                // These bound the handshake reads and writes. They are reset to 0 (no timeout)
                // once the socket is accepted.
                socket.SendTimeout = 5000;
                socket.ReceiveTimeout = 5000;

                byte[] header = new byte[8];
                byte[] password = null;
                // The uint cast also rejects negative lengths, so only 0–32 is read.
                if (InternalClient.Receive(socket, header) && (uint)BitConverter.ToInt32(header, 4) <= 32)
                {
                    password = new byte[BitConverter.ToInt32(header, 4)];
                    if (!InternalClient.Receive(socket, password)) password = null;
                }

                // Compared as at most 32 UTF-8 bytes, matching the length cap above.
                byte[] expected = Encoding.UTF8.GetBytes(Password ?? string.Empty).Take(32).ToArray();
                lock (lockObj)
                {
                    // `listener == _listener` rejects sockets from a listener that Stop has closed
                    // or that a later Start has replaced. Capacity is checked again under the
                    // lock.
                    if (password != null && listener == _listener &&
                        BitConverter.ToInt32(header, 0) == VersionID && password.SequenceEqual(expected) &&
                        members.Count + acceptedSockets.Count < MaxClientCount)
                    {
                        socket.Send(BitConverter.GetBytes(1));
                        socket.SendTimeout = 0;
                        socket.ReceiveTimeout = 0;
                        acceptedSockets.Add(socket);
                        return;
                    }
                }
                // Every rejection gets 0. Any exception during the handshake just closes the
                // socket.
                socket.Send(BitConverter.GetBytes(0));
            }
            catch (Exception) { }
            socket.Close();
        }

        #endregion
    }

    #endregion
}
