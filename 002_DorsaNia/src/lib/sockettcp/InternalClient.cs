/*
 * Wraps one connected socket. Start launches a background thread that reads frames made of an
 * 8-byte header (type and payload length, each 4 bytes in BitConverter's machine byte order)
 * followed by the payload. RTT requests are answered directly on that thread, and RTT replies
 * update rtt. Every other packet is queued for the owner, which polls with GetReceivedQueueCount
 * and PopRecievedQueue. Sends can come from the owner and from the receive thread, so they are
 * serialized by sendLock. isConnected is cleared by Stop, by a failed send, and by the receive
 * thread when it ends.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace brisarex.Network.MultiPlayer
{
    //----------------------------------------------------------------------------
    #region InternalClient

    /// <summary>
    /// 接続済みソケットひとつ分の送受信。Client と Server の両方が使う。
    /// 受信は専用スレッドで行い、RTT計測のパケットはここで処理する。
    /// </summary>
    internal class InternalClient
    {
        #region プロパティ

        /// <summary>
        /// ＩＤを取得します。
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// 名前（デバッグ出力とスレッド名）。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// デバッグ出力を行うかどうか。
        /// </summary>
        public bool PrintsDebug { get; set; }

        /// <summary>
        /// 接続中かどうか。
        /// </summary>
        public bool IsConnected { get { return isConnected; } }

        /// <summary>
        /// 最後に計測した往復時間（ミリ秒）。未計測なら-1。
        /// </summary>
        public int RTT { get { return rtt; } }

        #endregion

        #region フィールド

        private Socket socket;
        private Thread thread;
        /// <summary>
        /// Filled by the receive thread and drained by the owner, both under a lock on the queue
        /// itself.
        /// </summary>
        private Queue<BufferObject> receivedQueue = new Queue<BufferObject>();
        /// <summary>
        /// Keeps whole frames from interleaving when the owner and the RTT reply on the receive
        /// thread send at the same time.
        /// </summary>
        private object sendLock = new object();
        /// <summary>
        /// Volatile so that the receive loop sees a write made by Stop or Send on another thread.
        /// It starts true because the socket arrives already connected.
        /// </summary>
        private volatile bool isConnected = true;
        private volatile int rtt = -1;
        /// <summary>
        /// Only the latest SendRTT time is kept, so a reply is measured against whichever request
        /// was sent last.
        /// </summary>
        private int rttSentTime;

        #endregion

        #region メソッド

        public InternalClient(int id, Socket socket)
        {
            ID = id;
            this.socket = socket;
            // Disables Nagle's algorithm so that small packets are sent without waiting to be
            // combined.
            socket.NoDelay = true;
            Name = id.ToString();
        }

        public void SetID(int id)
        {
            ID = id;
        }

        /// <summary>
        /// 受信スレッドを開始する。
        /// </summary>
        public void Start()
        {
            thread = new Thread(ReceiveThread);
            // A background thread does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Name = Name;
            thread.Start();
        }

        /// <summary>
        /// ソケットを閉じる。受信スレッドはそれで終わる。
        /// </summary>
        public void Stop()
        {
            isConnected = false;
            try
            {
                // Shutting down and closing makes the blocked Receive on the thread return or
                // throw, which ends the loop. Shutdown errors on an already broken or disposed
                // socket are ignored.
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            socket.Close();
        }

        /// <summary>
        /// パケットを送る。失敗したら切断状態になる。
        /// </summary>
        public void Send(BufferObject obj)
        {
            // A 5-byte payload becomes a 13-byte frame: the type at 0 to 3, the length at 4 to 7
            // and the payload at 8 to 12.
            byte[] d = new byte[8 + obj.Buffer.Length];
            BitConverter.GetBytes((int)obj.Type).CopyTo(d, 0);
            BitConverter.GetBytes(obj.Buffer.Length).CopyTo(d, 4);
            obj.Buffer.CopyTo(d, 8);
            lock (sendLock)
            {
                try
                {
                    socket.Send(d);
                }
                catch (Exception e)
                {
                    WriteLine("{0} : Send failed : {1}", Name, e.Message);
                    // A failed send does not throw to the caller, so callers learn of it only
                    // through IsConnected.
                    isConnected = false;
                }
            }
        }

        /// <summary>
        /// RTT計測のパケットを送る。相手の受信スレッドがすぐに送り返す。
        /// </summary>
        public void SendRTT()
        {
            // Stamped before sending, so the measured time includes the local send.
            rttSentTime = Environment.TickCount;
            Send(BufferController.CreateData(new RTTData(ID, false)));
        }

        public int GetReceivedQueueCount()
        {
            lock (receivedQueue)
            {
                return receivedQueue.Count;
            }
        }

        public BufferObject PopRecievedQueue()
        {
            lock (receivedQueue)
            {
                // Returns null when the queue is empty instead of throwing.
                return receivedQueue.Count > 0 ? receivedQueue.Dequeue() : null;
            }
        }

        private void ReceiveThread()
        {
            byte[] header = new byte[8];
            try
            {
                while (isConnected && Receive(socket, header))
                {
                    BufferType type = (BufferType)BitConverter.ToInt32(header, 0);
                    // A zero length gives an empty array that Receive fills at once. A negative
                    // length makes the array creation throw OverflowException, which the catch
                    // below turns into a disconnect.
                    byte[] buffer = new byte[BitConverter.ToInt32(header, 4)];
                    if (!Receive(socket, buffer)) break;

                    BufferObject obj = new BufferObject(type, buffer);
                    if (type == BufferType.SendRTT)
                    {
                        RTTData data = (RTTData)BufferController.ResumeData(obj);
                        // Echoes the received ID back as a reply. Sending from this thread is why
                        // Send takes sendLock.
                        Send(BufferController.CreateData(new RTTData(data.ID, true)));
                    }
                    else if (type == BufferType.ReturnRTT)
                    {
                        // A request sent at tick 1000 and answered at tick 1045 gives an RTT of
                        // 45.
                        rtt = Environment.TickCount - rttSentTime;
                    }
                    else
                    {
                        // All other types, including unknown ones, are queued. ResumeData later
                        // returns null for unknown types.
                        lock (receivedQueue)
                        {
                            receivedQueue.Enqueue(obj);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLine("{0} : Receive failed : {1}", Name, e.Message);
            }
            // Reached on every exit from the loop, so IsConnected becomes false whenever the
            // thread ends.
            isConnected = false;
            WriteLine("{0} : Disconnected.", Name);
        }

        /// <summary>
        /// バッファが埋まるまで受信する。相手が閉じたらfalse。
        /// </summary>
        internal static bool Receive(Socket socket, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                // Socket.Receive may return fewer bytes than asked, so an 8-byte header arriving
                // as 3 and then 5 bytes needs two passes. A return of 0 means the peer closed the
                // connection.
                int size = socket.Receive(buffer, offset, buffer.Length - offset, SocketFlags.None);
                if (size <= 0) return false;
                offset += size;
            }
            return true;
        }

        private void WriteLine(string format, params object[] args)
        {
            // Output goes to the console only when PrintsDebug is set.
            if (PrintsDebug)
            {
                Console.WriteLine(format, args);
            }
        }

        #endregion
    }

    #endregion
}
