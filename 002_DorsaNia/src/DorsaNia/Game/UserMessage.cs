/*
 * Holds one player command and converts it to and from a compact byte layout of at most
 * MaxMessageSize bytes. Every message starts with the type byte and the two int screen
 * coordinates. SendMessage then adds an int byte length and the UTF-16 text. Every other type
 * except None adds a short ID count, that many short IDs, two float positions, a short TargetID, a
 * one-byte shift flag and a short ButtonID. SetUserMessageFromBinary calls Reset before reading,
 * so fields the data does not carry take their default values.
 */
using System;
using System.Text;

namespace DorsaNia.Game
{
    class UserMessage
    {
        public const int MaxTextSize = 28;
        /// <summary>
        /// Size of the scratch buffer GetUserMessageBinary writes into. A command with all 40 IDs
        /// needs 9 + 2 + 80 + 13 = 104 bytes, and text of n UTF-16 units needs 13 + 2n.
        /// </summary>
        public const int MaxMessageSize = 188;

        /// <summary>
        /// A short because it is written as two bytes; -1 means no target, as Reset sets it.
        /// </summary>
        private short targetID = -1;
        private short buttonID;
        public MessageType Type;
        /// <summary>
        /// Up to 40 object IDs, with -1 marking an empty slot. Each ID is written as a short, so
        /// only values in short range survive.
        /// </summary>
        public int[] ID = new int[40];
        public int ScreenX;
        public int ScreenY;
        public string Message = string.Empty;
        /// <summary>
        /// Number of leading ID slots that get written, counted up to the last slot that is not -1.
        /// </summary>
        private short IDUsed = 0;
        public float PositionX;
        public float PositionY;
        public bool IsShift = false;

        /// <summary>
        /// 内部利用のためAgeオブジェクトを指さない数字
        /// </summary>
        public int TargetID
        {
            get
            {
                return targetID;
            }
            set
            {
                // short.MaxValue and short.MinValue are rejected along with everything outside
                // short, so the accepted range is -32767 to 32766.
                if (value >= short.MaxValue) throw new Exception();
                if (value <= short.MinValue) throw new Exception();
                targetID = (short)value;
            }
        }

        /// <summary>
        /// ボタンが押されたIDなら
        /// </summary>
        public int ButtonID
        {
            get
            {
                return buttonID;
            }
            set
            {
                if (value >= short.MaxValue) throw new Exception();
                if (value <= short.MinValue) throw new Exception();
                buttonID = (short)value;
            }
        }

        /// <summary>
        /// Backed by byte, so the type fits the first byte of the binary layout.
        /// </summary>
        public enum MessageType : byte
        {
            None = 0,
            SelectNewBuildingPosition = 1,
            Cancel = 2,
            Flare = 3,
            SendMessage = 4,
            SelectNewUnit = 5,//右クリックユニット
            SelectNewBuilding = 6,//右クリック建物
            AddNumberedUnits = 7,//数字付きユニット選択？ //未対応
            AddNumberedBuildings = 8,//数字付き建物選択？ //未対応
            SelectNewPosition = 9,//右クリック位置
            SelectNewResource = 10,//右クリック鉱山
            SelectAddUnit = 11,//Shift+左クリックでユニットをセレクトに足す
            SelectRemoveUnit = 12,//Shift+左クリックでユニットをセレクトから引く
            SelectAddBuilding = 13,//Shift+左クリックで建物をセレクトに足す
            SelectRemoveBuilding = 14,//Shift+左クリックで建物をセレクトから引く //実際のゲームリプレイでは登場しなかった
            SelectStation = 15,//未対応
            AddPosition = 16,//Shiftと右クリック
            SelectTargetUnit = 17,
            SelectTargetBuilding = 18,//右クリック調査支部
            SelectTargetResource = 19,
            SelectTargetPosition = 20,
            SelectCPUTargetBuilding = 21,
            OutUnit = 22,
            OutAllUnit = 23,
            NumberingUnit = 24,
            NumberingBuilding = 25,
            PushButton = 26,
            PushMiddleCancelButton = 27,
            SelectStartWallPosition = 28,
            CheatAddResource0 = 29,
            CheatAddResource1 = 30,
            CheatAddResource2 = 31,
            CheatAddResource3 = 32,
            CheatOpenMap = 33,//チートコード：マップを見れるようにする
            CheatAllFarmerQuickly = 34,//チートコード：すべての農民が超スピードで行動する
            CheatSeikimatu = 35,//チートコード
            GiveUp = 36,
        }

        /// <summary>
        /// Restores the empty state: all IDs -1, positions at -10000, no text, targetID and
        /// buttonID at -1 and Type None. ScreenX and ScreenY keep their values.
        /// </summary>
        public void Reset()
        {
            IDUsed = 0;
            for (int i = 0; i < ID.Length; i++)
                ID[i] = -1;
            PositionX = -10000;
            PositionY = -10000;
            Message = string.Empty;
            targetID = -1;
            IsShift = false;
            buttonID = -1;
            Type = MessageType.None;
        }

        /// <summary>
        /// Copies every field except Message, ScreenX and ScreenY. IDs are copied element by
        /// element, so the two messages keep separate arrays.
        /// </summary>
        public void PartCopy(UserMessage u)
        {
            for (int i = 0; i < ID.Length; i++)
                ID[i] = u.ID[i];
            buttonID = u.buttonID;
            IDUsed = u.IDUsed;
            IsShift = u.IsShift;
            targetID = u.targetID;
            PositionX = u.PositionX;
            PositionY = u.PositionY;
            Type = u.Type;
        }

        public void SetUserMessageFromBinary(byte[] b)
        {
            // Reset runs first, so a null or empty array, or a None message, leaves no fields
            // behind from an earlier message.
            Reset();

            if (b == null || b.Length == 0) return;

            int current_point = 0;

            // [0] メッセージ種別
            Type = (MessageType)b[current_point];
            ++current_point;

            // [1-4] スクリーン座標X
            ScreenX = BitConverter.ToInt32(b, current_point);
            current_point += 4;

            // [5-8] スクリーン座標Y
            ScreenY = BitConverter.ToInt32(b, current_point);
            current_point += 4;

            // ここからメッセージ毎
            if (Type == MessageType.None) return;
            else if (Type == MessageType.SendMessage)
            {
                // SendMessage
                int length = BitConverter.ToInt32(b, current_point);
                current_point += 4;
                // length is a byte count, not a character count, matching what
                // GetUserMessageBinary writes.
                Message = Encoding.Unicode.GetString(b, current_point, length);
                current_point += length;
            }
            else
            {
                // [9-12] 適用IDの個数
                IDUsed = BitConverter.ToInt16(b, current_point);
                current_point += sizeof(short);

                // [13-52] ID[40]
                for (int i = 0; i < IDUsed; i++)
                {
                    ID[i] = BitConverter.ToInt16(b, current_point);
                    current_point += sizeof(short);
                }
                // Slots past IDUsed are set to -1, so trailing IDs left out of the data read back
                // as empty.
                for (int i = IDUsed; i < 40; i++)
                {
                    ID[i] = -1;
                }

                // [53-56] 座標
                PositionX = BitConverter.ToSingle(b, current_point);
                current_point += 4;

                // [57-60] 座標
                PositionY = BitConverter.ToSingle(b, current_point);
                current_point += 4;

                // [61-62] TargetID
                targetID = BitConverter.ToInt16(b, current_point);
                current_point += 2;

                // [63] シフト押してるか
                IsShift = BitConverter.ToBoolean(b, current_point);
                // ButtonID is set next through its property, so a stored 32767 or -32768 throws
                // there, whereas targetID above is written to its field directly.
                ++current_point;

                // [64-65] ボタンID
                ButtonID = BitConverter.ToInt16(b, current_point);
                current_point += 2;
            }
        }

        /// <summary>
        /// Fills a MaxMessageSize scratch buffer and returns a copy trimmed to the bytes actually
        /// written, so a None message is 9 bytes long.
        /// </summary>
        public byte[] GetUserMessageBinary()
        {
            byte[] ret = new byte[MaxMessageSize];

            int current_point = 0;

            // [0] メッセージ種別
            ret[current_point] = (byte)Type;
            ++current_point;

            // [1-4]
            BitConverter.GetBytes(ScreenX).CopyTo(ret, current_point);
            current_point += 4;

            // [5-8]
            BitConverter.GetBytes(ScreenY).CopyTo(ret, current_point);
            current_point += 4;

            // ここからメッセージ毎
            if (Type == MessageType.None) ;
            else if (Type == MessageType.SendMessage)
            {
                // SendMessage
                byte[] arr = Encoding.Unicode.GetBytes(Message);


                BitConverter.GetBytes(arr.Length).CopyTo(ret, current_point);
                current_point += 4;

                // CopyTo throws when the encoded text is longer than the 175 bytes left after the
                // 13-byte prefix, that is, more than 87 UTF-16 units.
                arr.CopyTo(ret, current_point);
                current_point += arr.Length;
            }
            else
            {
                // [9-12]
                // メモ. IDの個数
                for (int i = 0; i < 40; i++)
                {
                    // The count stops at the last non-empty slot, so empty slots in between are
                    // still written. IDs 5, -1, 7 followed by -1s give IDUsed 3 and write 5, -1,
                    // 7.
                    if (ID[i] != -1)
                    {
                        IDUsed = (short)(i + 1);
                    }
                }

                BitConverter.GetBytes(IDUsed).CopyTo(ret, current_point);
                current_point += 2;

                // [13-52]
                // ID
                for (int i = 0; i < IDUsed; i++)
                {
                    // The cast to short keeps only the low 16 bits of each ID.
                    BitConverter.GetBytes((short)ID[i]).CopyTo(ret, current_point);
                    current_point += 2;
                }

                // [53-56]
                BitConverter.GetBytes((float)PositionX).CopyTo(ret, current_point);
                current_point += 4;

                // [57-60]
                BitConverter.GetBytes((float)PositionY).CopyTo(ret, current_point);
                current_point += 4;

                // [61-62]
                BitConverter.GetBytes((short)targetID).CopyTo(ret, current_point);
                current_point += 2;

                // [63]
                BitConverter.GetBytes(IsShift).CopyTo(ret, current_point);
                ++current_point;

                // [64-65]
                BitConverter.GetBytes((short)buttonID).CopyTo(ret, current_point);
                current_point += 2;
            }

            byte[] re = new byte[current_point];
            Array.Copy(ret, 0, re, 0, current_point);

            return re;
        }

        /// <summary>
        /// Debug text that lists every field, including all 40 ID slots.
        /// </summary>
        public override string ToString()
        {
            string str = string.Empty;

            str += "(";
            str += "MessageType = " + Type.ToString() + " ";
            str += "IDUsed = " + IDUsed.ToString() + " ";
            str += "ID = (";
            foreach (var i in ID)
            {
                str += i.ToString() + ", ";
            }
            str += ") ";
            str += "PositionX = " + PositionX.ToString() + " ";
            str += "PositionY = " + PositionY.ToString() + " ";
            str += "Message = [" + Message.ToString() + "] ";
            str += "TargetID = " + TargetID.ToString() + " ";
            str += "IsShift = " + IsShift.ToString() + " ";
            str += "ButtonID = " + ButtonID.ToString() + " ";
            str += ")";

            return str;
        }
    }
}
