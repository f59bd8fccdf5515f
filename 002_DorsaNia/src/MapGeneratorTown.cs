/*
 * Loads the town map's materials and turns its tile grid into chip IDs. CreateMaterial fills the
 * texture slots and the resource and obstacle kinds. SetChips works on a square grid indexed
 * [x][y] in four ordered passes, each reading the chips the earlier ones wrote: every chip is set
 * to 3, obstacles to 0, cells around object tiles to 1, and then 2 is spread at random near those
 * 1s. SetObjects always throws. The private helpers collect or visit grid points by circle, ring,
 * rectangle or whole grid, and ApplyToPoints draws from such a set at random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main
{
    sealed class MapGeneratorTown : MapGenerator
    {
        /// <summary>
        /// Each of the four texture slots gets a single texture. Magic1s holds three town-specific
        /// kinds, while the alchemy and faith kinds come from shared Map/Resource paths. Obstacle0s
        /// holds the road kind and Obstacle2s the house kind.
        /// </summary>
        protected override MapMaterial CreateMaterial()
        {
            MapMaterial material = new MapMaterial();
            material.Materials[0] = new Texture[1];
            material.Materials[0][0] = GraphicsManager.CreateTexture("Map/Town/material0.png");

            material.Materials[1] = new Texture[1];
            material.Materials[1][0] = GraphicsManager.CreateTexture("Map/Town/material1.png");

            material.Materials[2] = new Texture[1];
            material.Materials[2][0] = GraphicsManager.CreateTexture("Map/Town/material2.png");

            material.Materials[3] = new Texture[1];
            material.Materials[3][0] = GraphicsManager.CreateTexture("Map/Town/material3.png");

            material.Magic1s = new ResourceKind[3];
            material.Magic1s[0] = material.LoadResourceKind("Map/Town/Resource/Power1");
            material.Magic1s[1] = material.LoadResourceKind("Map/Town/Resource/Power2");
            material.Magic1s[2] = material.LoadResourceKind("Map/Town/Resource/Power3");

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

            material.Obstacle0s = new ObstacleKind[1];
            material.Obstacle0s[0] = material.LoadObstacleKind("Map/Town/Obstacle/Road0");
            material.Obstacle2s = new ObstacleKind[1];
            material.Obstacle2s[0] = material.LoadObstacleKind("Map/Town/Obstacle/House");

            return material;
        }

        /// <summary>
        /// Visits every tile whose Euclidean distance from center is at most radius, scanning the
        /// whole grid with tiles.Length as both width and height. With center (5,5) and radius 2,
        /// tile (6,6) at about 1.41 is visited, but (7,7) at about 2.83 is not.
        /// </summary>
        private void ApplyToCircle(Point2D center, int radius, Tile[][] tiles, Action<Tile> action)
        {
            int size = tiles.Length;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    double d = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));

                    if (radius >= d)
                    {
                        action(tiles[x][y]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the points in the closed ring innerRadius &lt;= d &lt;= outerRadius. An
        /// innerRadius of 0 gives a filled disc, and an innerRadius larger than outerRadius gives
        /// an empty array.
        /// </summary>
        private Point2D[] GetTilesInCircle(Point2D center, float innerRadius, float outerRadius, Tile[][] tiles)
        {
            List<Point2D> points = new List<Point2D>();
            int size = tiles.Length;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    double d = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));

                    if (false == (d < innerRadius) && false == (d > outerRadius))
                    {
                        points.Add(new Point2D(x, y));
                    }
                }
            }

            return points.ToArray();
        }

        /// <summary>
        /// Lists every (x, y) of the square grid, row by row.
        /// </summary>
        private Point2D[] GetAllTiles(Tile[][] tiles)
        {
            List<Point2D> points = new List<Point2D>();
            int size = tiles.Length;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    points.Add(new Point2D(x, y));
                }
            }

            return points.ToArray();
        }

        /// <summary>
        /// Covers x from rect.X up to but not including rect.X + rect.Width, and y in the same way.
        /// The points are not clipped to the grid, and a zero or negative width or height yields
        /// none.
        /// </summary>
        private Point2D[] GetTilesInRectangle(RectI rect, Tile[][] tiles)
        {
            List<Point2D> points = new List<Point2D>();

            for (int y = rect.Y; y < rect.Y + rect.Height; y++)
            {
                for (int x = rect.X; x < rect.X + rect.Width; x++)
                {
                    points.Add(new Point2D(x, y));
                }
            }

            return points.ToArray();
        }

        /// <summary>
        /// Draws points uniformly with replacement and counts only the draws where f returns true.
        /// The same point can be drawn again, and the loop runs until f has succeeded count times;
        /// a count of zero returns at once.
        /// </summary>
        private void ApplyToPoints(Point2D[] points, int count, Tile[][] tiles, Random rand, Func<Point2D, Tile[][], bool> f)
        {
            int m = 0;

            while (m < count)
            {
                Point2D p = points[rand.Next(points.Length)];

                if (f(p, tiles))
                {
                    m++;
                }
            }
        }


        protected override void SetObjects(Civilization[] civ, Tile[][] tiles, Vector2D[] positions, Random rand)
        {
            // The message says the town cannot be used on a random map, so every call ends in this
            // exception.
            throw new Exception("街はランダムマップで使用不可");
        }
        protected override void SetChips(Map mapTiles, Tile[][] tiles, Random rand)
        {
            int size = tiles.Length;

            // Both lookups return null outside 0..size-1, so the neighbourhood loops can skip
            // cells past the border instead of indexing out of range.
            Func<int, int, Tile> GetTile = (_tx, _ty) =>
            {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;

                return tiles[_tx][_ty];
            };
            Func<int, int, Map.MapTile> GetMapTile = (_tx, _ty) =>
            {
                if (_tx < 0) return null;
                if (_ty < 0) return null;
                if (_tx >= size) return null;
                if (_ty >= size) return null;

                return mapTiles[_tx, _ty];
            };


            // 3 is the base chip that the last pass compares against.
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
                    // Obstacles become chip 0, which no later pass overwrites.
                    if (tiles[x][y].Type == TileObjectType.Obstacle)
                    {
                        mapTiles[x, y].chipID = 0;
                    }
                }
            }

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Tile tle = GetTile(x, y);
                    if (tle == null) continue;


                    // Each building, magic, alchemy, faith or obstacle tile marks its 3x3
                    // neighbourhood with chip 1. Cells already at 0 are skipped, so obstacles keep
                    // their chip even next to objects.
                    if (tle.Type == TileObjectType.Building || tle.Type == TileObjectType.Magic
                        || tle.Type == TileObjectType.Alc || tle.Type == TileObjectType.Faith
                        || tle.Type == TileObjectType.Obstacle)
                    {
                        for (int _y = y - 1; _y < y + 2; _y++)
                        {
                            for (int _x = x - 1; _x < x + 2; _x++)
                            {
                                Tile _tle = GetTile(_x, _y);
                                if (_tle == null) continue;

                                if (mapTiles[_x, _y].chipID != 0)
                                {
                                    mapTiles[_x, _y].chipID = 1;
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
                    Map.MapTile tle = GetMapTile(x, y);
                    if (tle == null) continue;

                    // Only cells still at 3 seed the spread. The scan goes row by row and the
                    // spread reaches ahead, so a cell that an earlier seed has already turned to 2
                    // is no longer a seed.
                    if (tle.chipID >= 3)
                    {
                        int nomiNum = 0;
                        for (int _y = y - 1; _y < y + 2; _y++)
                        {
                            for (int _x = x - 1; _x < x + 2; _x++)
                            {
                                Map.MapTile _tle = GetMapTile(_x, _y);
                                if (_tle == null) continue;

                                if (_tle.chipID == 1) nomiNum++;
                            }
                        }

                        // Random.Next(n) returns a value below n, and returns 0 for n of 0 or 1.
                        // With one neighbouring 1 the test is Next(2) == 0, a one-in-two chance.
                        // With two or more it always passes, and with none nothing happens.
                        if (nomiNum > 0 && rand.Next(Math.Max(0, 3 - nomiNum)) == 0)
                        {
                            // The window runs from x-2 to x+3 and from y-2 to y+3, six cells each
                            // way and off-centre toward higher coordinates. It changes only chips
                            // other than 0 and 1, so the spread never covers obstacles or the
                            // borders around objects.
                            for (int _y = y - 2; _y < y + 4; _y++)
                            {
                                for (int _x = x - 2; _x < x + 4; _x++)
                                {
                                    Map.MapTile _tle = GetMapTile(_x, _y);
                                    if (_tle == null) continue;

                                    if (_tle.chipID != 1 && _tle.chipID != 0)
                                    {
                                        _tle.chipID = 2;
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
