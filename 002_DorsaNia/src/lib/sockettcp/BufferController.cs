/*
 * Converts the three message types to and from BufferObject payloads with BinaryWriter and
 * BinaryReader. The packet type travels in BufferObject.Type rather than in the payload, and
 * InternalClient adds the header on the wire. ResumeData must read fields in exactly the order
 * CreateData writes them.
 */
using System;
using System.IO;

namespace brisarex.Network.MultiPlayer
{
    //----------------------------------------------------------------------------
    #region BufferObject

    /// <summary>
    /// 送受信するひとつのパケット。
    /// 通信路上では [int 種類(BufferType)][int 長さ][データ] の形をとる。
    /// </summary>
    internal class BufferObject
    {
        /// <summary>
        /// パケットの種類。
        /// </summary>
        public BufferType Type { get; private set; }

        /// <summary>
        /// パケットの中身。
        /// </summary>
        public byte[] Buffer { get; private set; }

        public BufferObject(BufferType type, byte[] buffer)
        {
            Type = type;
            Buffer = buffer;
        }

        /// <summary>
        /// 使い終わったバッファを手放す。
        /// </summary>
        public void Discard()
        {
            // After this, Buffer is null for any later reader.
            Buffer = null;
        }
    }

    #endregion
    //----------------------------------------------------------------------------
    #region BufferController

    /// <summary>
    /// InitializeData, Data, RTTData と BufferObject の相互変換。
    /// </summary>
    internal static class BufferController
    {
        /// <summary>
        /// オブジェクトをパケットにする。
        /// </summary>
        public static BufferObject CreateData(object obj)
        {
            // The payload is built in memory, and BinaryWriter writes integers as 4 little-endian
            // bytes.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            BufferType type;

            if (obj is InitializeData)
            {
                InitializeData init = (InitializeData)obj;
                type = BufferType.InitializeClient;
                // ResumeData reads these three back with ReadInt32, followed by the
                // length-prefixed bytes.
                writer.Write(init.ID);
                writer.Write(init.Frame);
                writer.Write(init.Delay);
                WriteBytes(writer, init.Buffer);
            }
            else if (obj is Data)
            {
                Data data = (Data)obj;
                type = BufferType.Data;
                writer.Write(data.Frame);
                WriteBytes(writer, data.Buffer);
            }
            else if (obj is RTTData)
            {
                RTTData rtt = (RTTData)obj;
                // The direction is carried only by the packet type, and the payload holds just the
                // ID.
                type = rtt.IsReturn ? BufferType.ReturnRTT : BufferType.SendRTT;
                writer.Write(rtt.ID);
            }
            else
            {
                // Any other object throws instead of producing a packet.
                throw new ArgumentException("送れない型です : " + obj);
            }

            // ToArray copies only the bytes written, not the stream's spare capacity.
            return new BufferObject(type, stream.ToArray());
        }

        /// <summary>
        /// パケットをオブジェクトに戻す。
        /// </summary>
        /// <returns>InitializeData, Data, RTTData のいずれか。不明な種類ならnull。</returns>
        public static object ResumeData(BufferObject obj)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(obj.Buffer));
            switch (obj.Type)
            {
                case BufferType.InitializeClient:
                    // Reads the fields in the same order CreateData wrote them.
                    return new InitializeData { ID = reader.ReadInt32(), Frame = reader.ReadInt32(), Delay = reader.ReadInt32(), Buffer = ReadBytes(reader) };
                case BufferType.Data:
                    return new Data { Frame = reader.ReadInt32(), Buffer = ReadBytes(reader) };
                case BufferType.SendRTT:
                case BufferType.ReturnRTT:
                    // IsReturn is rebuilt from the packet type, because the payload holds only the
                    // ID.
                    return new RTTData(reader.ReadInt32(), obj.Type == BufferType.ReturnRTT);
            }
            // Unknown packet types give null, so callers must handle that case.
            return null;
        }

        private static void WriteBytes(BinaryWriter writer, byte[] buffer)
        {
            // A 3-byte buffer is written as length 3 plus 3 bytes, 7 bytes in all. A null buffer
            // is written as length 0 and comes back as an empty array, not null.
            if (buffer == null) buffer = new byte[0];
            writer.Write(buffer.Length);
            writer.Write(buffer);
        }

        private static byte[] ReadBytes(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            byte[] buffer = reader.ReadBytes(length);
            // BinaryReader.ReadBytes returns fewer bytes at the end of the stream instead of
            // throwing, so this check turns a truncated payload into an error.
            if (buffer.Length != length) throw new EndOfStreamException();
            return buffer;
        }
    }

    #endregion
}
