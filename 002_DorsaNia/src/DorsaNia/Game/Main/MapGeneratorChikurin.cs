/*
 * Builds the Chikurin random map in two stages. SetObjects places each civilization's HomeCenter
 * on a ring around the map centre, then magic, Alc and Faith resources and starting units in rings
 * around every castle, then forests and outer resources, then contested resources in the four
 * central blocks, then scattered resources and forests across the whole grid. Ring and rectangle
 * point lists feed ApplyToPoints, which retries random picks, while ApplyToCircle stamps flags
 * such as Exists, Exists2, Exists3 and IsUserArea; the order of these stamps matters where one
 * clears what another set. SetChips then reads the placed tile types to paint chip IDs 1 to 4 in
 * bands outward from objects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using umw;

namespace DorsaNia.Game.Main
{
    /// <summary>ランダムマップの生成を受け持ちます</summary>
    sealed class MapGeneratorChikurin : MapGenerator
    {
        /// <summary>
        /// Four chip slots, 1 to 4, each hold one texture; SetChips assigns exactly these IDs.
        /// </summary>
        protected override MapMaterial CreateMaterial()
        {
            MapMaterial material = new MapMaterial();
            material.Materials[1] = new Texture[1];
            material.Materials[1][0] = GraphicsManager.CreateTexture("Map/Chikurin/material1.png");
            material.Materials[2] = new Texture[1];
            material.Materials[2][0] = GraphicsManager.CreateTexture("Map/Chikurin/material2.png");
            material.Materials[3] = new Texture[1];
            material.Materials[3][0] = GraphicsManager.CreateTexture("Map/Chikurin/material3.png");
            material.Materials[4] = new Texture[1];
            material.Materials[4][0] = GraphicsManager.CreateTexture("Map/Chikurin/material4.png");

            // Magic1s loads from a Chikurin-specific path, while the Alc and Faith kinds load from
            // shared Map/Resource paths.
            material.Magic1s = new ResourceKind[1];
            material.Magic1s[0] = material.LoadResourceKind("Map/Chikurin/Resource/Power1");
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
            return material;
        }

        /// <summary>
        /// タイルリストを走査して指定された範囲の中の全てのタイルに
        /// 指定された処理を適用していきます
        /// </summary>
        private void ApplyToCircle(umw.Point2D center, int radius, MapGenerator.Tile[][] tiles, Action<Tile> a)
        {
            // Visits every tile of the grid rather than a bounding box, so each call costs size
            // squared distance checks; tiles at distance equal to radius are included, and a
            // center off the grid still reaches in-grid tiles. Example: center (5,5), radius 2
            // includes (7,5) and (6,6) but not (7,6), at distance about 2.24.
            int size = tiles.Length;
            for (int tY = 0; tY < size; tY++)
            {
                for (int tX = 0; tX < size; tX++)
                {
                    double distance = Math.Sqrt(
                        (center.X - tX) * (center.X - tX) + (center.Y - tY) * (center.Y - tY)
                    );
                    if (radius < distance) { continue; }
                    a(tiles[tX][tY]);
                }
            }
        }

        private Point2D[] GetTilesInCircle(umw.Point2D center, float innerRadius, float outerRadius, MapGenerator.Tile[][] tiles)
        {
            var res = new List<Point2D>();
            int size = tiles.Length;
            for (int tY = 0; tY < size; tY++)
            {
                for (int tX = 0; tX < size; tX++)
                {
                    double distance = Math.Sqrt(
                        (center.X - tX) * (center.X - tX) + (center.Y - tY) * (center.Y - tY)
                    );
                    // Keeps tiles with innerRadius <= distance <= outerRadius, both ends
                    // inclusive; for center (20,20) with radii 7 and 8, (27,20) and (28,20)
                    // qualify but (26,20) does not. Results come in row-major order, Y outer.
                    if (innerRadius > distance) { continue; }
                    if (outerRadius < distance) { continue; }
                    res.Add(new Point2D(tX, tY));
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Lists every grid coordinate once, row by row; SetObjects draws uniformly random
        /// positions from it.
        /// </summary>
        private Point2D[] GetAllTiles(MapGenerator.Tile[][] tiles)
        {
            var res = new List<Point2D>();
            int size = tiles.Length;
            for (int tY = 0; tY < size; tY++)
            {
                for (int tX = 0; tX < size; tX++)
                {
                    res.Add(new Point2D(tX, tY));
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Walks the half-open rectangle X to X+Width-1 by Y to Y+Height-1; coordinates come
        /// straight from rect without a check against the grid, and tiles is not read.
        /// </summary>
        private Point2D[] GetTilesInRectangle(RectI rect, MapGenerator.Tile[][] tiles)
        {
            var res = new List<Point2D>();
            for (int tY = rect.Y; tY < rect.Y + rect.Height; tY++)
            {
                for (int tX = rect.X; tX < rect.X + rect.Width; tX++)
                {
                    res.Add(new Point2D(tX, tY));
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Picks random entries of points until count placements are recorded, with f deciding and
        /// performing each placement. A pick counts when f returns true, or when more than 500
        /// misses have piled up since the last placement, in which case it counts anyway. The
        /// result reflects only the final placement: true if it succeeded within the miss limit,
        /// false if the limit had been passed (even if f then succeeded) or if count is zero or
        /// less.
        /// </summary>
        private bool ApplyToPoints(Point2D[] points, int count, MapGenerator.Tile[][] tiles, Random rand, Func<Point2D, MapGenerator.Tile[][], bool> f)
        {
            int createdCount = 0;
            int failedCount = 0;
            while (createdCount < count)
            {
                if (failedCount > 500)
                {
                    failedCount = 501;//最大値になっておかしくなるのでオーバーフローしないように
                }
                // f runs first even past the limit, so a forced pass still makes one real attempt.
                // Example with count 1: after 501 misses failedCount is 501, the next pass is
                // forced and the method returns false.
                if (f(points[rand.Next(points.Length)], tiles) == true || failedCount > 500)
                {
                    createdCount++;
                    if (createdCount == count)
                    {
                        if (failedCount > 500) { return false; }
                        return true;
                    }
                    // Resetting to 0 followed by the increment below leaves failedCount at 1 after
                    // each placement, so the limit counts misses since the last one.
                    failedCount = 0;
                }
                failedCount++;
            }
            return false;
        }

        /// <summary>
        /// Grows one forest as a random walk of Size1 magic placements, pads it with a second set
        /// of placements, then marks the surrounding area Exists. Example: count 80 aims for
        /// (int)(80 * 0.3f) = 24 walk steps.
        /// </summary>
        private void CreateForest(umw.Point2D center, int count, MapGenerator.Tile[][] tiles, Random rand)
        {
            //森部分の作成
            int createdCountGrid = 0;
            Point2D nowForestPosition = center;
            List<Point2D> forestPoints = new List<Point2D>();
            int forestFailedCount = 0;
            while (createdCountGrid < (int)(count * 0.3f))
            {
                Point2D p = nowForestPosition;
                // rand.Next(-1, 2) yields -1, 0 or 1, so each try lands on one of the nine cells
                // around the current walk position, itself included.
                p.X += rand.Next(-1, 2);
                p.Y += rand.Next(-1, 2);
                if (AddMagic(p.X, p.Y, MapGenerator.ResouceSize.Size1, tiles, false, false, false))
                {
                    forestPoints.Add(p);
                    nowForestPosition = p;
                    forestFailedCount = 0;
                    createdCountGrid++;
                }
                else
                {
                    // After more than four misses in a row the walk origin itself drifts one
                    // random step so the walk can leave a blocked spot; more than 100 consecutive
                    // misses end the walk early with fewer trees.
                    if (forestFailedCount > 4)
                    {
                        nowForestPosition.X += rand.Next(-1, 2);
                        nowForestPosition.Y += rand.Next(-1, 2);
                    }
                    forestFailedCount++;
                    if (forestFailedCount > 100) { break; }
                }
            }
            //森のダミーの作成
            List<Point2D> newforestPoints = new List<Point2D>();
            foreach (Point2D p in forestPoints)
            {
                // Here y runs over X coordinates and x over Y coordinates, matching the AddMagic
                // argument order; the window spans offsets -2 to +1, 4 by 4 around each walk
                // point.
                for (int y = p.X - 2; y < p.X + 2; y++)
                {
                    for (int x = p.Y - 2; x < p.Y + 2; x++)
                    {
                        if (AddMagic(y, x, MapGenerator.ResouceSize.Size1, tiles, false, false, false))
                        {
                            newforestPoints.Add(new Point2D(y, x));
                        }
                    }
                }
            }
            // Walk points and padding points both mark Exists in an 8 by 8 window, offsets -4 to
            // +3, with Utls.outTile skipping coordinates off the grid; tiles is indexed [X][Y] as
            // elsewhere.
            foreach (Point2D p in forestPoints)
            {
                for (int y = p.X - 4; y < p.X + 4; y++)
                {
                    for (int x = p.Y - 4; x < p.Y + 4; x++)
                    {
                        if (Utls.outTile(y, x, tiles.Length) == true) { continue; }
                        tiles[y][x].Exists = true;
                    }
                }
            }
            foreach (Point2D p in newforestPoints)
            {
                for (int y = p.X - 4; y < p.X + 4; y++)
                {
                    for (int x = p.Y - 4; x < p.Y + 4; x++)
                    {
                        if (Utls.outTile(y, x, tiles.Length) == true) { continue; }
                        tiles[y][x].Exists = true;
                    }
                }
            }
        }

        protected override void SetObjects(Civilization[] civ, MapGenerator.Tile[][] tiles, Vector2D[] positions, Random rand)
        {
            int size = tiles.Length;
            // Sorting by team puts team-mates in neighbouring slots on the castle ring; the sorted
            // array is local, so the caller's order is unchanged, and positions is later indexed
            // by pnum rather than by slot.
            civ = civ.OrderBy(c => c.team).ToArray();
            //各国の城の位置を文明同士で離しておく
            Point2D[] castles = new Point2D[positions.Length];
            for (int i = 0; i < civ.Length; i++)
            {
                // Slots are spaced 360 / civ.Length apart at radius size * 0.4 around size / 2.
                // Example: size 120, slot 0 gives X = (int)(0 * 48 + 60) = 60 and Y = (int)(1 * 48
                // + 60) = 108.
                castles[i].X = (int)(Sin(360f / civ.Length * i) * size * 0.4 + size / 2);
                castles[i].Y = (int)(Cos(360f / civ.Length * i) * size * 0.4 + size / 2);
            }

            //城とユーザーエリアを作成
            for (int i = 0; i < civ.Length; i++)
            {
                ApplyToCircle(castles[i], 11, tiles, a => { a.IsUserArea = true; });
                // The HomeCenter is placed at the castle tile offset by -1 on both axes; a failed
                // placement aborts generation with an exception.
                if (AddBuilding(castles[i].X - 1, castles[i].Y - 1, BuildingType.HomeCenter, civ[i], tiles) == false) { throw new Exception(); }
            }


            //城周辺の作成
            for (int i = 0; i < civ.Length; i++)
            {
                // points1 holds tiles 7 to 8 from the castle for resources, points2 tiles 4 to 6
                // for units; the results of these ApplyToPoints calls are ignored, so a forced
                // placement just leaves fewer objects.
                Point2D[] points1 = GetTilesInCircle(castles[i], 7, 8, tiles);//大きく囲む魔チップを置えるポイント
                Point2D[] points2 = GetTilesInCircle(castles[i], 4, 6, tiles);//リソース及びユニットを置けるチップ

                int x = 0;
                int y = 0;

                //魔チップを3個設置
                ApplyToPoints(points1, 3, tiles, rand, (p, t) =>
                {
                    if (AddMagic(p.X, p.Y, MapGenerator.ResouceSize.Size1, t, true, true, false))
                    {
                        // Each placed magic chip marks Exists within radius 2 and Exists2 within
                        // radius 3.
                        ApplyToCircle(p, 2, tiles, a => { a.Exists = true; });
                        ApplyToCircle(p, 3, tiles, a => { a.Exists2 = true; });
                        return true;
                    }
                    return false;
                });

                //魔法素を5リソース設置
                ApplyToPoints(points1, 1, tiles, rand, (p, t) =>
                {
                    if (AddAlc(p.X, p.Y, MapGenerator.ResouceSize.Size2, t, true, true, false))
                    {
                        ApplyToCircle(p, 8, tiles, a => { a.Exists = true; });
                        // The Alc position is kept in x and y for the Faith step below; if this
                        // placement ends forced without success they stay 0 and the later clear
                        // centres on (0,0).
                        x = p.X;
                        y = p.Y;
                        return true;
                    }
                    return false;
                });

                //国ごとに1リソース設置
                ApplyToPoints(points1, 1, tiles, rand, (p, t) =>
                {
                    if (AddFaith(p.X, p.Y, MapGenerator.ResouceSize.Size2, t, true, false, true))
                    {
                        ApplyToCircle(p, 4, tiles, a => { a.Exists = true; });
                        // Order matters: Exists3 is first cleared within 11 of the Alc, then set
                        // within 14 of the Faith, so tiles inside both circles end up true.
                        ApplyToCircle(new Point2D(x, y), 11, tiles, a => { a.Exists3 = false; });
                        ApplyToCircle(p, 14, tiles, a => { a.Exists3 = true; });
                        return true;
                    }
                    return false;
                });

                //ユニットの作成
                ApplyToPoints(points2, 1, tiles, rand, (p, t) => AddUnitUnique(p.X, p.Y, 0, civ[i], t));

                // One unique unit with argument 0, then six farmers, all on the 4 to 6 ring; the
                // lambdas read civ[i] while ApplyToPoints runs inside the same iteration.
                ApplyToPoints(points2, 6, tiles, rand, (p, t) => AddUnitFarmer(p.X, p.Y, civ[i], t));
            }

            //各国の領域外の作成
            for (int i = 0; i < civ.Length; i++)
            {
                // Two forest centres per civilization come from the 12 to 13 ring; each forest
                // with count 80 aims for 24 walk steps and marks IsUserArea within 12 of its
                // centre.
                Point2D[] points0 = GetTilesInCircle(castles[i], 12, 13, tiles);

                Point2D forestCenter1 = points0[rand.Next(points0.Length)];//森の中心1
                CreateForest(forestCenter1, 80, tiles, rand);
                ApplyToCircle(forestCenter1, 12, tiles, a => { a.IsUserArea = true; });

                Point2D forestCenter2 = points0[rand.Next(points0.Length)];//森の中心2
                CreateForest(forestCenter2, 80, tiles, rand);
                ApplyToCircle(forestCenter2, 12, tiles, a => { a.IsUserArea = true; });

                // The 15 to 16 ring receives one Alc and one Faith per civilization.
                Point2D[] points = GetTilesInCircle(castles[i], 15, 16, tiles);//領域外ひっかりリソース及びユニットを置けるチップ


                //全容外に魔法素を設置
                if (ApplyToPoints(points, 1, tiles, rand, (p, t) =>
                {
                    if (AddAlc(p.X, p.Y, MapGenerator.ResouceSize.Size2, t, true, true, false))
                    {
                        ApplyToCircle(p, 8, tiles, a => { a.Exists = true; });
                        return true;
                    }
                    return false;
                }) == false)
                {
                    // Runs only when the first attempt ended past 500 misses; the retry passes
                    // false instead of true as the second flag.
                    ApplyToPoints(points, 1, tiles, rand, (p, t) =>
                    {
                        if (AddAlc(p.X, p.Y, MapGenerator.ResouceSize.Size2, t, true, false, false))
                        {
                            ApplyToCircle(p, 8, tiles, a => { a.Exists = true; });
                            return true;
                        }
                        return false;
                    });
                }

                //全容外に信仰素を設置
                if (ApplyToPoints(points, 1, tiles, rand, (p, t) =>
                {
                    if (AddFaith(p.X, p.Y, MapGenerator.ResouceSize.Size2, t, true, false, true))
                    {
                        ApplyToCircle(p, 8, tiles, a => { a.Exists = true; });
                        return true;
                    }
                    return false;
                }) == false)
                {
                    // The Faith retry drops the third flag from true to false.
                    ApplyToPoints(points, 1, tiles, rand, (p, t) =>
                    {
                        if (AddFaith(p.X, p.Y, MapGenerator.ResouceSize.Size2, t, true, false, false))
                        {
                            ApplyToCircle(p, 8, tiles, a => { a.Exists = true; });
                            return true;
                        }
                        return false;
                    });
                }
                // Everything within 16 of the castle becomes user area, covering all rings used
                // above.
                ApplyToCircle(castles[i], 16, tiles, a => { a.IsUserArea = true; });
            }

            //2文明以上の戦争エリアを設置                
            Point2D[] alltiles = GetAllTiles(tiles);

            // Splits the grid into 4 by 4 blocks keyed row * 4 + column, each size / 4 tiles wide;
            // with size 122 each block is 30 wide, and rows and columns 120 and 121 fall in no
            // block.
            Dictionary<int, Point2D[]> temp = new Dictionary<int, Point2D[]>();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int k = j + i * 4;
                    temp.Add(k, GetTilesInRectangle(new RectI((int)size / 4 * j, (int)size / 4 * i, (int)size / 4, (int)size / 4), tiles));
                }
            }

            // Both budgets use n * 2 / ((n - 2) / 6 + 1), which grows slower than n; for n = 8
            // that is 16 / 2 = 8. The second is further multiplied by (size / 120) squared, so n =
            // 2 with size 240 gives 4 * 2 * 2 = 16.
            int numberOfWarLandFaith = (int)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1));
            int numberOfBigonyFaith = (int)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1) * (size / 120f) * (size / 120f));

            while (numberOfBigonyFaith > 0)
            {
                bool anyCreated = false;
                for (int i = 1; i < 3; i++)
                {
                    for (int j = 1; j < 3; j++)
                    {
                        // z takes 5, 6, 9 and 10, the four central blocks; each block gets up to
                        // 11 random tries per pass, and passes repeat until the budget is spent or
                        // a whole pass places nothing.
                        int z = i + j * 4;
                        bool created = false;
                        int failedCount = 0;
                        do
                        {
                            // Once the budget reaches 0 mid-pass, the remaining blocks exit at
                            // once.
                            if (numberOfBigonyFaith == 0 || failedCount > 10) { break; }
                            Point2D po = temp[z][rand.Next(temp[z].Length)];
                            if (AddFaith(po.X, po.Y, MapGenerator.ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(po, 6, tiles, a => { a.Exists = true; });
                                created = true;
                                anyCreated = true;
                                numberOfBigonyFaith--;
                            }
                            failedCount++;
                        } while (created == false);
                    }
                }
                if (anyCreated == false) { break; }
            }

            // Same pass scheme as above, spending numberOfWarLandFaith on Size2 Alc placements.
            while (numberOfWarLandFaith > 0)
            {
                bool anyCreated = false;
                for (int i = 1; i < 3; i++)
                {
                    for (int j = 1; j < 3; j++)
                    {
                        int z = i + j * 4;
                        bool created = false;
                        int failedCount = 0;
                        do
                        {
                            if (numberOfWarLandFaith == 0 || failedCount > 10) { break; }
                            Point2D po = temp[z][rand.Next(temp[z].Length)];
                            if (AddAlc(po.X, po.Y, MapGenerator.ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(po, 6, tiles, a => { a.Exists = true; });
                                created = true;
                                anyCreated = true;
                                numberOfWarLandFaith--;
                            }
                            failedCount++;
                        } while (created == false);
                    }
                }
                if (anyCreated == false) { break; }
            }

            // Equal budgets of n * 4 / ((n - 2) / 6 + 1), e.g. 16 for n = 8; the loops below spend
            // the first on Alc and the second on Faith, one random try each with no retry, so
            // misses simply lower the total.
            int numberOfMiddleLandFaith = (int)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));
            int numberOfMiddleLandAlc = (int)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));
            for (int i = 0; i < numberOfMiddleLandFaith; i++)
            {
                Point2D p = alltiles[rand.Next(alltiles.Length)];
                if (AddAlc(p.X, p.Y, MapGenerator.ResouceSize.Size1, tiles, false, false, false))
                {
                    ApplyToCircle(p, 4, tiles, a => { a.Exists = true; });
                }
            }
            for (int i = 0; i < numberOfMiddleLandAlc; i++)
            {
                Point2D p = alltiles[rand.Next(alltiles.Length)];
                if (AddFaith(p.X, p.Y, MapGenerator.ResouceSize.Size1, tiles, false, false, false))
                {
                    ApplyToCircle(p, 4, tiles, a => { a.Exists = true; });
                }
            }
            // size * size / 200 extra forests, e.g. 72 for size 120, each with count (int)(120 /
            // 7f) = 17, which aims for (int)(17 * 0.3f) = 5 walk steps.
            for (int i = 0; i < size * size / 200; i++)
            {
                Point2D p = alltiles[rand.Next(alltiles.Length)];
                CreateForest(p, (int)(size / 7f), tiles, rand);
                ApplyToCircle(p, 10, tiles, a => { a.Exists = true; });
            }

            //城の位置から各プレイヤーのユニットの位置を決める
            for (int i = 0; i < civ.Length; i++)
            {
                // civ is in team order, so the castle in slot i goes to positions[civ[i].pnum];
                // each value is the tile index times 32 plus 16, the middle of a 32-wide cell,
                // e.g. tile 60 gives 1936.
                positions[civ[i].pnum].X = castles[i].X * 32 + 16;
                positions[civ[i].pnum].Y = castles[i].Y * 32 + 16;
            }
        }



        /// <summary>
        /// Paints chip IDs from the object layout: every tile starts at 4, turns 1 around objects,
        /// then bands of 2 and 3 spread outward at random. getTile and getMapTile return null off
        /// the grid, so the neighbourhood scans need no separate bounds checks; mapTiles is indexed
        /// with the same coordinates as tiles.
        /// </summary>
        protected override void SetChips(Map mapTiles, MapGenerator.Tile[][] tiles, Random rand)
        {
            //建物ごとにチップを設定
            int size = tiles.Length;
            var getTile = new Func<int, int, Tile>((int _tx, int _ty) =>
            {
                if (_tx < 0) { return null; }
                if (_ty < 0) { return null; }
                if (_tx >= size) { return null; }
                if (_ty >= size) { return null; }
                return tiles[_tx][_ty];
            });
            var getMapTile = new Func<int, int, Map.MapTile>((int _tx, int _ty) =>
            {
                if (_tx < 0) { return null; }
                if (_ty < 0) { return null; }
                if (_tx >= size) { return null; }
                if (_ty >= size) { return null; }
                return mapTiles[_tx, _ty];
            });
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    mapTiles[x, y].chipID = 4;
                }
            }

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Tile tile = getTile(x, y);
                    if (tile != null)
                    {
                        // Building, magic, Alc and Faith tiles each turn their 3 by 3
                        // neighbourhood to chip 1.
                        if (tile.Type == TileObjectType.Building || tile.Type == TileObjectType.Magic || tile.Type == TileObjectType.Alc || tile.Type == TileObjectType.Faith)
                        {
                            for (int y2 = y - 1; y2 < y + 2; y2++)
                            {
                                for (int x2 = x - 1; x2 < x + 2; x2++)
                                {
                                    Tile tile2 = getTile(x2, y2);
                                    if (tile2 != null)
                                    {
                                        mapTiles[x2, y2].chipID = 1;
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
                    Map.MapTile tile = getMapTile(x, y);
                    if (tile != null && tile.chipID >= 4)
                    {
                        int j = 0;
                        for (int y2 = y - 1; y2 < y + 2; y2++)
                        {
                            for (int x2 = x - 1; x2 < x + 2; x2++)
                            {
                                Map.MapTile tile2 = getMapTile(x2, y2);
                                if (tile2 != null && tile2.chipID == 1)
                                {
                                    j++;
                                }
                            }
                        }
                        // j counts chip-1 neighbours in the 3 by 3 around a chip-4 tile;
                        // rand.Next(max(0, 3 - j)) == 0 succeeds half the time for j = 1 and
                        // always for j >= 2, since Next(1) and Next(0) both return 0.
                        if (j > 0 && rand.Next(Math.Max(0, 3 - j)) == 0)
                        {
                            // A hit paints a 6 by 6 window, offsets -2 to +3, with chip 2 while
                            // leaving chip 1 alone; tiles painted ahead of the row-major scan are
                            // no longer >= 4 and are skipped.
                            for (int y2 = y - 2; y2 < y + 4; y2++)
                            {
                                for (int x2 = x - 2; x2 < x + 4; x2++)
                                {
                                    Map.MapTile tile2 = getMapTile(x2, y2);
                                    if (tile2 != null && tile2.chipID != 1)
                                    {
                                        tile2.chipID = 2;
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
                    Map.MapTile tile = getMapTile(x, y);
                    // Second band: tiles at chip 3 or 4 next to chip 1 or 2 use the same odds to
                    // paint chip 3 over the window, which can overwrite chip 2; newly painted
                    // chip-3 tiles still qualify later in the scan, so the band can keep
                    // spreading.
                    if (tile != null && tile.chipID >= 3)
                    {
                        int j = 0;
                        for (int y2 = y - 1; y2 < y + 2; y2++)
                        {
                            for (int x2 = x - 1; x2 < x + 2; x2++)
                            {
                                Map.MapTile tile2 = getMapTile(x2, y2);
                                if (tile2 != null && tile2.chipID < 3)
                                {
                                    j++;
                                }
                            }
                        }
                        if (j > 0 && rand.Next(Math.Max(0, 3 - j)) == 0)
                        {
                            for (int y2 = y - 2; y2 < y + 4; y2++)
                            {
                                for (int x2 = x - 2; x2 < x + 4; x2++)
                                {
                                    Map.MapTile tile2 = getMapTile(x2, y2);
                                    if (tile2 != null && tile2.chipID != 1)
                                    {
                                        tile2.chipID = 3;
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
