/*
 * Defines the network buffer message kinds, numbered 0 to 4, and the client connection states
 * Disconnect, Connecting and Connected.
 */
namespace brisarex.Network.MultiPlayer {
    internal enum BufferType : int {
        Unknown = 0,
        InitializeClient,
        Data,
        SendRTT,
        ReturnRTT
    }

    /// <summary>クライアントの接続状態</summary>
    public enum ClientState : int {
        /// <summary>未接続状態</summary>
        Disconnect = 0,
        /// <summary>接続中</summary>
        Connecting = 1,
        /// <summary>接続完了</summary>
        Connected = 2
    }
}
