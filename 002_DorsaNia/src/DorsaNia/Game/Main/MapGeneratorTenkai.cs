/*
 * Builds one map layout on top of MapGenerator by overriding three steps. The first loads textures
 * plus resource and obstacle kinds. The second places start bases, units, resources and obstacles
 * on a square grid of tiles. The third picks a ground chip for every map cell. SetObjects fills
 * rings around each start point from GetStartPoints, then scatters shared resources in the four
 * middle cells of a 4×4 split of the map, obstacles in the outer band, and small resources
 * anywhere. ApplyToPoints draws random coordinates from lists made by the circle, ring and
 * rectangle helpers until a placement callback succeeds, and flags set by radius stay on the tiles
 * for every later step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using umw;

namespace DorsaNia.Game.Main
{
	/// <summary>常世のマップ</summary>
	sealed class MapGeneratorTenkai : MapGenerator
	{
		#region MapGenerator members

		/// <summary>
		/// Fills texture slots 1 to 3 and one kind for each resource and obstacle list. Magic2 and
		/// both obstacle kinds come from this map's own folder, while the Alc and Faith kinds come
		/// from the shared Map/Resource folder. Slot 0 of Materials is not assigned here.
		/// </summary>
		protected override MapMaterial CreateMaterial()
		{
			MapMaterial mm = new MapMaterial();
			mm.Materials[1] = new Texture[1];
			mm.Materials[1][0] = GraphicsManager.CreateTexture(@"Map/Tenkai/material1.png");
			mm.Materials[2] = new Texture[1];
			mm.Materials[2][0] = GraphicsManager.CreateTexture(@"Map/Tenkai/material2.png");
			mm.Materials[3] = new Texture[1];
			mm.Materials[3][0] = GraphicsManager.CreateTexture(@"Map/Tenkai/material3.png");
			mm.Magic2s = new ResourceKind[1];
			mm.Magic2s[0] = mm.LoadResourceKind(@"Map/Tenkai/Resource/Power");
			mm.Alc1s = new ResourceKind[1];
			mm.Alc1s[0] = mm.LoadResourceKind(@"Map/Resource/Alc1");
			mm.Alc2s = new ResourceKind[1];
			mm.Alc2s[0] = mm.LoadResourceKind(@"Map/Resource/Alc2");
			mm.Alc3s = new ResourceKind[1];
			mm.Alc3s[0] = mm.LoadResourceKind(@"Map/Resource/Alc3");
			mm.Faith1s = new ResourceKind[1];
			mm.Faith1s[0] = mm.LoadResourceKind(@"Map/Resource/Faith");
			mm.Faith2s = new ResourceKind[1];
			mm.Faith2s[0] = mm.LoadResourceKind(@"Map/Resource/Faith2");
			mm.Obstacle2s = new ObstacleKind[1];
			mm.Obstacle2s[0] = mm.LoadObstacleKind(@"Map/Tenkai/Obstacle/Rock2");
			mm.Obstacle3s = new ObstacleKind[1];
			mm.Obstacle3s[0] = mm.LoadObstacleKind(@"Map/Tenkai/Obstacle/Rock3");
			return mm;
		}

		// 与えられた中心から半径以内のタイルに処理を実行する
		private void ApplyToCircle(Point2D center, Int32 radius, Tile[][] tiles, Action<Tile> a)
		{
			// Scans every cell of the grid, taking tiles.Length as both width and height, and
			// calls a on each tile whose Euclidean distance from center is at most radius. Tiles
			// are indexed tiles[x][y], and each call costs size² steps whatever the radius.
			// Example: center (5,5) with radius 1 reaches (5,4), (4,5), (5,5), (6,5) and (5,6),
			// but not (6,6) at about 1.41.
			Int32 size = tiles.Length;
			for (Int32 y = 0; y < size; y++)
			{
				for (Int32 x = 0; x < size; x++)
				{
					Double dis = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
					if (radius >= dis)
					{
						a(tiles[x][y]);
					}
				}
			}
		}

		// 中心から半径以内の条件を満たすタイル番号をすべて取得する
		private Point2D[] GetTilesInCircle(Point2D center, Single innerRadius, Single outerRadius, Tile[][] tiles)
		{
			// Collects coordinates whose distance from center lies in the closed range
			// innerRadius..outerRadius, giving a ring. The result is in row order and is empty if
			// the ring misses the grid. Example: center (10,10) with 7..8 includes (17,10) at 7
			// and (18,10) at 8 but not the center itself.
			List<Point2D> points = new List<Point2D>();
			Int32 size = tiles.Length;
			for (Int32 y = 0; y < size; y++)
			{
				for (Int32 x = 0; x < size; x++)
				{
					Double dis = Math.Sqrt(((center.X - x) * (center.X - x)) + ((center.Y - y) * (center.Y - y)));
					if (dis >= innerRadius && dis <= outerRadius)
					{
						points.Add(new Point2D(x, y));
					}
				}
			}
			return points.ToArray();
		}

		// すべてのタイル番号を取得する
		private Point2D[] GetAllTiles(Tile[][] tiles)
		{
			// Every coordinate of the square grid in row order, size² entries, used as the pool
			// for map-wide random picks.
			List<Point2D> points = new List<Point2D>();
			Int32 size = tiles.Length;
			for (Int32 y = 0; y < size; y++)
			{
				for (Int32 x = 0; x < size; x++)
				{
					points.Add(new Point2D(x, y));
				}
			}
			return points.ToArray();
		}

        // 指定した範囲内の条件を満たすタイル番号をすべて取得する
        private Point2D[] GetTilesInRectangle(RectI rect, Tile[][] tiles)
        {
            // Lists every coordinate of the half-open rectangle from X to X+Width and Y to
            // Y+Height with no clipping, so callers must pass rectangles inside the grid.
            List<Point2D> points = new List<Point2D>();
            for (Int32 y = rect.Y; y < rect.Y + rect.Height; y++)
            {
                for (Int32 x = rect.X; x < rect.X + rect.Width; x++)
                {
                    points.Add(new Point2D(x, y));
                }
            }
            return points.ToArray();
        }

		// 渡したリストポイントに対してランダムで指定された個数だけ処理を実行する
		private Boolean ApplyToPoints(Point2D[] points, Int32 count, Tile[][] tiles, Random rand, Func<Point2D, Tile[][], Boolean> f)
		{
			// Picks random entries of points, with repeats allowed, and calls f until count
			// placements are counted; points must be non-empty. errCount holds failures since the
			// last counted call, and once it passes 500 the next call counts whether or not f
			// succeeds, so the loop always ends. Returns true only if the final counted call came
			// before that limit, and returns false at once for a count of zero or less. Example:
			// with count 1 and f always false, 501 calls fail, the 502nd is counted and the result
			// is false.
			Int32 addCount = 0;
			Int32 errCount = 0;
			while (addCount < count)
			{
				if (errCount > 500)
					errCount = 501;

				if (f(points[rand.Next(points.Length)], tiles) || errCount > 500)
				{
					addCount++;
					if (addCount == count)
					{
						if (errCount > 500)
							return false;
						return true;
					}
					// Each counted placement gets a fresh budget of 500 failures.
					errCount = 0;
				}
				errCount++;
			}
			return false;
		}

		/// <summary>
		/// Runs in a fixed order: all home centers, then each civilization's inner and outer rings,
		/// then shared middle resources, outer-band obstacles, scattered small resources, and
		/// finally start positions. Each step sees tiles and flags written by the earlier ones.
		/// </summary>
		protected override void SetObjects(Civilization[] civ, Tile[][] tiles, Vector2D[] positions, Random rand)
		{
			Int32 size = tiles.Length;
			// centers is indexed in step with civ.
			Point2D[] centers = GetStartPoints(civ, size, 0.6f, rand, 0.05f);

			for (Int32 i = 0; i < civ.Length; i++)
			{
				ApplyToCircle(centers[i], 11, tiles, (a) => a.IsUserArea = true);
				// The HomeCenter is anchored at (X−1, Y−1) of the start point, and failing to
				// place it aborts generation.
				if (!AddBuilding(centers[i].X - 1, centers[i].Y - 1, BuildingType.HomeCenter, civ[i], tiles))
					throw new Exception();
			}

			// Runs only after every base exists, so each civilization's rings are filled with all
			// bases already on the map.
			for (Int32 i = 0; i < civ.Length; i++)
			{
				#region resource
				Point2D[] tilesInCircleMagic1 = GetTilesInCircle(centers[i], 7f, 8f, tiles);
				Point2D[] tilesInCircleUnique1 = GetTilesInCircle(centers[i], 4f, 6f, tiles);
				// Records where the Alc landed so the Faith step can clear its Exists3 zone. Both
				// stay 0 if no Alc placement succeeded, because ApplyToPoints still counts a
				// forced attempt.
				Int32 nearAlcX = 0; Int32 nearAlcY = 0;

				// リソース 
				ApplyToPoints(tilesInCircleMagic1, 1, tiles, rand, (p, t) =>
					{
						if (this.AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
						{
							// A placed Alc sets Exists within 4, Exists2 within 15 and Exists3
							// within 10.
							ApplyToCircle(p, 4, tiles, (a) => a.Exists = true);
							ApplyToCircle(p, 15, tiles, (a) => a.Exists2 = true);
							ApplyToCircle(p, 10, tiles, (a) => a.Exists3 = true);
							nearAlcX = p.X;
							nearAlcY = p.Y;
							return true;
						}
						return false;
					});

				ApplyToPoints(tilesInCircleMagic1, 1, tiles, rand, (p, t) =>
				{
					if (this.AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true))
					{
						ApplyToCircle(p, 4, tiles, (a) => a.Exists = true);
						// Exists3 moves from the Alc to the Faith: it is cleared within 10 of the
						// Alc, then set within 14 of the Faith.
						ApplyToCircle(new Point2D(nearAlcX, nearAlcY), 10, tiles, (a) => a.Exists3 = false);
						ApplyToCircle(p, 14, tiles, (a) => a.Exists3 = true);
						return true;
					}
					return false;
				});

				ApplyToPoints(tilesInCircleMagic1, 1, tiles, rand, (p, t) =>
					{
						if (this.AddMagic(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
						{
							ApplyToCircle(p, 4, tiles, (a) => a.Exists = true);
							return true;
						}
						return false;
					});

				// One unique unit and six farmers go on the 4..6 ring. The lambdas run inside this
				// same iteration, so civ[i] is the current civilization.
				ApplyToPoints(tilesInCircleUnique1, 1, tiles, rand, (p, t) => AddUnitUnique(p.X, p.Y, 0, civ[i], t));
				ApplyToPoints(tilesInCircleUnique1, 6, tiles, rand, (p, t) => AddUnitFarmer(p.X, p.Y, civ[i], t));

				// Widened to 12 only after the inner ring is filled, so the inner-ring Add calls
				// above ran with the radius-11 marking.
				ApplyToCircle(centers[i], 12, tiles, (a) => a.IsUserArea = true);
				#endregion

				#region object
				// Outer ring at distance 15..17 gets one Magic, one Alc, one Faith and a second
				// Magic.
				Point2D[] tilesInCircleObject1 = GetTilesInCircle(centers[i], 15f, 17f, tiles);
				ApplyToPoints(tilesInCircleObject1, 1, tiles, rand, (p, t) =>
					{
						if (this.AddMagic(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
						{
							ApplyToCircle(p, 4, tiles, (a) => a.Exists = true);
							return true;
						}
						return false;
					});

				// If the Alc with its second flag set ends on a forced count, one more Alc is
				// tried with that flag cleared and a radius-6 Exists zone.
				if (!ApplyToPoints(tilesInCircleObject1, 1, tiles, rand, (p, t) =>
					{
						if (this.AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, true, false))
						{
							ApplyToCircle(p, 5, tiles, (a) => a.Exists = true);
							return true;
						}
						return false;
					}))
				{
					ApplyToPoints(tilesInCircleObject1, 1, tiles, rand, (p, t) =>
						{
							if (this.AddAlc(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
							{
								ApplyToCircle(p, 6, tiles, (a) => a.Exists = true);
								return true;
							}
							return false;
						});
				}

				// Same fallback for Faith, toggling the third flag instead.
				if (!ApplyToPoints(tilesInCircleObject1, 1, tiles, rand, (p, t) =>
					{
						if (this.AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, true))
						{
							ApplyToCircle(p, 5, tiles, (a) => a.Exists = true);
							return true;
						}
						return false;
					}))
				{
					ApplyToPoints(tilesInCircleObject1, 1, tiles, rand, (p, t) =>
						{
							if (this.AddFaith(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
							{
								ApplyToCircle(p, 6, tiles, (a) => a.Exists = true);
								return true;
							}
							return false;
						});
				}

				ApplyToPoints(tilesInCircleObject1, 1, tiles, rand, (p, t) =>
					{
						if (this.AddMagic(p.X, p.Y, ResouceSize.Size2, t, true, false, false))
						{
							ApplyToCircle(p, 5, tiles, (a) => a.Exists = true);
							return true;
						}
						return false;
					});

				ApplyToCircle(centers[i], 16, tiles, (a) => a.IsUserArea = true);
				#endregion
			}

            Point2D[] allTiles = GetAllTiles(tiles);

            // Splits the map into a 4×4 grid of size/4 squares keyed c + r*4, keys 0 to 15. When
            // size is not a multiple of 4, the last size%4 coordinates fall in no cell; for size
            // 130 each cell is 32 wide and coordinates 128 and 129 are left out.
            Dictionary<Int32, Point2D[]> dicTilesInRectList = new Dictionary<Int32, Point2D[]>();
            for (Int32 r = 0; r < 4; r++)
            {
                for (Int32 c = 0; c < 4; c++)
                {
                    Int32 rectIndex = c + (r * 4);
                    RectI rect = new RectI(size / 4 * c, size / 4 * r, size / 4, size / 4);
                    Point2D[] arrTilesInRect = GetTilesInRectangle(rect, tiles);
                    dicTilesInRectList.Add(rectIndex, arrTilesInRect);
                }
            }

            // Counts grow with civilizations but less than linearly, through the divisor
            // (n−2)/6+1, and Magic and Faith also scale with area relative to a 120-wide map.
            // Example: 2 civs on size 120 give Magic 6, Alc 4 and Faith 4; 8 civs on size 240 give
            // Magic 24/2×4 = 48, Alc 8 and Faith 32.
            Int32 countMagic = (Int32)(civ.Length * 3 / ((civ.Length - 2) / 6f + 1) * (size / 120f) * (size / 120f));
			Int32 countAlcohol = (Int32)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1));
			Int32 countFaith = (Int32)(civ.Length * 2 / ((civ.Length - 2) / 6f + 1) * (size / 120f) * (size / 120f));

			// Each pass visits the four middle cells, keys 5, 6, 9 and 10 from dr + dc*4 with dr
			// and dc in 1..2, and tries random points in each to place one Magic. Passes repeat
			// until the count is used up or a whole pass places nothing, so fewer than countMagic
			// may be placed.
			while (countMagic > 0)
            {
                Int32 prevMagic = countMagic;
                for (Int32 dr = 1; dr < 3; dr++)
                {
                    for (Int32 dc = 1; dc < 3; dc++)
                    {
                        Int32 rectIndex = dr + (dc * 4);
                        Boolean isSuccessSet = false;
                        Int32 tryCount = 0;

                        do
                        {
                            // Leaves this cell once the quota is met or after 11 attempts,
                            // tryCount 0 to 10.
                            if (countMagic == 0 || tryCount > 10)
                                break;

                            Point2D centerResource = dicTilesInRectList[rectIndex][rand.Next(dicTilesInRectList[rectIndex].Length)];
                            if (AddMagic(centerResource.X, centerResource.Y, ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(centerResource, 4, tiles, (a) => a.Exists = true);
                                isSuccessSet = true;
                                countMagic--;
                            }
                            tryCount++;
                        }
                        while (!isSuccessSet);
                    }
                }
                if (prevMagic == countMagic)
                    break;
            }

            // Same middle-cell scheme for Faith, with a radius-5 Exists zone.
            while (countFaith > 0)
            {
                Int32 prevFaith = countFaith;
                for (Int32 dr = 1; dr < 3; dr++)
                {
                    for (Int32 dc = 1; dc < 3; dc++)
                    {
                        Int32 rectIndex = dr + (dc * 4);
                        Boolean isSuccessSet = false;
                        Int32 tryCount = 0;
                        do
                        {
                            if (countFaith == 0 || tryCount > 10)
                                break;

                            Point2D centerResource = dicTilesInRectList[rectIndex][rand.Next(dicTilesInRectList[rectIndex].Length)];
                            if (AddFaith(centerResource.X, centerResource.Y, ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(centerResource, 5, tiles, (a) => a.Exists = true);
                                isSuccessSet = true;
                                countFaith--;
                            }
                            tryCount++;
                        }
                        while (!isSuccessSet);
                    }
                }
                if (prevFaith == countFaith)
                    break;
            }

            // Same scheme for Alc, run last of the three.
            while (countAlcohol > 0)
            {
                Int32 prevAlcohol = countAlcohol;
                for (Int32 dr = 1; dr < 3; dr++)
                {
                    for (Int32 dc = 1; dc < 3; dc++)
                    {
                        Int32 rectIndex = dr + (dc * 4);
                        Boolean isSuccessSet = false;
                        Int32 tryCount = 0;
                        do
                        {
                            if (countAlcohol == 0 || tryCount > 10)
                                break;

                            Point2D centerResource = dicTilesInRectList[rectIndex][rand.Next(dicTilesInRectList[rectIndex].Length)];
                            if (AddAlc(centerResource.X, centerResource.Y, ResouceSize.Size2, tiles, false, false, false))
                            {
                                ApplyToCircle(centerResource, 5, tiles, (a) => a.Exists = true);
                                isSuccessSet = true;
                                countAlcohol--;
                            }
                            tryCount++;
                        }
                        while (!isSuccessSet);
                    }
                }
                if (prevAlcohol == countAlcohol)
                    break;
            }

			// These counts drive the map-wide loops below: countObstacle1 for Alc, countObstacle2
			// for Faith and countObstacle3 for Magic, the last using the gentler divisor
			// (n−2)/8+1.
			Int32 countObstacle3 = (Int32)(civ.Length * 4 / ((civ.Length - 2) / 8f + 1));
			Int32 countObstacle2 = (Int32)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));
			Int32 countObstacle1 = (Int32)(civ.Length * 4 / ((civ.Length - 2) / 6f + 1));
			// Keeps cells at least 0.375×size from the map center, with size/2 integer-divided
			// first; the outer bound of size reaches every corner. For size 120 this means every
			// cell 45 or more from (60,60).
			Point2D[] innerTiles = GetTilesInCircle(new Point2D(size / 2, size / 2), size / 2 * 0.75f, size, tiles);

			// Makes size²/100 attempts per obstacle size, 144 for size 120, and does not retry a
			// failed AddObstacle.
			Int32 countResourceTotal = size * size / 100;
			for (Int32 p = 0; p < countResourceTotal; p++)
			{
				Point2D randomTile = innerTiles[rand.Next(innerTiles.Length)];
				AddObstacle(randomTile.X, randomTile.Y, ObstacleSize.Size3, tiles, false);
			}

			for (Int32 p = 0; p < countResourceTotal; p++)
			{
				Point2D randomTile = innerTiles[rand.Next(innerTiles.Length)];
				AddObstacle(randomTile.X, randomTile.Y, ObstacleSize.Size2, tiles, false);
			}

			// Single attempts anywhere on the map with no retry, so fewer than the count may be
			// placed.
			for (Int32 p = 0; p < countObstacle1; p++)
			{
				Point2D randomTile = allTiles[rand.Next(allTiles.Length)];
				if (AddAlc(randomTile.X, randomTile.Y, ResouceSize.Size1, tiles, false, false, false))
				{
					ApplyToCircle(randomTile, 4, tiles, (a) => a.Exists = true);
				}
			}

			for (Int32 p = 0; p < countObstacle2; p++)
			{
				Point2D randomTile = allTiles[rand.Next(allTiles.Length)];
				if (AddFaith(randomTile.X, randomTile.Y, ResouceSize.Size1, tiles, false, false, false))
				{
					ApplyToCircle(randomTile, 4, tiles, (a) => a.Exists = true);
				}
			}

			for (Int32 p = 0; p < countObstacle3; p++)
			{
				Point2D randomTile = allTiles[rand.Next(allTiles.Length)];
				if (AddMagic(randomTile.X, randomTile.Y, ResouceSize.Size2, tiles, false, false, false))
				{
					ApplyToCircle(randomTile, 4, tiles, (a) => a.Exists = true);
				}
			}

			// Stores each start in pixel units by pnum as tile coordinate × 32 + 16, the middle of
			// a 32-unit cell; for example, center (10,5) gives (336,176).
			for (Int32 i = 0; i < civ.Length; i++)
			{
				positions[civ[i].pnum].X = centers[i].X * 32f + 16f;
				positions[civ[i].pnum].Y = centers[i].Y * 32f + 16f;
			}

		}

		/// <summary>
		/// Works in three in-place passes in row order. All cells start at chip 3, and the 3×3
		/// block around each Building, Magic, Alc or Faith tile becomes 1. Then each cell still at
		/// 3 that touches a 1 may paint 2 over a block around it. Cells already turned to 2 in this
		/// third pass are skipped when reached.
		/// </summary>
		protected override void SetChips(Map mapTiles, Tile[][] tiles, Random rand)
		{
			Int32 size = tiles.Length;
			// Bounds-checked accessors return null outside 0..size−1, so the neighbourhood loops
			// can run past the edges.
			Func<Int32, Int32, Tile> GetTile = (_tx, _ty) =>
			{
				if (_tx < 0)
					return null;
				if (_ty < 0)
					return null;
				if (_tx >= size)
					return null;
				if (_ty >= size)
					return null;
				return tiles[_tx][_ty];
			};
			Func<Int32, Int32, Map.MapTile> GetMapTile = (_tx, _ty) =>
			{
				if (_tx < 0)
					return null;
				if (_ty < 0)
					return null;
				if (_tx >= size)
					return null;
				if (_ty >= size)
					return null;
				return mapTiles[_tx, _ty];
			};

			for (Int32 y = 0; y < size; y++)
				for (Int32 x = 0; x < size; x++)
					mapTiles[x, y].chipID = 3;

			for (Int32 y = 0; y < size; y++)
				for (Int32 x = 0; x < size; x++)
				{
					Tile t = GetTile(x, y);
					if (t == null)
						continue;
					if (t.Type == TileObjectType.Building || t.Type == TileObjectType.Magic || t.Type == TileObjectType.Alc || t.Type == TileObjectType.Faith)
					{
						for (Int32 ty = y - 1; ty < y + 2; ty++)
							for (Int32 tx = x - 1; tx < x + 2; tx++)
							{
								Tile t2 = GetTile(tx, ty);
								if (t2 != null)
									mapTiles[tx, ty].chipID = 1;
							}
					}
				}

			for (Int32 y = 0; y < size; y++)
				for (Int32 x = 0; x < size; x++)
				{
					Map.MapTile mt = GetMapTile(x, y);
					if (mt == null || (mt != null && mt.chipID < 3))
						continue;
					// flag counts chip-1 cells in the 3×3 block; the center itself is never 1
					// here.
					Int32 flag = 0;
					for (Int32 ty = y - 1; ty < y + 2; ty++)
						for (Int32 tx = x - 1; tx < x + 2; tx++)
						{
							Map.MapTile mt2 = GetMapTile(tx, ty);
							if (mt2 != null && mt2.chipID == 1)
								flag++;
						}
					// The chance of spreading depends on flag. With flag 1, rand.Next(2) spreads
					// half the time; with flag 2 or more, Next(1) or Next(0) returns 0, so it
					// always spreads.
					if (flag > 0 && rand.Next(Math.Max(0, 3 - flag)) == 0)
					{
						// The block spans x−2 to x+3 and y−2 to y+3, six cells each way and
						// reaching one further toward higher x and y; chip-1 cells are kept.
						for (Int32 ty = y - 2; ty < y + 4; ty++)
							for (Int32 tx = x - 2; tx < x + 4; tx++)
							{
								Map.MapTile mt2 = GetMapTile(tx, ty);
								if (mt2 != null && mt2.chipID != 1)
									mt2.chipID = 2;
							}
					}
				}
		}

		#endregion
	}
}
