using System.Net.Sockets;

namespace brisarex.Network.MultiPlayer {
    /// <summary>接続可能か判定する関数</summary>
    /// <param name="socket">対象ソケット</param>
    public delegate bool CanConnectEventHandler(Socket socket);
    /// <summary>初期化用バッファを返すデリゲート</summary>
    /// <param name="id">初期化をお願いする相手のID</param>
    public delegate byte[] GetInitializeBuffer(int id);
    /// <summary>接続を受け付け、新しくインスタンスが生成された際に発生するイベント</summary>
    /// <param name="id"></param>
    public delegate void OnAddClient(int id);

    /// <summary>接続通知用ハンドラ</summary>
    /// <param name="o"></param>
    public delegate void OnConnect(Client o);
    /// <summary>切断通知用ハンドラ</summary>
    /// <param name="o"></param>
    public delegate void OnDisconnect(Client o);
    /// <summary>インスタンス削除されるときに発生するイベント</summary>
    /// <param name="id"></param>
    public delegate void OnRemoveClient(int id);
    /// <summary>初期化用情報をセットするメソッド</summary>
    /// <param name="buffer"></param>
    public delegate void SetInitializeBuffer(byte[] buffer, Client client);
}
