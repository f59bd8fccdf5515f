/*
 * Populates a generated map: it loads the textures, resource kinds and rock obstacle kinds for
 * this map style, places every civilization's home, units and nearby resources, and scatters more
 * resources, rock clusters and forests across the map. It then picks a terrain chip for each tile.
 * SetObjects does the placing. It measures positions with the circle, ring and rectangle helpers
 * and retries placements through ApplyToPoints, which accepts an attempt once it has failed about
 * 500 times. It marks the Exists, Exists2, Exists3 and IsUserArea flags around what it places.
 * SetChips runs on the tiles after they are filled, because it reads each tile's object type to
 * choose chips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// Supplies the material set, object placement and chip layout for this map style through the
    /// three MapGenerator overrides.
    /// </summary>
    sealed class MapGeneratorYama : MapGenerator
    {
        /// <summary>
        /// Builds a fresh MapMaterial each call. Only Materials slots 1 to 3 get textures here, one
        /// each. Magic has three variants from this style's folder, while the alchemy and faith
        /// kinds come from the shared Map/Resource folder.
        /// </summary>
        protected override MapMaterial CreateMaterial()
        {
            MapMaterial material = new MapMaterial();

            material.Materials[1] = new Texture[1];
            material.Materials[1][0] = umw.GraphicsManager.CreateTexture("Map/Yama/material1.png");
            material.Materials[2] = new Texture[1];
            material.Materials[2][0] = umw.GraphicsManager.CreateTexture("Map/Yama/material2.png");
            material.Materials[3] = new Texture[1];
            material.Materials[3][0] = umw.GraphicsManager.CreateTexture("Map/Yama/material3.png");

            material.Magic1s = new ResourceKind[3];
            material.Magic1s[0] = material.LoadResourceKind("Map/Yama/Resource/Power1");
            material.Magic1s[1] = material.LoadResourceKind("Map/Yama/Resource/Power2");
            material.Magic1s[2] = material.LoadResourceKind("Map/Yama/Resource/Power3");

            material.Alc1s = new ResourceKind[1];
            material.Alc1s[0] = material.LoadResourceKind("Map/Resource/Alc1");
            material.Alc2s = new ResourceKind[1];
            material.Alc2s[0] = material.LoadResourceKind("Map/Resource/Alc2");
            material.Alc3s = new ResourceKind[1];
            material.Alc3s[0] = material.LoadResourceKind("Map/Resource/Alc3");

            material.Faith1s = new ResourceKind[1];
            material.Faith1s[0] = material.LoadResourceKind("Map/Resource/Faith");
            material.Faith2s = new ResourceKind[1];
            material.Faith2s[0] = material.LoadResourceKind("Map/Resource/Faith2");

            material.Obstacle1s = new ObstacleKind[1];
            material.Obstacle1s[0] = material.LoadObstacleKind("Map/Yama/Obstacle/Rock1");
            material.Obstacle2s = new ObstacleKind[1];
            material.Obstacle2s[0] = material.LoadObstacleKind("Map/Yama/Obstacle/Rock2");
            material.Obstacle3s = new ObstacleKind[1];
            material.Obstacle3s[0] = material.LoadObstacleKind("Map/Yama/Obstacle/Rock3");

            return material;
        }

        /// <summary>
        /// Visits every tile of the square grid and runs the action on those within radius of
        /// center, so each call costs size*size checks whatever the radius. The grid is indexed
        /// tiles[x][y], and its width is taken as tiles.Length for both axes.
        /// </summary>
        void ApplyToCircle(Point2D center, int radius, Tile[][] tiles, Action<Tile> a)
        {
            int size = tiles.Length;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The squared terms use integer arithmetic before Math.Sqrt, and the distance
                    // check is inclusive: with radius 2, an offset of (2,0) is included and (2,1),
                    // at about 2.24, is not.
                    double dist = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
                    if (radius < dist) continue;
                    a(tiles[x][y]);
                }
            }
        }

        /// <summary>
        /// Returns the coordinates of tiles whose distance from center lies in the closed ring
        /// [innerRadius, outerRadius], for example ring 7 to 8 keeps offset (3,7) at about 7.62.
        /// The callers pick random entries from the array, so they depend on the ring holding at
        /// least one tile.
        /// </summary>
        Point2D[] GetTilesInCircle(Point2D center, float innerRadius, float outerRadius, Tile[][] tiles)
        {
            int size = tiles.Length;
            var list = new List<Point2D>();
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    double dist = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
                    if (dist < innerRadius || dist > outerRadius) continue;
                    list.Add(new Point2D(x, y));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Lists every coordinate of the size x size grid with y in the outer loop. SetObjects
        /// draws uniformly random positions from this array.
        /// </summary>
        Point2D[] GetAllTiles(Tile[][] tiles)
        {
            int size = tiles.Length;
            var list = new List<Point2D>();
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
        /// Lists the coordinates covered by rect without clipping them to the grid; callers build
        /// rectangles that lie inside it.
        /// </summary>
        Point2D[] GetTilesInRectangle(RectI rect, Tile[][] tiles)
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
        /// Draws random points and calls f until count placements are counted. One attempt more
        /// than 500 failures after the last success counts as a placement whether or not f
        /// succeeded, so the loop always ends. The result is true only if the last placement came
        /// before that limit was reached, and false when count is 0 or less.
        /// </summary>
        bool ApplyToPoints(Point2D[] points, int count, Tile[][] tiles, Random rand, Func<Point2D, Tile[][], bool> f)
        {
            var done = 0;
            var trycount = 0;
            while (done < count)
            {
                if (trycount > 500) trycount = 501;
                // f is still called on a forced attempt, so it may place an object even though the
                // attempt would be counted anyway.
                if (f(points[rand.Next(points.Length)], tiles) || trycount > 500)
                {
                    done++;
                    if (done == count)
                    {
                        // Only the last placement decides the result, so earlier forced placements
                        // still allow true; the callers in SetObjects use false to try a fallback
                        // with looser flags.
                        if (trycount > 500) return false; else return true;
                    }
                    trycount = 0;
                }
                trycount++;
            }
            return false;
        }

        /// <summary>
        /// Grows a forest as a random walk of Size1 magic resources from center, then fills a 4x4
        /// block around each walk point and sets Exists over an 8x8 block around everything placed.
        /// Blocks run from p-2 to p+1 and from p-4 to p+3, so they lean toward lower coordinates.
        /// </summary>
        void CreateForest(Point2D center, int count, Tile[][] tiles, Random rand)
        {
            var done = 0;
            var c = center;
            var list = new List<Point2D>();
            var trycount = 0;
            // The walk aims for 30% of count, truncated: count 20 gives 6 steps, and size 120 with
            // count size/11 gives 10 and then 3.
            while (done < (int)(count * 0.30f))
            {
                var p = c; p.X += rand.Next(-1, 2); p.Y += rand.Next(-1, 2);
                if (AddMagic(p.X, p.Y, ResouceSize.Size1, tiles, false, false, false))
                {
                    list.Add(p);
                    c = p;
                    trycount = 0;
                    done++;
                }
                else
                {
                    // After more than 4 consecutive failures the walk head drifts one step at
                    // random to escape a blocked spot, and after more than 100 it stops; each
                    // success resets the counter.
                    if (trycount > 4)
                    {
                        c.X += rand.Next(-1, 2);
                        c.Y += rand.Next(-1, 2);
                    }
                    trycount++;
                    if (trycount > 100) break;
                }
            }
            var l2 = new List<Point2D>();
            foreach (var p1 in list)
            {
                for (var x = p1.X - 2; x < p1.X + 2; x++)
                {
                    for (var y = p1.Y - 2; y < p1.Y + 2; y++)
                    {
                        if (AddMagic(x, y, ResouceSize.Size1, tiles, false, false, false))
                            l2.Add(new Point2D(x, y));
                    }
                }
            }
            // Only cells for which Utls.outTile reports false are written, which keeps the
            // tiles[x][y] index inside the grid.
            foreach (var p1 in list)
            {
                for (var x = p1.X - 4; x < p1.X + 4; x++)
                {
                    for (var y = p1.Y - 4; y < p1.Y + 4; y++)
                    {
                        if (!Utls.outTile(x, y, tiles.Length))
                            tiles[x][y].Exists = true;
                    }
                }
            }
            foreach (var p1 in l2)
            {
                for (var x = p1.X - 4; x < p1.X + 4; x++)
                {
                    for (var y = p1.Y - 4; y < p1.Y + 4; y++)
                    {
                        if (!Utls.outTile(x, y, tiles.Length))
                            tiles[x][y].Exists = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs in stages: homes and visible areas, a resource and unit cluster around each home,
        /// outer forests and resources, resources in the central quadrants, random rocks, scattered
        /// resources and forests, and finally the pixel start positions. Later stages call
        /// AddMagic, AddAlc and AddFaith after the earlier ones, so they find tiles already taken
        /// by the homes and clusters.
        /// </summary>
        protected override void SetObjects(Civilization[] civ, Tile[][] tiles, Vector2D[] positions, Random rand)
        {
            int size = tiles.Length;
            // キャラクターを初期配置する場所
            Point2D[] startPoints = GetStartPoints(civ, size, 0.8f, rand, 0.05f);
            for (int i = 0; i < civ.Length; i++)
            {
                // 周囲12マスは視界が効く
                ApplyToCircle(startPoints[i], 11, tiles, t => t.IsUserArea = true);
                // 中央に神殿を作る
                if (!AddBuilding(startPoints[i].X - 1, startPoints[i].Y - 1, BuildingType.HomeCenter, civ[i], tiles))
                    throw new Exception();
            }

            // 資源の配置
            Func<Point2D, Tile[][], bool> addMagic = (p, t) =>
            {
                // Places one Size1 magic resource and marks Exists within 2 tiles and Exists2
                // within 3.
                if (AddMagic(p.X, p.Y, ResouceSize.Size1, t, true, true, false))
                { // 配置できてたら
                    ApplyToCircle(p, 2, tiles, a => a.Exists = true);
                    ApplyToCircle(p, 3, tiles, a => a.Exists2 = true); // 移動可能領域
                    return true;
                }
                else return false;
            };
            // Tries an alchemy resource with the stricter flag set. s8ag below differs only in its
            // third argument and is the fallback used after this one fails.
            Func<Point2D, Tile[][], bool> s8a = (p, t) =>
                {
                    if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, true, false))
                    {
                        ApplyToCircle(p, 8, tiles, a => a.Exists = true);
                        return true;
                    }
                    else return false;
                };
            Func<Point2D, Tile[][], bool> s8ag = (p, t) =>
            {
                if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
                {
                    ApplyToCircle(p, 8, tiles, a => a.Exists = true);
                    return true;
                }
                else return false;
            };
            // Faith counterpart of s8a; s8fg differs only in its last argument and is the
            // fallback.
            Func<Point2D, Tile[][], bool> s8f = (p, t) =>
            {
                if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true))
                {
                    ApplyToCircle(p, 8, tiles, a => a.Exists = true);
                    return true;
                }
                else return false;
            };
            Func<Point2D, Tile[][], bool> s8fg = (p, t) =>
            {
                if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
                {
                    ApplyToCircle(p, 8, tiles, a => a.Exists = true);
                    return true;
                }
                else return false;
            };
            // The lambdas in this loop run synchronously inside ApplyToPoints, so the captured
            // civ[i] is the current civilization.
            for (int i = 0; i < civ.Length; i++)
            {
                // クラスタ配置
                var pdoints1 = GetTilesInCircle(startPoints[i], 7, 8, tiles);
                // Units go on the 4 to 6 ring and resources on the 7 to 8 ring, which keeps them
                // apart around the home.
                var pdoints2 = GetTilesInCircle(startPoints[i], 4, 6, tiles);
                var x = 0;
                var y = 0;
                ApplyToPoints(pdoints1, 3, tiles, rand, addMagic);
                // Records where the alchemy resource landed in x and y so the faith step can clear
                // the Exists3 area it set.
                ApplyToPoints(pdoints1, 1, tiles, rand, (p, t) =>
                {
                    if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
                    {
                        ApplyToCircle(p, 6, tiles, a => a.Exists = true);
                        ApplyToCircle(p, 15, tiles, a => a.Exists2 = true);
                        ApplyToCircle(p, 11, tiles, a => a.Exists3 = true);
                        x = p.X;
                        y = p.Y;
                        return true;
                    }
                    return false;
                });
                ApplyToPoints(pdoints1, 1, tiles, rand, (p, t) =>
                {
                    if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true))
                    {
                        ApplyToCircle(p, 4, tiles, a => a.Exists = true);
                        // Moves the Exists3 area from the alchemy resource, radius 11, to the
                        // faith resource, radius 14, so only the latter area keeps the flag.
                        ApplyToCircle(new Point2D(x, y), 11, tiles, a => a.Exists3 = false);
                        ApplyToCircle(p, 14, tiles, a => a.Exists3 = true);
                        return true;
                    }
                    return false;
                });
                // One unique unit with argument 0 and six farmers, each counted through
                // ApplyToPoints' retry limit.
                ApplyToPoints(pdoints2, 1, tiles, rand, (p, t) => AddUnitUnique(p.X, p.Y, 0, civ[i], t));
                ApplyToPoints(pdoints2, 6, tiles, rand, (p, t) => AddUnitFarmer(p.X, p.Y, civ[i], t));
            }
            for (int i = 0; i < civ.Length; i++)
            {
                var pdoints = GetTilesInCircle(startPoints[i], 12, 13, tiles);
                // Two forests start at random points on the 12 to 13 ring; each may land on the
                // same point, and each makes the tiles within 12 user area.
                var p = pdoints[rand.Next(pdoints.Length)];
                CreateForest(p, 20, tiles, rand);
                ApplyToCircle(p, 12, tiles, a => a.IsUserArea = true);
                p = pdoints[rand.Next(pdoints.Length)];
                CreateForest(p, 20, tiles, rand);
                ApplyToCircle(p, 12, tiles, a => a.IsUserArea = true);
                var bpoints = GetTilesInCircle(startPoints[i], 15, 16, tiles);
                // The looser s8ag is tried only when s8a returns false, which takes about 500
                // failed attempts.
                if (!ApplyToPoints(bpoints, 1, tiles, rand, s8a))
                {
                    ApplyToPoints(bpoints, 1, tiles, rand, s8ag);
                }
                if (!ApplyToPoints(bpoints, 1, tiles, rand, s8f))
                {
                    ApplyToPoints(bpoints, 1, tiles, rand, s8fg);
                }
                // Widens the home's user area from radius 11 to 16 after the outer ring is filled.
                ApplyToCircle(startPoints[i], 16, tiles, a => a.IsUserArea = true);
            }

            var pointss = GetAllTiles(tiles);
            var dic = new Dictionary<int, Point2D[]>();
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    var count = j + i * 4;
                    // Splits the map into a 4x4 grid of size/4 squares keyed by column + row*4;
                    // size 120 gives 30x30 cells. When size is not a multiple of 4, the last rows
                    // and columns belong to no cell.
                    dic.Add(count, GetTilesInRectangle(new RectI(size / 4 * j, size / 4 * i, size / 4, size / 4), tiles));
                }
            }
            // Scales with civilization count n as 2n/((n-2)/6+1): n=2 gives 4, n=4 gives 6 and n=8
            // gives 8. faith2 multiplies this by (size/120)^2 before truncating, so size 240
            // quadruples it.
            var faith = (int)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1));
            var faith2 = (int)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1) * (size / 120f) * (size / 120f));
            // Places faith2 Size2 faith resources round-robin over the four central cells, keys 5,
            // 6, 9 and 10. Each cell gets up to 11 random tries per pass, and the loop stops when
            // the count hits zero or a whole pass places nothing.
            while (faith2 > 0)
            {
                var before = faith2;
                for (var i = 1; i < 3; i++)
                {
                    for (var j = 1; j < 3; j++)
                    {
                        var count = i + j * 4;
                        var b = false;
                        var trycount = 0;
                        while (true)
                        {
                            if (faith2 == 0 || trycount > 10) break;
                            var p = dic[count][rand.Next(dic[count].Length)];
                            if (AddFaith(p.X, p.Y, ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(p, 6, tiles, a => a.Exists = true);
                                b = true;
                                faith2--;
                            }
                            trycount++;
                            if (b) break;
                        }
                    }
                }
                if (faith2 == before) break;
            }
            // Same round-robin as above, but the count named faith drives Size2 alchemy
            // placements.
            while (faith > 0)
            {
                var before = faith;
                for (var i = 1; i < 3; i++)
                {
                    for (var j = 1; j < 3; j++)
                    {
                        var count = i + j * 4;
                        var b = false;
                        var trycount = 0;
                        while (true)
                        {
                            if (faith == 0 || trycount > 10) break;
                            var p = dic[count][rand.Next(dic[count].Length)];
                            if (AddAlc(p.X, p.Y, ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(p, 6, tiles, a => a.Exists = true);
                                b = true;
                                faith--;
                            }
                            trycount++;
                            if (b) break;
                        }
                    }
                }
                if (faith == before) break;
            }
            // 障害物配置
            var obstacle = (int)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));
            // Same formula with factor 4, so n=2 gives 8; the two counts set how many single
            // random attempts are made for Size1 alchemy and faith, so fewer may land.
            var obstacle2 = (int)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));

            // Makes (size*size/400)/4 attempts at rock clusters, 9 for size 120. Each Size3 rock
            // seeds (size*size/1600)/2 Size2 tries on its 5 to 9 ring, 4 for size 120. Each of
            // those seeds (size*size/1600)/4 Size1 tries on its 2 to 3 ring, 2 for size 120.
            for (var i = 0; i < (size * size / 400) / 4; i++)
            {
                var p = pointss[rand.Next(pointss.Length)];
                if (AddObstacle(p.X, p.Y, ObstacleSize.Size3, tiles, false))
                {
                    var pdots = GetTilesInCircle(p, 5, 9, tiles);
                    for (var j = 0; j < (size * size / 1600) / 2; j++)
                    {
                        var pd = pdots[rand.Next(pdots.Length)];
                        if (AddObstacle(pd.X, pd.Y, ObstacleSize.Size2, tiles, false))
                        {
                            var pdotss = GetTilesInCircle(pd, 2, 3, tiles);
                            for (var k = 0; k < (size * size / 1600) / 4; k++)
                            {
                                var pp = pdotss[rand.Next(pdotss.Length)];
                                AddObstacle(pp.X, pp.Y, ObstacleSize.Size1, tiles, false);
                            }
                        }
                    }
                }
            }
            for (var i = 0; i < obstacle; i++)
            {
                var p = pointss[rand.Next(pointss.Length)];
                if (AddAlc(p.X, p.Y, ResouceSize.Size1, tiles, false, false, false))
                {
                    ApplyToCircle(p, 4, tiles, a => a.Exists = true);
                }
            }
            for (var i = 0; i < obstacle2; i++)
            {
                var p = pointss[rand.Next(pointss.Length)];
                if (AddFaith(p.X, p.Y, ResouceSize.Size1, tiles, false, false, false))
                {
                    ApplyToCircle(p, 4, tiles, a => a.Exists = true);
                }
            }
            // Adds size*size/600 forests, 24 for size 120, each with count size/11, and marks
            // Exists within 10 around each start point.
            for (var i = 0; i < (size * size / 600); i++)
            {
                var p = pointss[rand.Next(pointss.Length)];
                CreateForest(p, (int)(size / 11f), tiles, rand);
                ApplyToCircle(p, 10, tiles, a => a.Exists = true);
            }
            for (int i = 0; i < civ.Length; i++)
            {
                // Converts tiles to pixel centers at 32 pixels per tile: tile (5,7) becomes
                // (176,240). The array is indexed by each civilization's pnum, not by its order in
                // civ.
                positions[civ[i].pnum].X = startPoints[i].X * 32 + 16;
                positions[civ[i].pnum].Y = startPoints[i].Y * 32 + 16;
            }
        }

        /// <summary>
        /// Lays out chip IDs in three passes. Every chip starts at 3, chips in a 3x3 around
        /// buildings and magic, alchemy or faith resources become 1, and chips at 3 near a 1 may
        /// turn a nearby block into 2.
        /// </summary>
        protected override void SetChips(Map mapTiles, Tile[][] tiles, Random rand)
        {
            int size = tiles.Length;

            // Both lookups return null outside the square grid, so the neighbourhood scans can run
            // past the edges.
            Func<int, int, Tile> getTile = (_tx, _ty) =>
            {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;
                return tiles[_tx][_ty];
            };
            Func<int, int, Map.MapTile> getChip = (_tx, _ty) =>
            {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;
                return mapTiles[_tx, _ty];
            };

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
                    Tile t = getTile(x, y);
                    if (t == null) continue;
                    if (t.Type == TileObjectType.Building || t.Type == TileObjectType.Magic || t.Type == TileObjectType.Alc || t.Type == TileObjectType.Faith)
                    {
                        for (int dy = y - 1; dy < y + 2; dy++)
                        {
                            for (int dx = x - 1; dx < x + 2; dx++)
                            {
                                Tile dt = getTile(dx, dy);
                                if (dt == null) continue;
                                mapTiles[dx, dy].chipID = 1;
                            }
                        }
                    }
                }
            }

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Map.MapTile mt = getChip(x, y);
                    // Chips already set to 2 by an earlier position in this scan are skipped, so
                    // the scan order shapes which blocks appear.
                    if (mt == null || mt.chipID < 3) continue;
                    int aroundPt = 0;
                    for (int dy = y - 1; dy < y + 2; dy++)
                    {
                        for (int dx = x - 1; dx < x + 2; dx++)
                        {
                            Map.MapTile dmt = getChip(dx, dy);
                            if (dmt == null || dmt.chipID != 1) continue;
                            aroundPt++;
                        }
                    }
                    // With one neighbouring 1-chip this fires half the time through rand.Next(2).
                    // With two or more it always fires, since rand.Next(1) and rand.Next(0) both
                    // return 0.
                    if (aroundPt > 0 && rand.Next(Math.Max(0, 3 - aroundPt)) == 0)
                    {
                        // Covers a 6x6 block from (x-2, y-2) to (x+3, y+3) and leaves 1-chips
                        // unchanged.
                        for (int dy = y - 2; dy < y + 4; dy++)
                        {
                            for (int dx = x - 2; dx < x + 4; dx++)
                            {
                                Map.MapTile dmt = getChip(dx, dy);
                                if (dmt == null || dmt.chipID == 1) continue;
                                dmt.chipID = 2;
                            }
                        }
                    }
                }
            }
        }
    }
}
