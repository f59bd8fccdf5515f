/*
 * Holds one replay in static fields shared by the whole program: the game-select blob, one byte
 * array per recorded frame, the user count and the player names. Save writes an uncompressed
 * header of the int 20011, the user count and each name as a byte length plus UTF-16 bytes. A GZip
 * stream follows, holding the length-prefixed select blob, then the frame count, then each frame
 * with its int length before it. LoadHead reads only the header, while Load reads the header,
 * inflates the rest and rebuilds the blob and the frames. Reset clears the blob, frames and names
 * between replays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace DorsaNia.Game
{
    class ReplayData
    {
        private static byte[] game_select_data = null;
        private static List<byte[]> frame_data = new List<byte[]>();

        private static int userCount = 0;
        private static List<string> playerNames = new List<string>();

        public static void Reset()
        {
            game_select_data = null;
            frame_data.Clear();
            playerNames.Clear();
        }

        public static byte[] GetSelectData()
        {
            return game_select_data;
        }

        public static byte[] GetFrame(int n)
        {
            return frame_data[n];
        }

        public static int GetFrameCount()
        {
            return frame_data.Count;
        }

        public static int GetUserCount()
        {
            return userCount;
        }

        public static void SetUserCount(int count)
        {
            userCount = count;
        }

        public static ICollection<string> GetPlayerNames()
        {
            return playerNames;
        }

        public static void SetPlayerNames(ICollection<string> names)
        {
            playerNames.AddRange(names);
        }

        public static int VersionID
        {
            get;
            private set;
        }

        public static void SetSelectData(byte[] data)
        {
            // Stores the caller's array itself, unlike AddFrameData, which keeps a copy.
            game_select_data = data;
        }

        public static void AddFrameData(byte[] data)
        {
            // The frame is cloned, so the caller can reuse its buffer for the next frame.
            frame_data.Add((byte[])data.Clone());
        }

        /// <summary>
        /// SetSelectData must have been called first, since the select blob's Length is read here.
        /// </summary>
        public static void Save(string path)
        {
            List<byte[]> list = new List<byte[]>();

            // a. 始動時データ → byte[]
            list.Add(BitConverter.GetBytes(game_select_data.Length));
            list.Add(game_select_data);

            // b. フレームデータ → byte[]
            list.Add(BitConverter.GetBytes(frame_data.Count));
            foreach (byte[] data in frame_data)
            {
                list.Add(BitConverter.GetBytes(data.Length));
                list.Add(data);
            }

            // a, bのデータ領域をバイナリ列に変換
            byte[] all_data = CreateArray<byte>(list);

            // ファイルに保存
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
            {
                // ナレッジを書き込む
                fs.Write(BitConverter.GetBytes(20011), 0, sizeof(int));
                // The header lists exactly userCount names, so playerNames must hold at least that
                // many.
                fs.Write(BitConverter.GetBytes(userCount), 0, sizeof(int));
                for (int i = 0; i < userCount; i++)
                {
                    // Each name is written as its byte count, followed by its Encoding.Unicode
                    // bytes, two per UTF-16 code unit.
                    byte[] data2 = System.Text.Encoding.Unicode.GetBytes(playerNames[i]);
                    fs.Write(BitConverter.GetBytes(data2.Length), 0, sizeof(int));
                    fs.Write(data2, 0, data2.Length);
                }

                // 圧縮されたリプレイデータを出力[] ストリームにデータを書く
                using (GZipStream stream = new GZipStream(fs, CompressionMode.Compress))
                {
                    try
                    {
                        stream.Write(all_data, 0, all_data.Length);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the header into VersionID, userCount and playerNames, leaving the frames and
        /// select data untouched; returns false when the file doesn't exist.
        /// </summary>
        public static bool LoadHead(string path)
        {
            if (!File.Exists(path)) return false;

            FileStream fs = new FileStream(path, FileMode.Open);
            byte[] buffer = new byte[1024];

            fs.Read(buffer, 0, sizeof(int) * 2);
            VersionID = BitConverter.ToInt32(buffer, 0);
            int cnt = BitConverter.ToInt32(buffer, sizeof(int));
            userCount = cnt;
            playerNames.Clear();
            for (int i = 0; i < userCount; i++)
            {
                fs.Read(buffer, 0, sizeof(int));
                int length = BitConverter.ToInt32(buffer, 0);
                fs.Read(buffer, 0, length);
                string ss = System.Text.Encoding.Unicode.GetString(buffer, 0, length);
                playerNames.Add(ss);
            }

            fs.Close();
            return true;
        }

        /// <summary>
        /// Frames are appended to frame_data, so call Reset first to drop an earlier replay.
        /// Returns false when the file is missing or decompression throws.
        /// </summary>
        public static bool Load(string path)
        {
            if (!File.Exists(path)) return false;

            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] buffer = new byte[1024];

            // ナレッジを読み込む
            fs.Read(buffer, 0, sizeof(int) * 2);
            // The first int, which is 20011 in files written by Save, becomes VersionID.
            VersionID = BitConverter.ToInt32(buffer, 0);
            int cnt = BitConverter.ToInt32(buffer, sizeof(int));
            userCount = cnt;
            playerNames.Clear();
            for (int i = 0; i < userCount; i++)
            {
                fs.Read(buffer, 0, sizeof(int));
                int length = BitConverter.ToInt32(buffer, 0);
                fs.Read(buffer, 0, length);
                string ss = System.Text.Encoding.Unicode.GetString(buffer, 0, length);
                playerNames.Add(ss);
            }

            // ストリームからデータを取り出す
            byte[] all_data = null;
            using (GZipStream stream = new GZipStream(fs, CompressionMode.Decompress))
            {
                try
                {
                    List<byte[]> array_list = new List<byte[]>();

                    // The body is inflated in chunks of up to 102400 bytes. A shorter read is
                    // trimmed to its size, so the joined array has no padding.
                    byte[] buffer_in = new byte[102400];
                    int size;
                    while ((size = stream.Read(buffer_in, 0, buffer_in.Length)) > 0)
                    {
                        if (buffer_in.Length != size)
                        {
                            byte[] resize = new byte[size];
                            Array.Copy(buffer_in, 0, resize, 0, size);
                            buffer_in = resize;
                        }

                        array_list.Add(buffer_in);
                        // A fresh buffer each time, because array_list now holds the previous one.
                        buffer_in = new byte[102400];
                    }

                    // 読み出したバイナリ列をメモリ上に再現
                    all_data = CreateArray<byte>(array_list);
                }
                catch (Exception)
                {
                    fs.Close();
                    return false;
                }
            }

            // Parsing mirrors Save: an int length and the select bytes, an int frame count, then
            // an int length and the bytes for each frame. point is the running read offset.
            int point = 0;

            // a. 始動時データ
            int size_1 = BitConverter.ToInt32(all_data, point);
            point += 4;

            game_select_data = new byte[size_1];
            Array.Copy(all_data, point, game_select_data, 0, size_1);
            point += size_1;

            // b. フレームデータ
            int frame_count = BitConverter.ToInt32(all_data, point);
            point += 4;
            for (int i = 0; i < frame_count; i++)
            {
                int size_2 = BitConverter.ToInt32(all_data, point);
                point += 4;
                byte[] data = new byte[size_2];
                Array.Copy(all_data, point, data, 0, size_2);
                point += size_2;

                // メモリに記録
                frame_data.Add(data);
            }

            fs.Close();
            return true;
        }

        /// <summary>
        /// Joins the arrays in order into one new array. The first pass sums the lengths and the
        /// second copies each element; an empty input gives an empty array.
        /// </summary>
        public static T[] CreateArray<T>(T[][] ArrayArray)
        {
            int k = 0;
            T[] ret = null;

            // 容量を計算
            foreach (T[] array in ArrayArray)
            {
                k += array.Length; // 全体に足していく
            }

            // 結合用の配列を用意
            ret = new T[k];
            k = 0;

            // 配列の結合
            foreach (T[] array in ArrayArray)
            {
                foreach (T t in array)
                {
                    ret[k] = t;
                    k++;
                }
            }

            return ret;
        }

        /// <summary>
        /// List overload that forwards to the array version.
        /// </summary>
        public static T[] CreateArray<T>(List<T[]> ArrayList)
        {
            return CreateArray<T>(ArrayList.ToArray());
        }
    }
}
