/*
 * Builds one kind of map in two stages: CreateMaterial loads textures and resource kinds, and the
 * two overrides then fill in the tile grid. SetObjects places each civilization's home building,
 * nearby resources, starting units and forests. It then scatters shared resources and more forests
 * over the map and writes each start position in pixels. The geometric helpers (circle, ring,
 * rectangle, whole grid) supply candidate tiles, and ApplyToPoints retries random candidates until
 * enough placements succeed. Placements mark the tiles around them through the Exists, Exists2,
 * Exists3 and IsUserArea flags. SetChips reads the object types on the tiles to choose chip ids,
 * so it only paints chip 1 around objects already placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main {
    sealed class MapGeneratorMnM : MapGenerator {
        /// <summary>
        /// Fills material slots 1 to 3 with one texture each, gives the magic list three resource
        /// kinds, and gives each alc and faith list a single kind; slot 0 is left as MapMaterial
        /// creates it.
        /// </summary>
        protected override MapMaterial CreateMaterial() {
            MapMaterial mapMaterial = new MapMaterial();

            mapMaterial.Materials[1] = new Texture[1];
            mapMaterial.Materials[1][0] = GraphicsManager.CreateTexture("Map/MahouNoMori/material1.png");
            mapMaterial.Materials[2] = new Texture[1];
            mapMaterial.Materials[2][0] = GraphicsManager.CreateTexture("Map/MahouNoMori/material2.png");
            mapMaterial.Materials[3] = new Texture[1];
            mapMaterial.Materials[3][0] = GraphicsManager.CreateTexture("Map/MahouNoMori/material3.png");

            mapMaterial.Magic1s = new ResourceKind[3];
            mapMaterial.Magic1s[0] = mapMaterial.LoadResourceKind("Map/MahouNoMori/Resource/Power1");
            mapMaterial.Magic1s[1] = mapMaterial.LoadResourceKind("Map/MahouNoMori/Resource/Power2");
            mapMaterial.Magic1s[2] = mapMaterial.LoadResourceKind("Map/MahouNoMori/Resource/Power3");

            mapMaterial.Alc1s = new ResourceKind[1];
            mapMaterial.Alc1s[0] = mapMaterial.LoadResourceKind("Map/Resource/Alc1");
            mapMaterial.Alc2s = new ResourceKind[1];
            mapMaterial.Alc2s[0] = mapMaterial.LoadResourceKind("Map/Resource/Alc2");
            mapMaterial.Alc3s = new ResourceKind[1];
            mapMaterial.Alc3s[0] = mapMaterial.LoadResourceKind("Map/Resource/Alc3");
            mapMaterial.Faith1s = new ResourceKind[1];
            mapMaterial.Faith1s[0] = mapMaterial.LoadResourceKind("Map/Resource/Faith");
            mapMaterial.Faith2s = new ResourceKind[1];
            mapMaterial.Faith2s[0] = mapMaterial.LoadResourceKind("Map/Resource/Faith2");

            return mapMaterial;
        }
        /// <summary>
        /// Calls the action on every tile whose Euclidean distance from center is at most radius,
        /// with the edge included: for center (5,5) and radius 2, (7,5) at distance 2 is hit and
        /// (7,6) at about 2.24 is not. It scans the whole grid on every call and treats it as
        /// square with side tiles.Length, indexed [x][y]. Circles that cross the edge are clipped,
        /// and the center itself may lie off the grid.
        /// </summary>
        private void ApplyToCircle(Point2D center, int radius, Tile[][] tiles, Action<Tile> a) {
            int size = tiles.Length;

            for (int y = 0; y < size; ++y) {
                for (int x = 0; x < size; ++x) {
                    double dist = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
                    if (dist <= radius) {
                        a(tiles[x][y]);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the ring of in-grid tiles whose distance lies between the two radii, both bounds
        /// included. The result is empty if the whole ring falls outside the grid.
        /// </summary>
        private Point2D[] GetTilesInCircle(Point2D center, float innerRadius, float outerRadius, Tile[][] tiles) {
            int size = tiles.Length;
            List<Point2D> ps = new List<Point2D>();

            for (int y = 0; y < size; ++y) {
                for (int x = 0; x < size; ++x) {
                    double dist = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
                    if (dist >= innerRadius && dist <= outerRadius) {
                        ps.Add(new Point2D(x, y));
                    }
                }
            }

            return ps.ToArray();
        }
        /// <summary>
        /// Lists all size × size coordinates, row by row, for uniform random picks.
        /// </summary>
        private Point2D[] GetAllTiles(Tile[][] tiles) {
            int size = tiles.Length;
            List<Point2D> ps = new List<Point2D>();

            for (int y = 0; y < size; ++y) {
                for (int x = 0; x < size; ++x) {
                    ps.Add(new Point2D(x, y));
                }
            }

            return ps.ToArray();
        }
        /// <summary>
        /// Lists every coordinate in the rectangle with no clipping, so the caller must pass a
        /// rectangle inside the grid.
        /// </summary>
        private Point2D[] GetTilesInRectangle(RectI rect, Tile[][] tiles) {
            List<Point2D> ps = new List<Point2D>();

            for (int y = rect.Y; y < rect.Y + rect.Height; ++y) {
                for (int x = rect.X; x < rect.X + rect.Width; ++x) {
                    ps.Add(new Point2D(x, y));
                }
            }

            return ps.ToArray();
        }
        /// <summary>
        /// Picks random points, with repeats allowed, and calls f until count calls have counted as
        /// successes. After more than 500 failures in a row, the next call counts as a success
        /// whatever f returns, and the failure counter resets. With count 1 and an f that always
        /// fails, f runs 502 times and the method returns false. The result is true only if the
        /// last success was real, and a count of zero or less returns false without calling f.
        /// </summary>
        private bool ApplyToPoints(Point2D[] points, int count, Tile[][] tiles, Random rand, Func<Point2D, Tile[][], bool> f) {
            int success = 0;
            int exception = 0;
            while (success < count) {
                if (exception > 500) {
                    exception = 501;
                }
                if (f(points[rand.Next(points.Length)], tiles) || exception > 500) {
                    ++success;
                    if (success == count) {
                        if (exception > 500)
                            return false;
                        else
                            return true;
                    }
                    exception = 0;
                }
                ++exception;
            }
            return false;
        }
        /// <summary>
        /// Grows a cluster of size-1 magic from center in three phases, with a target of
        /// (int)(count * 0.3) successes, for example 36 for count 120.
        /// </summary>
        private void CreateForest(Point2D center, int count, Tile[][] tiles, Random rand) {
            int success = 0;
            Point2D master = center;
            List<Point2D> midpoints = new List<Point2D>();
            int exception = 0;
            // Random walk: each step tries a neighbour of master, offset by -1, 0 or 1 on each
            // axis, and a success moves master there. After more than 4 failures in a row, master
            // itself drifts one step. After 101 failures in a row the walk stops short of the
            // target.
            while (success < (int)(count * 0.3f)) {
                Point2D ps = master;
                ps.X += rand.Next(-1, 2);
                ps.Y += rand.Next(-1, 2);
                if (AddMagic(ps.X, ps.Y, ResouceSize.Size1, tiles, false, false, false)) {
                    midpoints.Add(ps);
                    master = ps;
                    exception = 0;
                    ++success;
                }
                else {
                    if (exception > 4) {
                        master.X += rand.Next(-1, 2);
                        master.Y += rand.Next(-1, 2);
                    }
                    ++exception;
                    if (exception > 100) break;
                }
            }

            // Tries a 4 × 4 block around each walk point, offsets -2 to +1 because the upper bound
            // is exclusive, and keeps the tiles where magic was placed.
            List<Point2D> secpoints = new List<Point2D>();
            foreach (Point2D mid in midpoints) {
                for (int i = mid.X - 2; i < mid.X + 2; ++i) {
                    for (int j = mid.Y - 2; j < mid.Y + 2; ++j) {
                        if (AddMagic(i, j, ResouceSize.Size1, tiles, false, false, false))
                            secpoints.Add(new Point2D(i, j));
                    }
                }
            }

            // Sets Exists on an 8 × 8 block, offsets -4 to +3, around every walk point and then
            // every second-phase point. Only in-grid tiles are touched.
            foreach (Point2D mid in midpoints) {
                for (int i = mid.X - 4; i < mid.X + 4; ++i) {
                    for (int j = mid.Y - 4; j < mid.Y + 4; ++j) {
                        if (!Utls.outTile(i, j, tiles.Length)) tiles[i][j].Exists = true;
                    }
                }
            }
            foreach (Point2D sec in secpoints) {
                for (int i = sec.X - 4; i < sec.X + 4; ++i) {
                    for (int j = sec.Y - 4; j < sec.Y + 4; ++j) {
                        if (!Utls.outTile(i, j, tiles.Length)) tiles[i][j].Exists = true;
                    }
                }
            }
        }
        /// <summary>
        /// Runs in four passes: home areas, resources and units near each start, then forests and
        /// outer resources per start. After those come shared resources in the central blocks, then
        /// random resources and forests anywhere. Each pass runs for every civilization before the
        /// next begins.
        /// </summary>
        protected override void SetObjects(Civilization[] civ, Tile[][] tiles, Vector2D[] positions, Random rand) {
            int size = tiles.Length;
            // starts is indexed like civ, so it must hold at least civ.Length points.
            Point2D[] starts = GetStartPoints(civ, size, 0.8f, rand, 0.05f);

            for (int i = 0; i < civ.Length; ++i) {
                // Marks radius 11 as user area and puts the HomeCenter one tile up and left of the
                // start. If that building cannot be placed, generation aborts with an exception.
                ApplyToCircle(starts[i], 11, tiles, delegate(Tile a) {
                    a.IsUserArea = true;
                });
                if (!AddBuilding(starts[i].X - 1, starts[i].Y - 1, BuildingType.HomeCenter, civ[i], tiles))
                    throw new Exception();
            }
            for (int i = 0; i < civ.Length; ++i) {
                // nears is the ring at distance 7 to 8 and fars the ring at 4 to 6; the names are
                // used as they stand.
                Point2D[] nears = GetTilesInCircle(starts[i], 7, 8, tiles);
                Point2D[] fars = GetTilesInCircle(starts[i], 4, 6, tiles);
                int anc = 0;
                int anf = 0;

                // Three size-1 magic sources in the 7–8 ring, each setting Exists within 2 and
                // Exists2 within 3 of itself.
                ApplyToPoints(nears, 3, tiles, rand, (p, t) => {
                    if (AddMagic(p.X, p.Y, ResouceSize.Size1, t, true, true, false)) {
                        ApplyToCircle(p, 2, tiles, (a) => a.Exists = true);
                        ApplyToCircle(p, 3, tiles, (a) => a.Exists2 = true);
                        return true;
                    }
                    return false;
                });

                // One size-2 alc source, which sets Exists within 6, Exists2 within 15 and Exists3
                // within 11. Its position is stored in anf (X) and anc (Y) for the faith step
                // below. If no alc was actually placed, both stay 0.
                ApplyToPoints(nears, 1, tiles, rand, (p, t) => {
                    if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false)) {
                        ApplyToCircle(p, 6, tiles, (a) => a.Exists = true);
                        ApplyToCircle(p, 15, tiles, (a) => a.Exists2 = true);
                        ApplyToCircle(p, 11, tiles, (a) => a.Exists3 = true);
                        anf = p.X;
                        anc = p.Y;
                        return true;
                    }
                    return false;
                });
                // The faith source clears the Exists3 circle left by the alc, centred on (anf,
                // anc), and then sets its own Exists3 circle of radius 14. The alc step must
                // therefore run first.
                ApplyToPoints(nears, 1, tiles, rand, (p, t) => {
                    if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true)) {
                        ApplyToCircle(p, 4, tiles, (a) => a.Exists = true);
                        ApplyToCircle(new Point2D(anf, anc), 11, tiles, (a) => a.Exists3 = false);
                        ApplyToCircle(p, 14, tiles, (a) => a.Exists3 = true);
                        return true;
                    }
                    return false;
                });


                // One unique unit (kind 0) and six farmers for this civilization, on tiles 4 to 6
                // from the start.
                ApplyToPoints(fars, 1, tiles, rand, (p, t) => { return AddUnitUnique(p.X, p.Y, 0, civ[i], t); });
                ApplyToPoints(fars, 6, tiles, rand, (p, t) => { return AddUnitFarmer(p.X, p.Y, civ[i], t); });
            }

            for (int i = 0; i < civ.Length; ++i) {
                // Two forests seeded in the ring at distance 12 to 13, each with a target of 120
                // (36 walk steps) and a user area of radius 12. Both seeds may land on the same
                // tile.
                Point2D[] sec = GetTilesInCircle(starts[i], 12, 13, tiles);
                Point2D pp = sec[rand.Next(sec.Length)];
                CreateForest(pp, 120, tiles, rand);
                ApplyToCircle(pp, 12, tiles, (a) => a.IsUserArea = true);
                pp = sec[rand.Next(sec.Length)];
                CreateForest(pp, 120, tiles, rand);
                ApplyToCircle(pp, 12, tiles, (a) => a.IsUserArea = true);

                // In the ring at distance 15 to 16, an alc is tried with the second flag true.
                // Only if the last try had to be forced is it retried with that flag false. Faith
                // follows the same pattern with its third flag.
                Point2D[] areas = GetTilesInCircle(starts[i], 15, 16, tiles);
                if (!ApplyToPoints(areas, 1, tiles, rand, (p, t) => {
                    if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, true, false)) {
                        ApplyToCircle(p, 8, tiles, (a) => a.Exists = true);
                        return true;
                    }
                    return false;
                })) {
                    ApplyToPoints(areas, 1, tiles, rand, (p, t) => {
                        if (AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false)) {
                            ApplyToCircle(p, 8, tiles, (a) => a.Exists = true);
                            return true;
                        }
                        return false;
                    });
                }
                if (!ApplyToPoints(areas, 1, tiles, rand, (p, t) => {
                    if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true)) {
                        ApplyToCircle(p, 8, tiles, (a) => a.Exists = true);
                        return true;
                    }
                    return false;
                })) {
                    ApplyToPoints(areas, 1, tiles, rand, (p, t) => {
                        if (AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, false)) {
                            ApplyToCircle(p, 8, tiles, (a) => a.Exists = true);
                            return true;
                        }
                        return false;
                    });
                }
                // Claims radius 16 as user area after all the per-start placements, so the later
                // scattered resources avoid or respect it according to the Add methods.
                ApplyToCircle(starts[i], 16, tiles, (a) => a.IsUserArea = true);
            }

            Point2D[] allpos = GetAllTiles(tiles);

            // Splits the grid into 16 square blocks, id = x + y * 4, each with side size / 4; for
            // size 120 they are 30 × 30. With integer division, the last size % 4 rows and columns
            // belong to no block.
            Dictionary<int, Point2D[]> blocks = new Dictionary<int, Point2D[]>();
            for (int y = 0; y < 4; ++y) {
                for (int x = 0; x < 4; ++x) {
                    int id = x + y * 4;
                    blocks.Add(id, GetTilesInRectangle(new RectI(size / 4 * x, size / 4 * y, size / 4, size / 4), tiles));
                }
            }

            // Both counts shrink per civilization as players are added: 2 players give 4/1 = 4 and
            // 8 players give 16/2 = 8. alcsize also scales with area by (size / 120)², so 2
            // players on a 240 map give 16.
            int midsize = (int)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1));
            int alcsize = (int)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1) * (size / 120f) * (size / 120f));
            // Places faith sources, counted by alcsize, round-robin over the four central blocks
            // (ids 5, 6, 9, 10). Each block gets one success per round or gives up after 11 tries.
            // The loop stops when the count is used up or a whole round places nothing.
            while (alcsize > 0) {
                bool placed = false;
                for (int i = 1; i < 3; ++i) {
                    for (int j = 1; j < 3; ++j) {
                        int id = i + j * 4;
                        bool pass = false;

                        int exception = 0;
                        do {
                            if (alcsize == 0) break;
                            if (exception > 10) break;
                            Point2D p = blocks[id][rand.Next(blocks[id].Length)];
                            if (AddFaith(p.X, p.Y, ResouceSize.Size2, tiles, false, false, false)) {
                                ApplyToCircle(p, 6, tiles, (a) => a.Exists = true);
                                pass = true;
                                placed = true;
                                --alcsize;
                            }
                            ++exception;
                        } while (!pass);
                    }
                }
                if (!placed) break;
            }
            // Same round-robin as above, placing size-2 alc sources counted by midsize.
            while (midsize > 0) {
                bool placed = false;
                for (int i = 1; i < 3; ++i) {
                    for (int j = 1; j < 3; ++j) {
                        int id = i + j * 4;
                        bool pass = false;

                        int exception = 0;
                        do {
                            if (midsize == 0) break;
                            if (exception > 10) break;
                            Point2D p = blocks[id][rand.Next(blocks[id].Length)];
                            if (AddAlc(p.X, p.Y, ResouceSize.Size2, tiles, false, false, false)) {
                                ApplyToCircle(p, 6, tiles, (a) => a.Exists = true);
                                pass = true;
                                placed = true;
                                --midsize;
                            }
                            ++exception;
                        } while (!pass);
                    }
                }
                if (!placed) break;
            }

            // Both counts use the same formula times 4, for example 8 with 2 players. Each count
            // is a number of attempts at random tiles anywhere, and failed attempts are not
            // retried.
            int largecount = (int)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));
            int midcount = (int)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));
            for (int count = 0; count < largecount; ++count) {
                Point2D p = allpos[rand.Next(allpos.Length)];
                if (AddAlc(p.X, p.Y, ResouceSize.Size1, tiles, false, false, false)) {
                    ApplyToCircle(p, 4, tiles, (a) => a.Exists = true);
                }
            }
            for (int count = 0; count < midcount; ++count) {
                Point2D p = allpos[rand.Next(allpos.Length)];
                if (AddFaith(p.X, p.Y, ResouceSize.Size1, tiles, false, false, false)) {
                    ApplyToCircle(p, 4, tiles, (a) => a.Exists = true);
                }
            }

            // Adds size² / 400 forests anywhere, 36 on a 120 map. Each has a target of size / 2.5,
            // which is 48 and so 14 walk steps there, and sets Exists within 10 of its seed.
            for (int count = 0; count < size * size / 400; ++count) {
                Point2D p = allpos[rand.Next(allpos.Length)];
                CreateForest(p, (int)(size / 2.5f), tiles, rand);
                ApplyToCircle(p, 10, tiles, (a) => a.Exists = true);
            }

            for (int i = 0; i < civ.Length; ++i) {
                // Converts tiles to the pixel centre of a 32-pixel tile, so tile 10 becomes 336.
                // The result is stored by each civilization's pnum rather than its index in civ.
                positions[civ[i].pnum].X = starts[i].X * 32 + 16;
                positions[civ[i].pnum].Y = starts[i].Y * 32 + 16;
            }
        }
        protected override void SetChips(Map mapTiles, Tile[][] tiles, Random rand) {
            int size = tiles.Length;
            // Both lookups return null off the grid, so the neighbourhood loops below can step
            // past the edges.
            Func<int, int, Tile> getTile = (_tx, _ty) => {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;
                return tiles[_tx][_ty];
            };
            Func<int, int, Map.MapTile> getMapTile = (_tx, _ty) => {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;
                return mapTiles[_tx, _ty];
            };
            for (int y = 0; y < size; ++y) {
                for (int x = 0; x < size; ++x) {
                    // Every chip starts as 3, the value later treated as untouched.
                    mapTiles[x, y].chipID = 3;
                }
            }
            // Sets chip 1 on the 3 × 3 square around each building, magic, alc or faith tile. In
            // these loops mx is the y coordinate and mxx the x coordinate.
            for (int y = 0; y < size; ++y) {
                for (int x = 0; x < size; ++x) {
                    Tile t = getTile(x, y);
                    if (t != null) {
                        if (t.Type == TileObjectType.Building || t.Type == TileObjectType.Magic
                            || t.Type == TileObjectType.Alc || t.Type == TileObjectType.Faith) {
                            for (int mx = y - 1; mx < y + 2; ++mx) {
                                for (int mxx = x - 1; mxx < x + 2; ++mxx) {
                                    Tile tt = getTile(mxx, mx);
                                    if (tt != null) {
                                        mapTiles[mxx, mx].chipID = 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Single pass in reading order: tiles turned to 2 earlier in the pass fail the chipID
            // >= 3 test and are skipped. Counting chip-1 neighbours is not affected, because 2
            // never overwrites 1.
            for (int y = 0; y < size; ++y) {
                for (int x = 0; x < size; ++x) {
                    Map.MapTile tile = getMapTile(x, y);
                    if (tile != null) {
                        if (tile.chipID >= 3) {
                            int near = 0;
                            for (int mx = y - 1; mx < y + 2; ++mx) {
                                for (int mxx = x - 1; mxx < x + 2; ++mxx) {
                                    Map.MapTile tt = getMapTile(mxx, mx);
                                    if (tt != null) {
                                        if (tt.chipID == 1) {
                                            ++near;
                                        }
                                    }
                                }
                            }
                            // With one chip-1 neighbour, Next(2) gives a 1-in-2 chance. With two
                            // or more, the bound is 1 or 0 and Next returns 0, so the patch is
                            // always painted.
                            if (near > 0 && rand.Next(Math.Max(0, 3 - near)) == 0) {
                                // Paints a 6 × 6 patch at offsets -2 to +3, clipped to the grid,
                                // setting chip 2 everywhere except tiles already at 1.
                                for (int my = y - 2; my < y + 4; ++my) {
                                    for (int mx = x - 2; mx < x + 4; ++mx) {
                                        Map.MapTile t = getMapTile(mx, my);
                                        if (t != null) {
                                            if (t.chipID != 1) {
                                                t.chipID = 2;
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
