/*
 * Tracks garbage-collection counts per generation. On every 300th call to Update it reads
 * GC.CollectionCount for each generation and keeps the highest count seen in a static array.
 */
using System;
using System.Windows.Forms;
using umw;


namespace DorsaNia
{
    class GCDrawer
    {
        //Update の呼出回数 FPS 30 で frame 値ごとに監視
        const int frame = 300;
        /// <summary>
        /// geneleration_count is GC.MaxGeneration + 1, so every generation from 0 to MaxGeneration
        /// has a slot; count counts the calls to Update.
        /// </summary>
        static int geneleration_count, count;
        static int[] gen_count;

        //このクラス自体はSTATICメンバのみ所有
        //IDISPOSABLE 等は実装不要です。
        static GCDrawer()
        {
            //GCの世代数
            geneleration_count = GC.MaxGeneration + 1;
            //各世代の回数
            gen_count = new int[geneleration_count];
        }

        public static void Update()
        {
            // Samples on calls 0, 300, 600 and so on; at 30 calls per second that is once every
            // ten seconds.
            if (count % frame == 0)
            {
                for (int i = 0; i < geneleration_count; i++)
                {
                    //GCの回数
                    int cnt = GC.CollectionCount(i);

                    if (cnt > gen_count[i])
                    {
                        gen_count[i] = cnt;
                    }
                }
            }
            count++;
        }
    }
}
