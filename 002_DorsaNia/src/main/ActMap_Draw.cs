using System;

using umw;

namespace DorsaNia.Game.Main
{
    partial class ActMap
    {
        /// <summary>
        /// 周囲8マス。左上から時計回りで、CreateTranslucentMap の exists の添字の順
        /// </summary>
        private static readonly int[] aroundX = { -1, 0, 1, 1, 1, 0, -1, -1 };
        /// <summary>
        /// Direction j maps to bit j of the mask built in DrawMap.
        /// </summary>
        private static readonly int[] aroundY = { -1, -1, -1, 0, 1, 1, 1, 0 };

        /// <summary>
        /// 画面内のマップチップのポリゴンを作る。
        /// GetChipFrame の値が大きい隣のチップは、境目を mapTranslucentValues でぼかして重ねる。
        /// </summary>
        private void DrawMap()
        {
            this.polygonsCount = 0;
            var n = this.main.DrawnUserNumber;
            var around = new int[8];

            for (var y = 0; y < this.map.MapSize; y++)
            {
                for (var x = 0; x < this.map.MapSize; x++)
                {
                    // A negative value means nothing is drawn here, and it is never overlaid.
                    var v = GetChipFrame(x, y);
                    if (v < 0) continue;

                    // 画面外
                    int sx, sy;
                    Utls.MapPostoScreenPos(out sx, out sy, x * 32 + 16, y * 32 + 16);
                    sx -= this.main.XinAllScreen[n];
                    sy -= this.main.YinAllScreen[n];
                    // The cull uses the chip centre with margins, so chips only partly on screen
                    // are kept.
                    if (sx < -64 || sx > 864 || sy < -32 || sy > 632) continue;

                    AddPolygon(x, y, v, new RectF(0, 0, 1, 1), null, 0);

                    for (var j = 0; j < 8; j++)
                    {
                        around[j] = GetChipFrame(x + aroundX[j], y + aroundY[j]);
                    }

                    // 値の小さい順に重ねる
                    var w = v;
                    // Each pass takes the smallest neighbour value above the previous one, so
                    // overlays go in ascending value. All directions sharing that value form one
                    // mask; for example, v=1 with neighbours 3 and 5 draws layer 3, then layer 5.
                    while (true)
                    {
                        var next = int.MaxValue;
                        foreach (var a in around)
                        {
                            if (a > w && a < next) next = a;
                        }
                        if (next == int.MaxValue) break;
                        w = next;

                        var mask = 0;
                        for (var j = 0; j < 8; j++)
                        {
                            if (around[j] == w) mask |= 1 << j;
                        }
                        foreach (var t in this.mapTranslucentValues[mask])
                        {
                            // A priority of 1 + w puts higher values above lower ones and above
                            // the base tile at 0.
                            AddPolygon(x, y, w, t.Item1, t.Item2, 1 + w);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// チップ (x, y) の rect の部分 (チップを 1x1 とした範囲) に GetChipFrame の値 value の絵を置く。
        /// alphas は rect の左上・右上・左下・右下の不透明度 (null なら不透明)。
        /// </summary>
        private void AddPolygon(int x, int y, int value, RectF rect, Single[] alphas, int drawingPriority)
        {
            // Polygons beyond the buffer's capacity are dropped.
            if (this.polygonsCount >= this.polygonsParamater.Length) return;

            // value = chipID * 2 - 1 + (1:探索済み, 2:見えている)
            var textures = this.map.Material.Materials[value / 2];
            // The texture frame advances every 8 MapTime ticks and cycles through the list.
            var texture = textures[this.map.MapTime / 8 % textures.Length];
            // Visible chips give odd values and draw at full brightness; explored ones give even
            // values and draw at half. For chipID 3, values are 6 and 7, and both give index 3.
            var bright = value % 2 == 1 ? 1.0f : 0.5f;

            var mx0 = (x + rect.X) * 32;
            var my0 = (y + rect.Y) * 32;
            var mx1 = mx0 + rect.Width * 32;
            var my1 = my0 + rect.Height * 32;

            var n = this.main.DrawnUserNumber;
            var p = this.polygonsParamater;
            var i = this.polygonsCount;
            p[i].Position0 = ToScreen(mx0, my0, n);
            p[i].Position1 = ToScreen(mx1, my0, n);
            p[i].Position2 = ToScreen(mx0, my1, n);
            p[i].Position3 = ToScreen(mx1, my1, n);
            p[i].Src = new RectF(rect.X * texture.Size.X, rect.Y * texture.Size.Y, rect.Width * texture.Size.X, rect.Height * texture.Size.Y);
            p[i].Color0 = new Color(bright, bright, bright, alphas == null ? 1 : alphas[0]);
            p[i].Color1 = new Color(bright, bright, bright, alphas == null ? 1 : alphas[1]);
            p[i].Color2 = new Color(bright, bright, bright, alphas == null ? 1 : alphas[2]);
            p[i].Color3 = new Color(bright, bright, bright, alphas == null ? 1 : alphas[3]);
            p[i].Texture = texture;
            p[i].AlphaBlend = AlphaBlend.Trans;
            p[i].DrawingPriority = drawingPriority;
            this.polygonsCount++;
        }

        private Vector2D ToScreen(float mx, float my, int n)
        {
            // Isometric projection: map (32, 0) becomes (32, -16) before the screen offset.
            return new Vector2D(mx - my - this.main.XinAllScreen[n], (-mx - my) * 0.5f - this.main.YinAllScreen[n]);
        }
    }
}
