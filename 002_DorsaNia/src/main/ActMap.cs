/*
 * Keeps a per-tile visibility cache for the player shown on screen and turns it into polygons for
 * the field and colored points for the minimap. On update, one background worker rebuilds the
 * cache once every 30 updates and a second worker then runs DrawMap. OnUpdate and OnDraw each spin
 * until the relevant worker is idle, so neither worker is started while it is still running and
 * drawing waits for the current DrawMap pass. The constructor precomputes 256 translucent edge
 * patterns, one per 8-neighbour bitmask, and a lookup from minimap points to tiles. ResetCache
 * makes the next update rebuild the cache.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using umw;

namespace DorsaNia.Game.Main
{
    partial class ActMap : Actor2D
    {
        /// <summary>
        /// Fixed buffer of 8192 polygon entries; OnDraw passes only the first polygonsCount of them
        /// to DrawPolygons.
        /// </summary>
        private Polygon2DParamater[] polygonsParamater = new Polygon2DParamater[8192];

        private Map map;
        private GameMain main;

        private BackgroundWorker createCacheWorker;
        private BackgroundWorker drawMapWorker;
        private int polygonsCount = 0;

        /// <summary>
        /// One entry per tile at index x + MapSize * y: 2 seen now, 1 searched before, 0 never
        /// seen.
        /// </summary>
        private int[] mapShownCache;
        /// <summary>
        /// The cache is rebuilt when the update counter is a multiple of this, so once every 30
        /// updates.
        /// </summary>
        private const int map_cache_generation_times = 30;
        private int map_cache_generation_count = 0;

        /// <summary>
        /// Indexed by an 8-bit neighbour mask (0..255); each entry is the list of sub-rectangles
        /// and corner weights built by CreateTranslucentMap.
        /// </summary>
        private Tuple<RectF, Single[]>[][] mapTranslucentValues;
        /// <summary>
        /// Pairs of (minimap point, tile) built once from the map passed in.
        /// </summary>
        private Tuple<Point2D, Point2D>[] minimapPosToMapChip;

        public ActMap(Map m, ScnGame scnGame)
        {
            this.Priority = 0;
            scnGame.SceneField.AddActor(this);
            // Built before this.map is assigned, so it reads the argument m directly.
            this.minimapPosToMapChip = CalcMinimapPosToMapChip(m);

            this.mapTranslucentValues = new Tuple<RectF, Single[]>[0x100][];

            // Bit j of i becomes ary[j]; for example i = 5 sets ary[0] and ary[2] and leaves the
            // other six false.
            for (var i = 0; i < 0x100; i++)
            {
                bool[] ary = new bool[8];
                var n = 1;
                for (var j = 0; j < 8; j++)
                {
                    ary[j] = (i & n) > 0;
                    n *= 2;
                }

                this.mapTranslucentValues[i] = CreateTranslucentMap(ary);
            }

            this.DrawingPriority = 0;
            this.map = m;
            this.main = scnGame.Main;

            // Sized before the first rebuild; until the worker fills it, every tile reads as 0
            // (unseen).
            this.mapShownCache = new int[map.MapSize * map.MapSize];
            this.createCacheWorker = new BackgroundWorker();
            this.createCacheWorker.DoWork += new DoWorkEventHandler(CreateMapCache);

            this.drawMapWorker = new BackgroundWorker();
            this.drawMapWorker.DoWork += this.DrawMap;
        }

        public void ResetCache()
        {
            // A count of 0 satisfies the modulo test in OnUpdate, so the cache is rebuilt on the
            // very next update.
            this.map_cache_generation_count = 0;
        }

        public override void OnUpdate()
        {
            // On the first call the count is 0, so the cache is always built on the first update.
            if(this.map_cache_generation_count % map_cache_generation_times == 0)
            {
                while(this.createCacheWorker.IsBusy) Thread.Sleep(1);
                // The spin-wait above is needed because starting a BackgroundWorker that is still
                // busy throws InvalidOperationException.
                this.createCacheWorker.RunWorkerAsync();
            }
            this.map_cache_generation_count ++;

            while(this.drawMapWorker.IsBusy) Thread.Sleep(1);
            // DrawMap is started every update, regardless of whether a cache rebuild was also
            // started.
            this.drawMapWorker.RunWorkerAsync();
        }

        public override void OnDraw()
        {
            while(this.drawMapWorker.IsBusy) Thread.Sleep(1);

            // Runs only after the spin-wait sees the draw worker idle, so the buffer and count are
            // read after DrawMap has finished.
            this.DrawPolygons(this.polygonsParamater, this.polygonsCount);
        }

        /// <summary>
        ///    -1: マップチップなし
        /// </summary>
        private int GetChipFrame(int x, int y)
        {
            // 地図上いない
			if (x >= this.map.MapSize || y >= this.map.MapSize ||
                x < 0 || y < 0)
            {
                return -1;
            }
            // A state of 0 means the tile has never been seen, so no chip is drawn for it.
            var mapStat = this.mapShownCache[x + this.map.MapSize * y];
            if (mapStat == 0) return -1;

            var chipID = this.map.Tiles[this.map.MapSize * y + x].chipID;

            // Each chip ID has two frames, picked by the state: for chipID 3, a searched tile (1)
            // gives 6 and a visible tile (2) gives 7.
            return (chipID * 2 - 1) + mapStat;
        }

        private void CreateMapCache()
        {
            for (var y = 0; y < map.MapSize; y++)
            {
                for (var x = 0; x < map.MapSize; x++)
                {
                    // Being visible now takes precedence over having been searched, so a tile that
                    // is both is stored as 2.
                    if (Utls.SeeObj(x, y, this.main.DrawnUserNumber, main.map))
                    {
                        mapShownCache[x + map.MapSize * y] = 2;
                    }
                    else
                    {
                        if (Utls.SearchedObj(x, y, this.main.DrawnUserNumber, main.map))
                        {
                            mapShownCache[x + map.MapSize * y] = 1;
                        }
                        else
                        {
                            mapShownCache[x + map.MapSize * y] = 0;
                        }
                    }
                }
            }
        }

        private void CreateMapCache(object sender, DoWorkEventArgs e)
        {
            this.CreateMapCache();
        }

        private void DrawMap(object sender, DoWorkEventArgs e)
        {
            this.DrawMap();
        }

        /// <summary>
        /// Builds a 5x5 grid of point weights, vs[x][y], from the neighbour flags, then cuts the
        /// unit square into a 4x4 grid of quarter-size cells. Flags are numbered clockwise from
        /// top-left: 0 TL, 1 T, 2 TR, 3 R, 4 BR, 5 B, 6 BL, 7 L. The loops below use vs[x][y] or
        /// vs[y][x], but each fills the edge named by its flag.
        /// </summary>
        private Tuple<RectF, Single[]>[] CreateTranslucentMap(bool[] exists)
        {
            var vs = new int[5][];
            for (var i = 0; i < 5; i++) vs[i] = new int[5];

            // 片側
            if (exists[1])
            {
                // Top edge: the row y = 0 across all x.
                for (var y = 0; y < 1; y++)
                {
                    for (var x = 0; x < 5; x++)
                    {
                        vs[x][y] = 4;
                    }
                }
            }
            if (exists[3])
            {
                for (var x = 0; x < 5; x++)
                {
                    for (var y = 4; y < 5; y++)
                    {
                        vs[y][x] = 4;
                    }
                }
            }
            if (exists[5])
            {
                for (var y = 4; y < 5; y++)
                {
                    for (var x = 0; x < 5; x++)
                    {
                        vs[x][y] = 4;
                    }
                }
            }
            if (exists[7])
            {
                for (var x = 0; x < 5; x++)
                {
                    for (var y = 0; y < 1; y++)
                    {
                        vs[y][x] = 4;
                    }
                }
            }

            // 柱
            if (exists[0])
            {
                // Corner flags set only the single grid point at that corner.
                vs[0][0] = 4;
            }
            if (exists[2])
            {
                vs[4][0] = 4;
            }
            if (exists[4])
            {
                vs[4][4] = 4;
            }
            if (exists[6])
            {
                vs[0][4] = 4;
            }

            // 2つ
            if (exists[1] && exists[3] && !exists[5] && !exists[7])
            {
                // Exactly top and right: fills the triangle with x >= y, the upper-right half
                // including the diagonal.
                for (var y = 0; y < 5; y++)
                {
                    for (var x = y; x < 5; x++)
                    {
                        vs[x][y] = 4;
                    }
                }
            }
            // Exactly right and bottom: fills points whose two indices sum to 4 or more, the
            // lower-right half.
            if (!exists[1] && exists[3] && exists[5] && !exists[7])
            {
                for (var x = 0; x < 5; x++)
                {
                    for (var y = 4 - x; y < 5; y++)
                    {
                        vs[y][x] = 4;
                    }
                }
            }
            // Exactly bottom and left: fills points with x <= y, the lower-left half.
            if (!exists[1] && !exists[3] && exists[5] && exists[7])
            {
                for (var y = 0; y < 5; y++)
                {
                    for (var x = 0; x < y + 1; x++)
                    {
                        vs[x][y] = 4;
                    }
                }
            }
            // Exactly top and left: fills points whose indices sum to 4 or less, the upper-left
            // half.
            if (exists[1] && !exists[3] && !exists[5] && exists[7])
            {
                for (var x = 0; x < 5; x++)
                {
                    for (var y = 0; y < 5 - x; y++)
                    {
                        vs[y][x] = 4;
                    }
                }
            }

            // 外周
            for (var y = 0; y < 5; y++)
            {
                // Only full-weight points (4) spread a fade: orthogonal neighbours rise to at
                // least 2 and diagonal neighbours to at least 1. Points raised here do not spread
                // further, because the test is >= 4.
                for (var x = 0; x < 5; x++)
                {
                    if (vs[x][y] >= 4)
                    {
                        // Clamped to 0..4, so at the border the clamped neighbour is the point
                        // itself, and Math.Max leaves its 4 unchanged.
                        var tlx = Math.Max(0, x - 1);
                        var tly = Math.Max(0, y - 1);
                        var rbx = Math.Min(4, x + 1);
                        var rby = Math.Min(4, y + 1);
                        vs[tlx][y] = Math.Max(vs[tlx][y], 2);
                        vs[rbx][y] = Math.Max(vs[rbx][y], 2);
                        vs[x][tly] = Math.Max(vs[x][tly], 2);
                        vs[x][rby] = Math.Max(vs[x][rby], 2);
                        vs[tlx][tly] = Math.Max(vs[tlx][tly], 1);
                        vs[rbx][tly] = Math.Max(vs[rbx][tly], 1);
                        vs[tlx][rby] = Math.Max(vs[tlx][rby], 1);
                        vs[rbx][rby] = Math.Max(vs[rbx][rby], 1);
                    }
                }
            }

            // 隙間透視ポリゴン群作成
            var tuples = new List<Tuple<RectF, Single[]>>();
            for (var y = 0; y < 4; y++)
            {
                for (var x = 0; x < 4; x++)
                {
                    var rbx = x + 1;
                    var rby = y + 1;

                    // A cell is emitted when any of its four corners is at least 1. With mask 1
                    // (only flag 0) this gives four cells: (0,0) with weights [1, 0.5, 0.5, 0],
                    // (1,0) and (0,1) with [0.5, 0, 0, 0], and (1,1) with all zero weights.
                    int aliveCount = 0;
                    if (vs[x][y] >= 1) aliveCount ++;
                    if (vs[rbx][y] >= 1) aliveCount ++;
                    if (vs[x][rby] >= 1) aliveCount ++;
                    if (vs[rbx][rby] >= 1) aliveCount ++;
                    if (aliveCount == 0)
                    {
                        continue;
                    }

                    // Cell position and size are in unit-square fractions, each cell a quarter of
                    // the tile.
                    var px = x / 4.0f;
                    var py = y / 4.0f;
                    var pz = 1.0f / 4.0f;
                    var pw = 1.0f / 4.0f;
                    var vsc = new Single[4];

                    // Corner order is top-left, top-right, bottom-left, bottom-right. Weight 4
                    // maps to 1.0, weight 2 maps to 0.5, and weights 1 and 0 stay 0.
                    if (vs[x][y] == 4) vsc[0] = 1.0f;
                    if (vs[rbx][y] == 4) vsc[1] = 1.0f;
                    if (vs[x][rby] == 4) vsc[2] = 1.0f;
                    if (vs[rbx][rby] == 4) vsc[3] = 1.0f;

                    if (vs[x][y] == 2) vsc[0] = 0.5f;
                    if (vs[rbx][y] == 2) vsc[1] = 0.5f;
                    if (vs[x][rby] == 2) vsc[2] = 0.5f;
                    if (vs[rbx][rby] == 2) vsc[3] = 0.5f;

                    Tuple<RectF, Single[]> t = Tuple.Create(new RectF(px, py, pz, pw), vsc);
                    tuples.Add(t);
                }
            }

            // Mask 0 gives an all-zero grid, so its entry is an empty array.
            return tuples.ToArray();
        }
       
        /// <summary>
        /// Every tile claims the 3x3 block of minimap points around its own minimap position.
        /// </summary>
        private static Tuple<Point2D, Point2D>[] CalcMinimapPosToMapChip(Map map)
        {
            Dictionary<Point2D, Point2D> dic = new Dictionary<Point2D, Point2D>();
            for (var ty = 0; ty < map.MapSize; ty++)
            {
                for (var tx = 0; tx < map.MapSize; tx++)
                {
                    var mx = map[tx, ty].minimapx;
                    var my = map[tx, ty].minimapy;
                    for(var ix = -1; ix < 2; ix++)
                    for(var iy = -1; iy < 2; iy++)
                    {
                        var p = new Point2D(mx + ix, my + iy);
                        var e = new Point2D(tx, ty);
                        // Tiles are visited row by row, so where blocks overlap, the tile visited
                        // last wins the point.
                        if(dic.ContainsKey(p))
                            dic[p] = e;
                        else
                            dic.Add(p, e);
                    }
                }
            }
            var list = new List<Tuple<Point2D, Point2D>>();
            foreach(var d in dic)
            {
                list.Add(new Tuple<Point2D, Point2D>(d.Key, d.Value));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Colors each mapped minimap point from the tile's cached visibility state.
        /// </summary>
        internal void DrawMiniMap(ScnUI scnUI)
        {
            foreach(var kvp in minimapPosToMapChip)
            {
                var tilePoint = kvp.Item2;
                var tx = tilePoint.X;
                var ty = tilePoint.Y;
                var cacheState = this.mapShownCache[tx + this.map.MapSize * ty];

				// An obstacle shows as Cave once the tile has been seen or searched. An unseen
				// tile stays Unexplored even if it holds an obstacle.
				if (cacheState != 0 &&
				    this.map.Tiles[ty * this.map.MapSize + tx].HasObstacle)
				{
					scnUI.MiniMapInfo.FillPoint(kvp.Item1.X, kvp.Item1.Y, MiniMap.Cave);
				}
				else if (cacheState == 2)
				{
					scnUI.MiniMapInfo.FillPoint(kvp.Item1.X, kvp.Item1.Y, MiniMap.Grass);
				}
				else if (cacheState == 1)
				{
					scnUI.MiniMapInfo.FillPoint(kvp.Item1.X, kvp.Item1.Y, MiniMap.BlackGrass);
				}
				else
				{
					scnUI.MiniMapInfo.FillPoint(kvp.Item1.X, kvp.Item1.Y, MiniMap.Unexplored);
				}
            }
        }
    }
}
