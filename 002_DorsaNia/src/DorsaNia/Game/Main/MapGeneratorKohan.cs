/*
 * Builds one kind of game map on a square tile grid. CreateMaterial fills a MapMaterial with
 * ground textures and with the resource and obstacle kinds the map uses. SetObjects places every
 * civilization's home, nearby resources and starting units, then forests, a central lake and
 * shared resources, and finally writes each civilization's spawn position in pixels. Placement
 * works through the Add* calls and by setting the Exists, Exists2, Exists3 and IsUserArea flags on
 * tiles around what was placed. SetChips runs after the tiles are filled and turns each tile's
 * object type into a ground chipID in several ordered passes. The private helpers pick grid
 * coordinates by circle, ring, rectangle or whole grid, or retry random placements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// Each geometry helper reads the grid size from tiles.Length and uses it for both axes, so the
    /// grid must be square, indexed as tiles[x][y].
    /// </summary>
    sealed class MapGeneratorKohan : MapGenerator
    {
        /// <summary>
        /// Each material slot gets its own texture array. Slot 0 has 16 variants and slots 1 to 4
        /// have one texture each.
        /// </summary>
        protected override MapMaterial CreateMaterial()
        {
            var mat = new MapMaterial();
            // The 16 entries reuse five images in the order 0,0,0,1,1,2,3,3,4,4,4,3,3,2,1,1, which
            // rises to image 4 and falls back to image 1.
            mat.Materials[0] = new umw.Texture[16];
            mat.Materials[0][0] = GraphicsManager.CreateTexture("Map/Kohan/material0_0.png");
            mat.Materials[0][1] = GraphicsManager.CreateTexture("Map/Kohan/material0_0.png");
            mat.Materials[0][2] = GraphicsManager.CreateTexture("Map/Kohan/material0_0.png");
            mat.Materials[0][3] = GraphicsManager.CreateTexture("Map/Kohan/material0_1.png");
            mat.Materials[0][4] = GraphicsManager.CreateTexture("Map/Kohan/material0_1.png");
            mat.Materials[0][5] = GraphicsManager.CreateTexture("Map/Kohan/material0_2.png");
            mat.Materials[0][6] = GraphicsManager.CreateTexture("Map/Kohan/material0_3.png");
            mat.Materials[0][7] = GraphicsManager.CreateTexture("Map/Kohan/material0_3.png");
            mat.Materials[0][8] = GraphicsManager.CreateTexture("Map/Kohan/material0_4.png");
            mat.Materials[0][9] = GraphicsManager.CreateTexture("Map/Kohan/material0_4.png");
            mat.Materials[0][10] = GraphicsManager.CreateTexture("Map/Kohan/material0_4.png");
            mat.Materials[0][11] = GraphicsManager.CreateTexture("Map/Kohan/material0_3.png");
            mat.Materials[0][12] = GraphicsManager.CreateTexture("Map/Kohan/material0_3.png");
            mat.Materials[0][13] = GraphicsManager.CreateTexture("Map/Kohan/material0_2.png");
            mat.Materials[0][14] = GraphicsManager.CreateTexture("Map/Kohan/material0_1.png");
            mat.Materials[0][15] = GraphicsManager.CreateTexture("Map/Kohan/material0_1.png");

            mat.Materials[4] = new umw.Texture[1];
            mat.Materials[4][0] = GraphicsManager.CreateTexture("Map/Kohan/material1.png");

            mat.Materials[1] = new umw.Texture[1];
            mat.Materials[1][0] = GraphicsManager.CreateTexture("Map/Kohan/material2.png");

            mat.Materials[2] = new umw.Texture[1];
            mat.Materials[2][0] = GraphicsManager.CreateTexture("Map/Kohan/material3.png");

            mat.Materials[3] = new umw.Texture[1];
            mat.Materials[3][0] = GraphicsManager.CreateTexture("Map/Kohan/material4.png");

            // Magic1s holds three kinds loaded from this map's own resource folder. The alchemy,
            // faith and obstacle kinds below hold one entry each, and the alchemy and faith kinds
            // come from the shared Map/Resource folder.
            mat.Magic1s = new ResourceKind[3];
            mat.Magic1s[0] = mat.LoadResourceKind("Map/Kohan/Resource/Power1");
            mat.Magic1s[1] = mat.LoadResourceKind("Map/Kohan/Resource/Power2");
            mat.Magic1s[2] = mat.LoadResourceKind("Map/Kohan/Resource/Power3");
            mat.Alc1s = new ResourceKind[1];
            mat.Alc1s[0] = mat.LoadResourceKind("Map/Resource/Alc1");
            mat.Alc2s = new ResourceKind[1];
            mat.Alc2s[0] = mat.LoadResourceKind("Map/Resource/Alc2");
            mat.Alc3s = new ResourceKind[1];
            mat.Alc3s[0] = mat.LoadResourceKind("Map/Resource/Alc3");
            mat.Faith1s = new ResourceKind[1];
            mat.Faith1s[0] = mat.LoadResourceKind("Map/Resource/Faith");
            mat.Faith2s = new ResourceKind[1];
            mat.Faith2s[0] = mat.LoadResourceKind("Map/Resource/Faith2");
            mat.Obstacle1s = new ObstacleKind[1];
            mat.Obstacle1s[0] = mat.LoadObstacleKind("Map/Kohan/Obstacle/Water");
            mat.Obstacle0s = new ObstacleKind[1];
            mat.Obstacle0s[0] = mat.LoadObstacleKind("Map/Kohan/Obstacle/Water0");

            return mat;
        }

        /// <summary>
        /// Calls action on every tile whose Euclidean distance from center is at most radius. The
        /// edge counts as inside. The whole grid is scanned, so each call costs size*size distance
        /// checks whatever the radius.
        /// </summary>
        private void ApplyToCircle(Point2D center, int radius, Tile[][] tiles, Action<Tile> action)
        {
            int size = tiles.Length;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // For example, with center (10,10) and radius 2, tile (12,10) is at distance 2
                    // and is included, while (12,11) is at about 2.24 and is skipped.
                    double temp = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
                    if (radius < temp) continue;
                    action(tiles[x][y]);
                }
            }
        }

        /// <summary>
        /// Returns the coordinates whose distance from center lies in [innerRadius, outerRadius],
        /// both ends inclusive, in row order (y outer, x inner). A ring that misses the grid gives
        /// an empty array.
        /// </summary>
        private Point2D[] GetTilesInCircle(Point2D center, float innerRadius, float outerRadius, Tile[][] tiles)
        {
            var list = new List<Point2D>();
            int size = tiles.Length;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    double temp = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
                    // For example, with radii 7 and 8, offset (5,6) is at about 7.81 and is kept,
                    // while offset (6,6) is at about 8.49 and is dropped.
                    if (innerRadius > temp || temp > outerRadius) continue;
                    list.Add(new Point2D(x, y));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Lists every coordinate of the size-by-size grid, size*size entries in row order.
        /// </summary>
        private Point2D[] GetAllTiles(Tile[][] tiles)
        {
            var list = new List<Point2D>();
            int size = tiles.Length;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    list.Add(new Point2D(x, y));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Lists the coordinates of rect using half-open bounds, X to X+Width-1 and Y to
        /// Y+Height-1. The coordinates are not clipped to the grid.
        /// </summary>
        private Point2D[] GetTilesInRectangle(RectI rect, Tile[][] tiles)
        {
            var list = new List<Point2D>();
            for (int y = rect.Y; y < rect.Y + rect.Height; y++)
            {
                for (int x = rect.X; x < rect.X + rect.Width; x++)
                {
                    list.Add(new Point2D(x, y));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Tries f on randomly chosen points until count placements are counted. Returns false at
        /// once when count is 0 or less. An empty points array makes rand.Next(0) return 0, and
        /// points[0] then throws.
        /// </summary>
        private bool ApplyToPoints(Point2D[] points, int count, Tile[][] tiles, Random rand, Func<Point2D, Tile[][], bool> f)
        {
            int sum = 0;
            int roll = 0;
            while (sum < count)
            {
                // roll counts failed tries since the last counted placement. After 501 failures
                // every further try counts as a placement whether f succeeds or not, so the loop
                // always ends.
                if (roll > 500) roll = 501;
                if (f(points[rand.Next(points.Length)], tiles) || roll > 500)
                {
                    sum++;
                    if (sum == count)
                    {
                        // The result is true only if the last counted placement happened before
                        // the failure limit. A forced count on an earlier placement does not
                        // change it.
                        if (roll > 500) return false;
                        return true;
                    }
                    roll = 0;
                }
                roll++;
            }
            return false;
        }
        
        /// <summary>
        /// Fills a disc of radius size-4 around center with Size0 obstacles, then a ring from
        /// size-5 to size with Size1 obstacles. The band from size-5 to size-4 is tried by both
        /// passes, and the second pass keeps only tiles where AddObstacle still succeeds.
        /// </summary>
        private void CreateLake(Point2D center, int count, Tile[][] tiles, Random rand)
        {
            int sum = 0;
            var entiles = new List<Point2D>();
            // count/3 is integer division, done before the square root. For count 2400: 800,
            // radius about 28.28, so the inner disc reaches about 24.28 and the ring covers about
            // 23.28 to 28.28.
            float size = (float)Math.Sqrt(count / 3);
            var innerTiles = GetTilesInCircle(center, 0, size - 4, tiles);
            var outerTiles = GetTilesInCircle(center, size - 5, size, tiles);
            foreach (var innerTile in innerTiles)
            {
                if (AddObstacle(innerTile.X, innerTile.Y, ObstacleSize.Size0, tiles, false))
                {
                    entiles.Add(innerTile);
                    sum++;
                }
            }
            foreach (var outerTile in outerTiles)
            {
                if (AddObstacle(outerTile.X, outerTile.Y, ObstacleSize.Size1, tiles, false))
                {
                    entiles.Add(outerTile);
                    sum++;
                }
            }
        }

        /// <summary>
        /// Grows a forest as a random walk of Size1 magic placements from center. Each walker point
        /// is then widened into a 4x4 block, and Exists is set on an 8x8 block around every placed
        /// tile.
        /// </summary>
        private void CreateForest(Point2D center, int count, Tile[][] tiles, Random rand)
        {
            int sum = 0;
            var point = center;
            var entiles = new List<Point2D>();

            int sa = 0;
            // The walker target is count*0.3 truncated: 20 gives 6 and 13 gives 3.
            while(sum < (int)(count * 0.3f))
            {
                var p2 = point;
                p2.X += rand.Next(-1, 2);
                p2.Y += rand.Next(-1, 2);
                // Each step tries a neighbour of the current point, offset by -1, 0 or 1 on each
                // axis. A success moves the walker there and resets the failure count sa.
                if (AddMagic(p2.X, p2.Y, ResouceSize.Size1, tiles, false, false, false))
                {
                    entiles.Add(p2);
                    point = p2;
                    sa = 0;
                    sum++;
                }
                else
                {
                    // After five failures in a row the walker drifts by itself, so it can leave a
                    // blocked spot. After 101 failures in a row the walk stops with fewer
                    // placements than the target.
                    if(sa > 4)
                    {
                        point.X += rand.Next(-1, 2);
                        point.Y += rand.Next(-1, 2);
                    }
                    sa++;
                    if (sa > 100) break;
                }
            }

            //用点来拓展
            var entiles2 = new List<Point2D>();
            // Loop variable y runs over X coordinates and x over Y coordinates, with upper bounds
            // exclusive. Each walker point gets tries on X-2..X+1 and Y-2..Y+1.
            foreach (var entile in entiles)
            {
                for (int y = entile.X - 2; y < entile.X + 2; y++)
                {
                    for (int x = entile.Y - 2; x < entile.Y + 2; x++)
                    {
                        if (AddMagic(y, x, ResouceSize.Size1, tiles, false, false, false))
                        {
                            entiles2.Add(new Point2D(y, x));
                        }
                    }
                }
            }
            //防止生成障碍物
            foreach (var entile in entiles)
            {
                // Same half-open pattern: X-4..X+3 by Y-4..Y+3 around each walker point. outTile
                // skips coordinates outside the grid.
                for (int y = entile.X - 4; y < entile.X + 4; y++)
                {
                    for (int x = entile.Y - 4; x < entile.Y + 4; x++)
                    {
                        if (Utls.outTile(y, x, tiles.Length)) continue;
                        tiles[y][x].Exists = true;
                    }
                }
            }
            // The expansion tiles get the same 8x8 Exists marking, so the marked area covers the
            // whole widened forest.
            foreach (var entile in entiles2)
            {
                for (int y = entile.X - 4; y < entile.X + 4; y++)
                {
                    for (int x = entile.Y - 4; x < entile.Y + 4; x++)
                    {
                        if (Utls.outTile(y, x, tiles.Length)) continue;
                        tiles[y][x].Exists = true;
                    }
                }
            }
        }

        /// <summary>
        /// The order of the passes matters. All home centers are placed before any resource, so
        /// every later placement sees every base.
        /// </summary>
        protected override void SetObjects(Civilization[] civ, Tile[][] tiles, Vector2D[] positions, Random rand)
        {
            const float innerRad = 0.01f;
            const float outRad = 0.85f;
            int size = tiles.Length;
            var starts = GetStartPoints(civ, size, outRad, rand, innerRad);

            for (int i = 0; i < civ.Length; i++)
            {
                ApplyToCircle(starts[i], 11, tiles, (a) => a.IsUserArea = true);//为各个个人区域建立空地

                // The home center is placed at the start point offset by (-1,-1). If it cannot be
                // placed, generation aborts with an exception instead of leaving a civilization
                // without a home.
                if (!AddBuilding(starts[i].X - 1, starts[i].Y - 1, BuildingType.HomeCenter, civ[i], tiles))
                {
                    throw new Exception();
                }
            }
            // Around each start, the ring at distance 7 to 8 gets the near resources and the ring
            // at 4 to 6 gets the starting units.
            for (int i = 0; i < civ.Length; i++)
            {
                //确定句点边界
                var tilePoints = GetTilesInCircle(starts[i], 7, 8, tiles);
                var tilePoints2 = GetTilesInCircle(starts[i], 4, 6, tiles);
                int entMx = 0;
                int entMy = 0;
                // Places three Size1 magic resources. Each success marks Exists within 2 tiles and
                // Exists2 within 3 tiles of the placed point.
                ApplyToPoints(tilePoints, 3, tiles, rand, (p, t) =>
                {
                    if (AddMagic(p.X, p.Y, ResouceSize.Size1, t, true, true, false))
                    {
                        ApplyToCircle(p, 2, tiles, a => a.Exists = true);//建立空地
                        ApplyToCircle(p, 3, tiles, a => a.Exists2 = true);//建立空地
                        return true;
                    }
                    return false;
                });
                // Places one Size2 alchemy resource and remembers its position in entMx and entMy
                // for the faith step below. If this placement is forced past the failure limit,
                // both stay 0.
                ApplyToPoints(tilePoints, 1, tiles, rand, (p, t) =>
                {
                    if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
                    {
                        ApplyToCircle(p, 6, tiles, a => a.Exists = true);//建立空地
                        ApplyToCircle(p, 15, tiles, a => a.Exists2 = true);//建立空地
                        ApplyToCircle(p, 11, tiles, a => a.Exists3 = true);//建立空地
                        entMx = p.X;
                        entMy = p.Y;
                        return true;
                    }
                    return false;
                });
                ApplyToPoints(tilePoints, 1, tiles, rand, (p, t) =>
                {
                    if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true))
                    {
                        ApplyToCircle(p, 4, tiles, a => a.Exists = true);//建立空地
                        // Clears the Exists3 disc set around the alchemy point (radius 11) before
                        // marking a radius-14 disc around the faith point. When the alchemy point
                        // was never recorded, the clearing is centered on (0,0).
                        ApplyToCircle(new Point2D(entMx, entMy), 11, tiles, a => a.Exists3 = false);
                        ApplyToCircle(p, 14, tiles, a => a.Exists3 = true);//建立空地
                        return true;
                    }
                    return false;
                });
                //生成士兵与农夫
                ApplyToPoints(tilePoints2, 1, tiles, rand, (p, t) => AddUnitUnique(p.X, p.Y, 0, civ[i], t));
                ApplyToPoints(tilePoints2, 6, tiles, rand, (p, t) => AddUnitFarmer(p.X, p.Y, civ[i], t));
            }

            // This pass runs after every civilization has its near resources, so forests and the
            // farther resources see all of them.
            for (int i = 0; i < civ.Length; i++)
            {
                //生成森林
                var tilePoints3 = GetTilesInCircle(starts[i], 12, 13, tiles);
                // Both forest seeds are picked at random on the ring 12 to 13 from the start and
                // may coincide. Each gets its own IsUserArea disc (radius 10 and 12) after it
                // grows.
                var point3 = tilePoints3[rand.Next(tilePoints3.Length)];
                CreateForest(point3, 20, tiles, rand);
                ApplyToCircle(point3, 10, tiles, a => a.IsUserArea = true);

                var point4 = tilePoints3[rand.Next(tilePoints3.Length)];
                CreateForest(point4, 20, tiles, rand);
                ApplyToCircle(point4, 12, tiles, a => a.IsUserArea = true);

                var tilePoints4 = GetTilesInCircle(starts[i], 15, 16, tiles);
                // First tries an alchemy resource on the ring 15 to 16 with the stricter flag set.
                // If that call returns false, it tries again with the second flag turned off.
                if (!ApplyToPoints(tilePoints4, 1, tiles, rand, (p, t) =>
                {
                    if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, true, false))
                    {
                        ApplyToCircle(p, 8, tiles, a => a.Exists = true);//建立空地
                        return true;
                    }
                    return false;
                }))
                {
                    ApplyToPoints(tilePoints4, 1, tiles, rand, (p, t) =>
                    {
                        if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
                        {
                            ApplyToCircle(p, 8, tiles, a => a.Exists = true);//建立空地
                            return true;
                        }
                        return false;
                    });
                }

                // Faith uses the same fallback, here by turning off the third flag.
                if (!ApplyToPoints(tilePoints4, 1, tiles, rand, (p, t) =>
                {
                    if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true))
                    {
                        ApplyToCircle(p, 8, tiles, a => a.Exists = true);//建立空地
                        return true;
                    }
                    return false;
                }))
                {
                    ApplyToPoints(tilePoints4, 1, tiles, rand, (p, t) =>
                    {
                        if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
                        {
                            ApplyToCircle(p, 8, tiles, a => a.Exists = true);//建立空地
                            return true;
                        }
                        return false;
                    });
                }

                // The final radius-16 IsUserArea disc covers the base, the near resources, the
                // farther resources and both forests' seeds.
                ApplyToCircle(starts[i], 16, tiles, a => a.IsUserArea = true);
            }
            // The lake's tile budget grows with the square of the map size: size 120 gives 2400,
            // so CreateLake builds a disc of radius about 28 centered on (60,60).
            CreateLake(new Point2D(size / 2, size / 2), (int)(2400 * (size / 120f) * (size / 120f)), tiles, rand);

            var allTilePoints = GetAllTiles(tiles);
            // Splits the grid into 16 cells of size/4 on a side, keyed j + i*4 with i as the row.
            // When size is not a multiple of 4, the last rows and columns belong to no cell.
            var shadTilePoints = new Dictionary<int, Point2D[]>();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int n = j + (i * 4);
                    shadTilePoints.Add(n, GetTilesInRectangle(new RectI((size / 4) * j, (size / 4) * i, (size / 4), (size / 4)), tiles));
                }
            }
            // The faith budget is civ*2 / ((civ-2)/6 + 1), scaled by (size/120)^2. At size 120
            // this gives 4 for 2 civilizations and 8 for 8.
            int faithMax2 = (int)(civ.Length * 2 / ((civ.Length - 2) / 6.0f + 1) * (size / 120f) * (size / 120f));
            while (faithMax2 > 0)
            {
                int faithBefore = faithMax2;
                for (int i = 0; i < 4; i++)
                {
                    // Only rows and columns 0 and 3 are used. i and j each take only 0 and 3, so n
                    // is always one of 0, 3, 12 or 15, the four corner cells, whichever index is
                    // taken as the row.
                    if (i == 1 || i == 2) continue;
                    for (int j = 0; j < 4; j++)
                    {
                        if (j == 1 || j == 2) continue;
                        int n = i + (j * 4);
                        bool isAdded = false;
                        int lc = 0;
                        do
                        {
                            // Each corner gets at most 11 random tries per pass (lc 0 to 10) to
                            // place one Size2 faith, then the next corner is tried.
                            if (faithMax2 == 0 || lc > 10) break;
                            var point = shadTilePoints[n][rand.Next(shadTilePoints[n].Length)];
                            if (AddFaith(point.X, point.Y, ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(point, 5, tiles, a => a.Exists = true);
                                isAdded = true;
                                faithMax2--;
                            }
                            lc++;
                        } while (!isAdded);
                    }
                }
                // If a full pass over the four corners places nothing, the loop stops and the rest
                // of the budget is dropped, so a crowded map cannot loop forever.
                if (faithMax2 == faithBefore) break;
            }

            // Same corner placement for alchemy, with the same formula but no size scaling: 4 for
            // 2 civilizations, 8 for 8.
            int alcMax = (int)(civ.Length * 2 / ((civ.Length - 2) / 6.0f + 1));
            while (alcMax > 0)
            {
                int alcBefore = alcMax;
                for (int i = 0; i < 4; i++)
                {
                    if (i == 1 || i == 2) continue;
                    for (int j = 0; j < 4; j++)
                    {
                        if (j == 1 || j == 2) continue;
                        int n = i + (j * 4);
                        bool isAdded = false;
                        int lc = 0;
                        do
                        {
                            if (alcMax == 0 || lc > 10) break;
                            var point = shadTilePoints[n][rand.Next(shadTilePoints[n].Length)];
                            if (AddAlc(point.X, point.Y, ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(point, 5, tiles, a => a.Exists = true);
                                isAdded = true;
                                alcMax--;
                            }
                            lc++;
                        } while (!isAdded);
                    }
                }
                if (alcMax == alcBefore) break;
            }

            // Both budgets are civ*4 / ((civ-2)/6 + 1), for example 8 for 2 civilizations and 16
            // for 8. Each count gets one random try anywhere on the grid, and a failed try is not
            // retried.
            int faithMax3 = (int)(civ.Length * 4 / ((civ.Length - 2) / 6.0f + 1));
            int alcMax3 = (int)(civ.Length * 4 / ((civ.Length - 2) / 6.0f + 1));

            // This loop, bounded by faithMax3, places Size1 alchemy. The next loop, bounded by
            // alcMax3, places Size1 faith. The two bounds are equal.
            for (int j = 0; j < faithMax3; j++)
            {
                var point = allTilePoints[rand.Next(allTilePoints.Length)];
                if (AddAlc(point.X, point.Y, ResouceSize.Size1, tiles, false, false, false))
                {
                    ApplyToCircle(point, 4, tiles, a => a.Exists = true);
                }
            }
            for (int j = 0; j < alcMax3; j++)
            {
                var point = allTilePoints[rand.Next(allTilePoints.Length)];
                if (AddFaith(point.X, point.Y, ResouceSize.Size1, tiles, false, false, false))
                {
                    ApplyToCircle(point, 4, tiles, a => a.Exists = true);
                }
            }
            // Scatters size*size/600 forests at random points, each with count size/9. Size 120
            // gives 24 forests of count 13, which is a walker target of 3.
            for (int i = 0; i < size * size / 600; i++)
            {
                var point = allTilePoints[rand.Next(allTilePoints.Length)];
                CreateForest(point, (int)(size / 9.0), tiles, rand);
                ApplyToCircle(point, 10, tiles, a => a.Exists = true);
            }

            for (int i = 0; i < civ.Length; i++)
            {
                // Converts each start tile to the pixel center of that tile with 32-pixel tiles,
                // stored by the civilization's pnum: tile (20,35) becomes (656,1136).
                positions[civ[i].pnum].X = starts[i].X * 32f + 16f;
                positions[civ[i].pnum].Y = starts[i].Y * 32f + 16f;
            }
        }

        /// <summary>
        /// The passes must run in this order because each later one tests chipIDs written by the
        /// earlier ones.
        /// </summary>
        protected override void SetChips(Map mapTiles, Tile[][] tiles, Random rand)
        {
            int size = tiles.Length;
            // func and func2 return null for coordinates outside the grid, so the neighbourhood
            // scans below can run past the edges without range checks.
            Func<int, int, Tile> func = (_tx, _ty) =>
            {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;
                return tiles[_tx][_ty];
            };
            Func<int, int, Map.MapTile> func2 = (_tx, _ty) =>
            {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;
                return mapTiles[_tx, _ty];
            };

            // Every tile starts as chip 3. The later passes only overwrite it.
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    mapTiles[x, y].chipID = 3;
                }
            }
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Obstacle tiles become chip 0. Every non-zero chip within 2 tiles on each
                    // axis, clamped to the grid, becomes 4. An obstacle scanned after a neighbour
                    // was set to 4 still resets itself to 0, so every obstacle ends at 0.
                    if (tiles[x][y].Type == TileObjectType.Obstacle)
                    {
                        mapTiles[x, y].chipID = 0;

                        int tx = Math.Max(0, x - 2);
                        int ty = Math.Max(0, y - 2);
                        int tx2 = Math.Min(size - 1, x + 2);
                        int ty2 = Math.Min(size - 1, y + 2);

                        for (int y2 = tx; y2 < tx2 + 1; y2++)
                        {
                            for (int x2 = ty; x2 < ty2 + 1; x2++)
                            {
                                // The variables named y2 and tx range over x and those named x2
                                // and ty over y, which matches the mapTiles[x, y] indexing.
                                if (mapTiles[y2, x2].chipID != 0) mapTiles[y2, x2].chipID = 4;
                            }

                        }
                    }
                }
            }
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    var target = func(x, y);
                    if (target != null)
                    {
                        // Every Building, Magic, Alc or Faith tile turns the chip-3 tiles of its
                        // 3x3 neighbourhood, its own tile included, into chip 1. Chips 0 and 4
                        // near obstacles are left as they are.
                        if (target.Type == TileObjectType.Building || target.Type == TileObjectType.Magic || target.Type == TileObjectType.Alc || target.Type == TileObjectType.Faith)
                        {
                            for (int ty = y - 1; ty < y + 2; ty++)
                            {
                                for (int tx = x - 1; tx < x + 2; tx++)
                                {
                                    var target2 = func(tx, ty);
                                    if (target2 != null)
                                    {
                                        if (mapTiles[tx, ty].chipID != 3) continue;
                                        mapTiles[tx, ty].chipID = 1;
                                    }
 
                     
                                }
                            }
                        }
                    }
                }
            }
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                     var target3 = func2(x, y);
                     if (target3 != null)
                     {
                         // Only chips 3 and 4 can start a spread. Tiles already turned into chip 2
                         // earlier in this scan are skipped.
                         if (target3.chipID < 3) continue;
                                    int rx = 0;
                                    for (int ty = y - 1; ty < y + 2; ty++)
                                    {
                                        for (int tx = x - 1; tx < x + 2; tx++)
                                        {
                                            var target4 = func2(tx, ty);
                                            if (target4 != null)
                                            {
                                                if (target4.chipID == 1)
                                                {
                                                    rx++;
                                                }
                                            }
                                        }
                                    }
                                    if (rx > 0)
                                    {
                                        // rx is the number of chip-1 tiles around the tile. rx=1
                                        // gives rand.Next(2), a 50% chance. rx=2 gives Next(1) and
                                        // rx of 3 or more gives Next(0), and both always return 0,
                                        // so the spread is certain.
                                        if (rand.Next(Math.Max(0, 3 - rx)) == 0)
                                        {
                                            // The spread block runs from x-2 to x+3 and y-2 to
                                            // y+3, a 6x6 area that reaches one tile further toward
                                            // +x and +y. Only chip-3 tiles in it become chip 2, so
                                            // chips 0, 1 and 4 keep their values.
                                            for (int ty = y - 2; ty < y + 4; ty++)
                                            {
                                                for (int tx = x - 2; tx < x + 4; tx++)
                                                {
                                                    var target4 = func2(tx, ty);
                                                    if (target4 != null)
                                                    {
                                                        if (target4.chipID == 3)
                                                        {
                                                            target4.chipID = 2;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                    

                }
            }
        }

    }
}
