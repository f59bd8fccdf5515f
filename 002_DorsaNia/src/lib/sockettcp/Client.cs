using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.IO;
#if SILVERLIGHT
using System.Net.Browser;
#endif

namespace brisarex.Network.MultiPlayer
{
	//----------------------------------------------------------------------------
    #region Client

    /// <summary>
    /// クライアント。
    /// </summary>
    public class Client
    {
        #region プロパティ

        /// <summary>
        /// 初期化データを設定すためのデリゲート。
        /// </summary>
        public SetInitializeBuffer SetInitializeBuffer { get; set; }

        /// <summary>
        /// デバッグ出力を行うかどうかを取得または設定します。
        /// </summary>
        public bool PrintsDebug { get; set; }

        /// <summary>
        /// このクライアントのステートを取得します。
        /// </summary>
        public ClientState State { get; protected set; }

        /// <summary>
        /// クライアントが接続した際に呼ばれるデリゲートを取得または設定します。
        /// </summary>
        public OnConnect OnConnect { get; set; }

        /// <summary>
        /// クライアントが切断された際に呼ばれるデリゲートを取得または設定します。
        /// </summary>
        public OnDisconnect OnDisconnect { get; set; }

        /// <summary>
        /// 別のクライアントが追加された際に呼ばれるデりゲートを取得または設定します。
        /// </summary>
        public OnAddClient OnAddClient { get; set; }

        /// <summary>
        /// 別のクライアントが削除された際に呼ばれるデリゲートを取得または設定します。
        /// </summary>
        public OnRemoveClient OnRemoveClient { get; set; }

        /// <summary>
        /// このクライアントに関連付けられているユーザーデータを取得または設定します。
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// ＩＤを取得します。
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// バージョンIDを取得または設定します。
        /// </summary>
        public int VersionID { get; set; }

        /// <summary>
        /// 接続に使用するパスワードを取得または設定します。
        /// </summary>
        public string Password { get; set; }

        #endregion

        #region フィールド

        /// <summary>
        /// コンストラクタで指定されたIPアドレスまたはドメイン名。
        /// </summary>
        private string ipaddressOrDNS = string.Empty;

        /// <summary>
        /// サーバー接続アドレス。
        /// </summary>
        private IPAddress ipaddress;

        /// <summary>
        /// サーバー接続ポート。
        /// </summary>
        private int port;

        /// <summary>
        /// 接続に使用するソケット。
        /// </summary>
        private Socket socket;

        /// <summary>
        /// 接続用に使用したAsyncResult。
        /// </summary>
        private IAsyncResult connectResult;

        /// <summary>
        /// 送受信に使用するクライアント。
        /// </summary>
        private InternalClient client;

        /// <summary>
        /// 送信元ＩＤと受信したバイト配列のディクショナリ。
        /// </summary>
        private IDictionary<int, byte[]> receivedBuffer = new SortedDictionary<int, byte[]>();

        /// <summary>
        /// ロック用オブジェクト。
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// サーバーから受信したばかりのバイト配列。
        /// </summary>
        private byte[] receivedServerBuffer = new byte[0];

        /// <summary>
        /// 送信した最後のバイト配列。
        /// </summary>
        private byte[] sentBuffer = null;

        /// <summary>
        /// 現在のフレーム数。
        /// </summary>
        private int frame;

        /// <summary>
        /// サーバーと同期するフレーム数。
        /// </summary>
        private int frameMax;

        /// <summary>
        /// 遅延フレーム。
        /// </summary>
        private int delay;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="ipaddress_or_dns">ＩＰアドレスまたはホスト名。</param>
        /// <param name="port">ポート番号。</param>
        public Client(string ipaddress_or_dns, int port)
        {
            ipaddressOrDNS = ipaddress_or_dns;
            this.port = port;

            ID = -1;

            PrintsDebug = false;

            State = ClientState.Disconnect;

            Password = string.Empty;
        }

        #endregion

        #region メソッド
        
        /// <summary>
        /// 開始。
        /// 毎フレーム呼んではダメ。
        /// </summary>
        /// <returns>成功したかどうか。</returns>
        public bool Start()
        {

            if (ipaddressOrDNS != "")
            {
                try
                {

                    bool ipAddressChanged = false;
                    IPAddress ipaddress_result = null;
                    if (IPAddress.TryParse(ipaddressOrDNS, out ipaddress_result) && ipaddress_result.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)//IPアドレスであり、IPv4であるか。
                    {
                        ipaddress = ipaddress_result;
                        ipAddressChanged = true;
                    }

                    if (ipAddressChanged == false)
                    {
                        IPHostEntry entry = System.Net.Dns.GetHostEntry(ipaddressOrDNS);
                        if (entry.AddressList.Length == 0)
                        {
                            return false;
                        }
                        foreach (IPAddress item in entry.AddressList)
                        {
                            if (item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                ipaddress = item;
                            }
                        }
                    }
                }
                catch
                {
                    WriteLine("P2P Client : Invalid IPAddress or DNS : " + ipaddressOrDNS + ".");
                    return false;
                }
            }
            else
            {//見つからなかった。
                WriteLine("P2P Client : Notfound IPAddress or DNS.");
                return false;
            }

            ID = -1;
            State = ClientState.Connecting;
            StartConnect();

            return true;
        }

        /// <summary>
        /// 毎フレーム呼び出すべし。
        /// </summary>
        /// <returns>データを受信できなかったか接続が切れたらfalse。</returns>
        public bool Update()
        {
            if (State != Network.MultiPlayer.ClientState.Connected)
            {
                return true;
            }

            Func<BufferObject> _getDataHelper = () =>
            {
                BufferObject temp = null;

                while (client.IsConnected)
                {
                    if (client.GetReceivedQueueCount() > 0)
                    {
                        temp = client.PopRecievedQueue();
                        return temp;
                    }
                    Thread.Sleep(1);
                }

                return temp;
            };

            lock (lockObj)
            {
                #region 初期化フェーズ
                //初回か、再接続時の場合行う
                if (ID < 0 && client != null)
                {
                    BufferObject receivedDataCollection = _getDataHelper();

                    if (receivedDataCollection == null)
                    {
                        PrivateStop();
                        return false;
                    }

                    Object receivedObj = BufferController.ResumeData(receivedDataCollection);
                    if (receivedObj is InitializeData == false)
                    {
                        PrivateStop();
                        return false;
                    }

                    receivedDataCollection.Discard();
                    InitializeData init_data = receivedObj as InitializeData;

                    ID = init_data.ID;
                    client.SetID(init_data.ID);
                    client.Name = ID.ToString() + " in Client";
                    frame = init_data.Frame + init_data.Delay;
                    delay = init_data.Delay;

                    if (SetInitializeBuffer != null)
                    {
                        SetInitializeBuffer(init_data.Buffer, this);
                    }

                    if (OnConnect != null)
                    {
                        OnConnect(this);
                    }
                }
                #endregion

                if (client != null && client.IsConnected == false)
                {
                    PrivateStop();
                }

                if (client == null || client.IsConnected == false)
                {
                    return false;
                }


                if (sentBuffer == null)
                {
                    sentBuffer = new byte[0];
                }

                Data data = new Data();
                data.Frame = frame;
                data.Buffer = sentBuffer;

                //データを送る
                BufferObject bufferObj = BufferController.CreateData(data);

                client.Send(bufferObj);
                sentBuffer = null;

                if (client.IsConnected == false)
                {
                    return false;
                }

                while (client.GetReceivedQueueCount() == 0)
                {
                    Thread.Sleep(1);
                    if (client.IsConnected == false)
                    {
                        return false;
                    }
                }

                //データを受け取る。
                BufferObject receivedBufferObj = client.PopRecievedQueue();
                Data receivedData = BufferController.ResumeData(receivedBufferObj) as Data;
                receivedBufferObj.Discard();

                receivedBuffer.Clear();

                if (receivedData.Frame != frame - delay)
                {
                    throw new Exception("サーバーとのフレームずれエラー");
                }

                int index = 0;

                //新しいクライアント
                int new_client_length = BitConverter.ToInt32(receivedData.Buffer, index);
                index += 4;
                for (int i = 0; i < new_client_length; i++)
                {
                    int id = BitConverter.ToInt32(receivedData.Buffer, index);
                    index += 4;
                    if (OnAddClient != null)
                    {
                        OnAddClient(id);
                    }
                }

                //抜けたクライアント
                int removed_client_length = BitConverter.ToInt32(receivedData.Buffer, index);
                index += 4;
                for (int i = 0; i < removed_client_length; i++)
                {
                    int id = BitConverter.ToInt32(receivedData.Buffer, index);
                    index += 4;
                    if (OnRemoveClient != null)
                    {
                        OnRemoveClient(id);
                    }
                }

                //受け取ったデータ
                int received_buffer_count = BitConverter.ToInt32(receivedData.Buffer, index);
                index += 4;
                for (int i = 0; i < received_buffer_count; i++)
                {
                    int id = BitConverter.ToInt32(receivedData.Buffer, index);
                    index += 4;
                    int buffer_length = BitConverter.ToInt32(receivedData.Buffer, index);
                    index += 4;
                    CheckLength(receivedData.Buffer, index, buffer_length);
                    byte[] data_bytes = new byte[buffer_length];
                    Array.Copy(receivedData.Buffer, index, data_bytes, 0, buffer_length);
                    index += buffer_length;

                    receivedBuffer.Add(id, data_bytes);
                }

                int server_buffer_length = BitConverter.ToInt32(receivedData.Buffer, index);
                index += 4;
                CheckLength(receivedData.Buffer, index, server_buffer_length);
                receivedServerBuffer = new byte[server_buffer_length];
                Array.Copy(receivedData.Buffer, index, receivedServerBuffer, 0, server_buffer_length);
                index += server_buffer_length;

                frame++;
            }
            return true;
        }

        /// <summary>
        /// 終了。
        /// </summary>
        public void Stop()
        {
            lock (lockObj)
            {
                PrivateStop();
            }
        }

        /// <summary>
        /// 終了。
        /// </summary>
        private void PrivateStop()
        {
            if (State == ClientState.Connecting && socket != null)
            {

                Socket _socket = socket;
                IAsyncResult _connectResult = connectResult;

                Thread closeThread = new Thread(delegate()
                {
                    try
                    {
                        _socket.EndConnect(_connectResult);//これがないとWARNINGが出る。
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                    _socket.Close();
                });

                closeThread.Start();

                socket = null;
                connectResult = null;

                Thread.Sleep(16);
            }

            if (client != null)
            {
                client.Stop();
                client = null;
                State = ClientState.Disconnect;
                if (ID >= 0 && OnDisconnect != null)
                {
                    OnDisconnect(this);
                }
            }
            Console.WriteLine(ToString() + "Stop");
        }

        /// <summary>
        /// 送るバッファを設定する。
        /// </summary>
        /// <param name="buf">送るバッファ。</param>
        public void SetSentBuffer(byte[] buf)
        {
            sentBuffer = buf;
        }

        /// <summary>
        /// ＩＤをキーとした受信したバッファのディクショナリを取得します。
        /// </summary>
        /// <returns>受信したバッファのディクショナリ。</returns>
        public IDictionary<int, byte[]> GetReceivedBuffer()
        {
            return receivedBuffer;
        }

        /// <summary>
        /// サーバーから受け取ったバッファをbyte配列で取得する。
        /// </summary>
        /// <returns>サーバーから受け取ったバッファ。</returns>
        public byte[] GetReceivedServerBuffer()
        {
            return receivedServerBuffer;
        }

        /// <summary>
        /// データ受信。
        /// </summary>
        private void ReceiveBuffer()
        {
        }

        /// <summary>
        /// 接続開始。
        /// </summary>
        private void StartConnect()
        {
            lock (lockObj)
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                WriteLine("Client : id = {0}: Socket Create.", ID);

                IPEndPoint ipendpoint = new IPEndPoint(ipaddress, port);
                connectResult = socket.BeginConnect(ipendpoint, OnConnectSocket, null);
                WriteLine("Client : id = {0} : Socket BeginConnect IPAddress = {1} Port = {2}", ID, ipaddress, port);
            }
        }

        /// <summary>
        /// 接続完了。
        /// </summary>
        /// <param name="ar">非同期結果。</param>
        private void OnConnectSocket(IAsyncResult ar)
        {
            lock (lockObj)
            {
                try
                {
                    connectResult = null;
                    socket.EndConnect(ar);
                    //タイムアウト設定。
                    socket.SendTimeout = 5000;
                    socket.ReceiveTimeout = 5000;

                    try
                    {
                        List<byte[]> byteArrays = new List<byte[]>();
                        byteArrays.Add(BitConverter.GetBytes(VersionID));

                        byte[] passwordBytes = Encoding.UTF8.GetBytes(Password);
                        if (passwordBytes.Length > 32)
                        {
                            passwordBytes = passwordBytes.Take(32).ToArray();
                        }

                        byteArrays.Add(BitConverter.GetBytes(passwordBytes.Length));

                        if (passwordBytes.Length > 0)
                        {
                            byteArrays.Add(passwordBytes);
                        }

                        byte[] d = byteArrays.SelectMany(a => a).ToArray();

                        socket.Send(d);

                        byte[] resultBuffer = new byte[4];
                        socket.Receive(resultBuffer, 4, SocketFlags.None);

                        if (BitConverter.ToInt32(resultBuffer, 0) != 1)
                        {
                            throw new Exception("接続失敗");
                        }
                    }
                    catch (Exception)
                    {
                        connectResult = null;
                        socket = null;
                        State = Network.MultiPlayer.ClientState.Disconnect;
                        return;
                    }

                    //タイムアウト解除。
                    socket.SendTimeout = 0;
                    socket.ReceiveTimeout = 0;

                    State = Network.MultiPlayer.ClientState.Connected;

                    client = new InternalClient(-1, socket);
                    client.PrintsDebug = PrintsDebug;
                    client.Start();

                }
                catch
                {
                    connectResult = null;
                    socket = null;
                    State = Network.MultiPlayer.ClientState.Disconnect;
                }
            }
        }

        public override string ToString()
        {
            return "Client : id = " + ID.ToString() + " : ";
        }

        private static void CheckLength(byte[] buffer, int index, int length)
        {
            if (length < 0 || index < 0 || index > buffer.Length || length > buffer.Length - index)
            {
                throw new Exception("受信データ長エラー");
            }
        }

        private void WriteLine(string format, params object[] args)
        {
            if (PrintsDebug)
            {
                Console.WriteLine(format, args);
            }
        }

        #endregion

    }

    #endregion
    //----------------------------------------------------------------------------
    #region InitializeData
    public class InitializeData
    {
        public int ID { get; set; }
        public int Frame { get; set; }
        public int Delay { get; set; }
        public byte[] Buffer { get; set; }
    }
    #endregion
    //----------------------------------------------------------------------------
    #region Data
    public class Data
    {
        public int Frame { get; set; }
        public byte[] Buffer { get; set; }
        public Data()
        {
            Frame = 0;
            Buffer = new byte[0];
        }
    }
    #endregion
    //----------------------------------------------------------------------------
    #region RTTData
    public class RTTData
    {
        public int ID { get; set; }
        public bool IsReturn { get; set; }
        public RTTData()
        {
            ID = 0;
            IsReturn = false;
        }
        public RTTData(int id, bool isReturn)
        {
            ID = id;
            IsReturn = isReturn;
        }
    }
    #endregion
}
