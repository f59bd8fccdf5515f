/*
 * Builds one map layout on a square grid of tiles indexed tiles[x][y], and every scan helper walks
 * the whole grid or a given range of it. CreateMaterial supplies the textures and resource kinds
 * for this map. SetObjects places the objects: each civilization's home building, a fixed ring of
 * resources and units around it, forests and backup resources. It then scatters faith and alc
 * resources and more forests across the map, and writes each start's pixel position. SetChips then
 * picks a ground chip for every cell from the tile Type values left by those placements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaNia.Game.Main
{
	sealed class MapGeneratorMnMA : MapGenerator
	{
		/// <summary>
		/// Slots 1 to 3 each get one texture, Magic1s gets five kinds, and each alc and faith list
		/// gets one shared kind; other slots keep whatever MapMaterial gives them.
		/// </summary>
		protected override MapMaterial CreateMaterial()
		{
			var mt = new MapMaterial();
			mt.Materials[1] = new umw.Texture[1];
			mt.Materials[1][0] = umw.GraphicsManager.CreateTexture("Map/MahouNoMori_Aki/material1.png");
			mt.Materials[2] = new umw.Texture[1];
			mt.Materials[2][0] = umw.GraphicsManager.CreateTexture("Map/MahouNoMori_Aki/material2.png");
			mt.Materials[3] = new umw.Texture[1];
			mt.Materials[3][0] = umw.GraphicsManager.CreateTexture("Map/MahouNoMori_Aki/material3.png");
			mt.Magic1s = new ResourceKind[5];
			mt.Magic1s[0] = mt.LoadResourceKind("Map/MahouNoMori_Aki/Resource/Power1");
			mt.Magic1s[1] = mt.LoadResourceKind("Map/MahouNoMori_Aki/Resource/Power2");
			mt.Magic1s[2] = mt.LoadResourceKind("Map/MahouNoMori_Aki/Resource/Power3");
			mt.Magic1s[3] = mt.LoadResourceKind("Map/MahouNoMori_Aki/Resource/Power4");
			mt.Magic1s[4] = mt.LoadResourceKind("Map/MahouNoMori_Aki/Resource/Power5");
			mt.Alc1s = new ResourceKind[1];
			mt.Alc1s[0] = mt.LoadResourceKind("Map/Resource/Alc1");
			mt.Alc2s = new ResourceKind[1];
			mt.Alc2s[0] = mt.LoadResourceKind("Map/Resource/Alc2");
			mt.Alc3s = new ResourceKind[1];
			mt.Alc3s[0] = mt.LoadResourceKind("Map/Resource/Alc3");
			mt.Faith1s = new ResourceKind[1];
			mt.Faith1s[0] = mt.LoadResourceKind("Map/Resource/Faith");
			mt.Faith2s = new ResourceKind[1];
			mt.Faith2s[0] = mt.LoadResourceKind("Map/Resource/Faith2");
			return mt;
		}

		/// <summary>
		/// Tests every cell of the size×size grid, so each call costs size² distance checks; the
		/// circle is inclusive, e.g. radius 2 around (5,5) hits (7,5) at distance 2 but not (7,6)
		/// at about 2.24.
		/// </summary>
		void ApplyToCircle(umw.Point2D center, int radius, Tile[][] tiles, Action<Tile> a)
		{
			int size = tiles.Length;
			for (var y = 0; y < size; y++)
			{
				for (var x = 0; x < size; x++)
				{
					double dist = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
					if (radius >= dist)
					{
						a(tiles[x][y]);
					}
				}
			}
		}


		/// <summary>
		/// Returns the ring whose distance lies between both radii inclusive, e.g. inner 7 and
		/// outer 8 around (0,0) includes (7,0) and (5,5) at 7.07 but not (6,6) at 8.49.
		/// </summary>
		umw.Point2D[] GetTilesInCircle(umw.Point2D center, float innerRadius, float outerRadius, Tile[][] tiles)
		{
			var t = new List<umw.Point2D>();
			int size = tiles.Length;
			for (var y = 0; y < size; y++)
			{
				for (var x = 0; x < size; x++)
				{
					double dist = Math.Sqrt((center.X - x) * (center.X - x) + (center.Y - y) * (center.Y - y));
					if (dist >= innerRadius && dist <= outerRadius)
					{
						t.Add(new umw.Point2D(x, y));
					}
				}
			}
			return t.ToArray();
		}

		umw.Point2D[] GetAllTiles(Tile[][] tiles)
		{
			var t = new List<umw.Point2D>();
			int size = tiles.Length;
			for (var y = 0; y < size; y++)
			{
				for (var x = 0; x < size; x++)
				{
					t.Add(new umw.Point2D(x, y));
				}
			}
			return t.ToArray();
		}

		/// <summary>
		/// Does no bounds checking, so the rectangle must already lie inside the grid.
		/// </summary>
		umw.Point2D[] GetTilesInRectangle(umw.RectI rect, Tile[][] tiles)
		{
			var t = new List<umw.Point2D>();
			for (var y = rect.Y; y < rect.Y + rect.Height; y++)
			{
				for (var x = rect.X; x < rect.X + rect.Width; x++)
				{
					t.Add(new umw.Point2D(x, y));
				}
			}
			return t.ToArray();
		}

		/// <summary>
		/// Draws random points until f succeeds count times; c counts consecutive failures. Once c
		/// passes 500, every further draw counts as done even if f fails, and c resets after each
		/// counted item. The result only reflects the last item, and a count of zero or less
		/// returns false without calling f.
		/// </summary>
		bool ApplyToPoints(umw.Point2D[] points, int count, Tile[][] tiles, Random rand, Func<umw.Point2D, Tile[][], bool> f)
		{
			int cnt = 0;
			int c = 0;
			while (cnt < count)
			{
				if (c > 500) c = 501;
				if (f(points[rand.Next(points.Length)], tiles) || c > 500)
				{
					cnt++;
					if (cnt == count)
					{
						// E.g. with count 1 and f failing 501 times, c reaches 501, and the next
						// draw is forced through and reports false even if f succeeds on it.
						if (c > 500)
						{
							return false;
						}
						return true;
					}
					c = 0;
				}
				c++;
			}
			return false;
		}

		/// <summary>
		/// Grows a cluster of Size1 magic by a random walk from center, adds a second ring of magic
		/// around each piece, then marks Exists on the surrounding cells.
		/// </summary>
		void CreateForest(umw.Point2D center, int count, Tile[][] tiles, Random rand)
		{
			int c = 0;
			umw.Point2D p = center;
			var magics = new List<umw.Point2D>();
			int pc = 0;
			// The target is 30% of count, truncated, e.g. 120 gives 36 pieces.
			while (c < (int)((float)count * 0.3f))
			{
				umw.Point2D n = p;
				n.X += rand.Next(-1, 2);
				n.Y += rand.Next(-1, 2);
				if (AddMagic(n.X, n.Y, ResouceSize.Size1, tiles, false, false, false))
				{
					magics.Add(n);
					p = n;
					pc = 0;
					c++;
				}
				else
				{
					// After more than four failures in a row the anchor itself drifts, and more
					// than 100 in a row ends the walk early.
					if (pc > 4)
					{
						p.X += rand.Next(-1, 2);
						p.Y += rand.Next(-1, 2);
					}
					pc++;
					if (pc > 100) break;
				}
			}

			// Tries the 4×4 block from -2 to +1 on each axis around every walk piece.
			var magics2 = new List<umw.Point2D>();
			foreach (var m in magics)
			{
				for (var dy = m.X - 2; dy < m.X + 2; dy++)
				{
					for (var dx = m.Y - 2; dx < m.Y + 2; dx++)
					{
						if (AddMagic(dy, dx, ResouceSize.Size1, tiles, false, false, false))
						{
							magics2.Add(new umw.Point2D(dy, dx));
						}
					}
				}
			}

			// Marks the 8×8 block from -4 to +3 around each piece, skipping cells where
			// Utls.outTile is true.
			foreach (var m in magics)
			{
				for (var dy = m.X - 4; dy < m.X + 4; dy++)
				{
					for (var dx = m.Y - 4; dx < m.Y + 4; dx++)
					{
						if (!Utls.outTile(dy, dx, tiles.Length))
						{
							tiles[dy][dx].Exists = true;
						}
					}
				}
			}

			foreach (var m in magics2)
			{
				for (var dy = m.X - 4; dy < m.X + 4; dy++)
				{
					for (var dx = m.Y - 4; dx < m.Y + 4; dx++)
					{
						if (!Utls.outTile(dy, dx, tiles.Length))
						{
							tiles[dy][dx].Exists = true;
						}
					}
				}
			}
		}
		protected override void SetObjects(Civilization[] civ, Tile[][] tiles, umw.Vector2D[] positions, Random rand)
		{
			var size = tiles.Length;
			var pp = GetStartPoints(civ, size, 0.8f, rand, 0.05f);
			// 神殿一区画確保
			for (var i = 0; i < civ.Length; i++)
			{
				// The radius-11 user area and the HomeCenter at one tile up-left of the start are
				// set for every civilization before any resources are placed; a failed building
				// throws.
				ApplyToCircle(pp[i], 11, tiles, a => a.IsUserArea = true);
				if (!AddBuilding(pp[i].X - 1, pp[i].Y - 1, BuildingType.HomeCenter, civ[i], tiles)) throw new Exception();
			}

			// ユニット、魔力、作物設置
			for (var i = 0; i < civ.Length; i++)
			{
				// Resources go on the 7–8 ring and units on the closer 4–6 ring.
				var t = GetTilesInCircle(pp[i], 7, 8, tiles);
				var t2 = GetTilesInCircle(pp[i], 4, 6, tiles);
				int alcX = 0;
				int alcY = 0;
				ApplyToPoints(t, 3, tiles, rand, (p, tt) =>
				{
					if (AddMagic(p.X, p.Y, ResouceSize.Size1, tt, true, true, false))
					{
						ApplyToCircle(p, 2, tiles, a => a.Exists = true);
						ApplyToCircle(p, 3, tiles, a => a.Exists2 = true);
						return true;
					}
					return false;
				});
				// The alc must come before the faith, because the faith callback reads alcX and
				// alcY to clear Exists3 around it.
				ApplyToPoints(t, 1, tiles, rand, (p, tt) =>
				{
					if (AddAlc(p.X, p.Y, ResouceSize.Size2, tt, true, false, false))
					{
						ApplyToCircle(p, 6, tiles, a => a.Exists = true);
						ApplyToCircle(p, 15, tiles, a => a.Exists2 = true);
						ApplyToCircle(p, 11, tiles, a => a.Exists3 = true);
						alcX = p.X;
						alcY = p.Y;
						return true;
					}
					return false;
				});
				ApplyToPoints(t, 1, tiles, rand, (p, tt) =>
				{
					if (AddFaith(p.X, p.Y, ResouceSize.Size2, tt, true, false, true))
					{
						ApplyToCircle(p, 4, tiles, a => a.Exists = true);
						// Clears the radius-11 Exists3 set by the alc, then sets a radius-14
						// Exists3 centred on the faith instead.
						ApplyToCircle(new umw.Point2D(alcX, alcY), 11, tiles, a => a.Exists3 = false);
						ApplyToCircle(p, 14, tiles, a => a.Exists3 = true);
						return true;
					}
					return false;
				});
				ApplyToPoints(t2, 1, tiles, rand, (p, tt) => AddUnitUnique(p.X, p.Y, 0, civ[i], tt));
				ApplyToPoints(t2, 6, tiles, rand, (p, tt) => AddUnitFarmer(p.X, p.Y, civ[i], tt));
			}

			for (var i = 0; i < civ.Length; i++)
			{
				// 森
				var t2 = GetTilesInCircle(pp[i], 12, 13, tiles);
				// Two forests start at random points on the 12–13 ring, and both points may be the
				// same.
				var p1 = t2[rand.Next(t2.Length)];
				CreateForest(p1, 120, tiles, rand);
				ApplyToCircle(p1, 12, tiles, a => a.IsUserArea = true);
				var p2 = t2[rand.Next(t2.Length)];
				CreateForest(p2, 120, tiles, rand);
				ApplyToCircle(p2, 12, tiles, a => a.IsUserArea = true);

				// 裏情緯度
				var t3 = GetTilesInCircle(pp[i], 15, 16, tiles);
				// If the first attempt ends with a forced failure, it retries with different flags
				// passed to AddAlc; the faith below does the same.
				if (!ApplyToPoints(t3, 1, tiles, rand, (p, tt) =>
				{
					if (AddAlc(p.X, p.Y, ResouceSize.Size2, tt, true, true, false))
					{
						ApplyToCircle(p, 7, tiles, a => a.Exists = true);
						return true;
					}
					return false;
				}))
				{
					ApplyToPoints(t3, 1, tiles, rand, (p, tt) =>
					{
						if (AddAlc(p.X, p.Y, ResouceSize.Size2, tt, true, false, false))
						{
							ApplyToCircle(p, 7, tiles, a => a.Exists = true);
							return true;
						}
						return false;
					});
				}
				if (!ApplyToPoints(t3, 1, tiles, rand, (p, tt) =>
				{
					if (AddFaith(p.X, p.Y, ResouceSize.Size2, tt, true, false, true))
					{
						ApplyToCircle(p, 7, tiles, a => a.Exists = true);

						return true;
					}
					return false;
				}))
				{
					ApplyToPoints(t3, 1, tiles, rand, (p, tt) =>
					{
						if (AddFaith(p.X, p.Y, ResouceSize.Size2, tt, true, false, false))
						{
							ApplyToCircle(p, 7, tiles, a => a.Exists = true);
							return true;
						}
						return false;

					});
				}
				// 農場範囲
				ApplyToCircle(pp[i], 16, tiles, a => a.IsUserArea = true);
			}

			// Splits the grid into 4×4 blocks keyed x + y*4, each size/4 square; if size is not
			// divisible by 4, the last rows and columns stay out of every block.
			var pppp = GetAllTiles(tiles);
			var ta = new Dictionary<int, umw.Point2D[]>();
			for (var y = 0; y < 4; y++)
			{
				for (var x = 0; x < 4; x++)
				{
					var k = x + y * 4;
					ta.Add(k, GetTilesInRectangle(new umw.RectI((size / 4) * x, (size / 4) * y, size / 4, size / 4), tiles));
				}
			}

			// E.g. 2 civilizations give 6 / 1 = 6, and 8 give 24 / 2 = 12; fx also scales by
			// (size/120)², so 2 civilizations on a 240 grid give 24.
			int px = (int)((float)civ.Length * 3 / ((float)(civ.Length - 2) / 6.0f + 1.0f));
			int fx = (int)((float)civ.Length * 3 / ((float)(civ.Length - 2) / 6.0f + 1.0f) * ((float)size / 120.0f) * ((float)size / 120.0f));

			while (fx > 0)
			{
				int before = fx;
				// Only the four central blocks (keys 5, 6, 9, 10) are used, and each pass puts at
				// most one resource in each.
				for (var x = 1; x < 3; x++)
				{
					for (var y = 1; y < 3; y++)
					{
						var k = x + y * 4;
						var ok = false;
						int cc = 0;
						do
						{
							// Gives each block up to 11 draws per pass.
							if (fx == 0 || cc > 10) break;
							var pj = ta[k][rand.Next(ta[k].Length)];
							if (AddFaith(pj.X, pj.Y, ResouceSize.Size2, tiles, false, false, false))
							{
								ApplyToCircle(pj, 4, tiles, a => { a.Exists = true; });
								ok = true;
								fx--;
							}
							cc++;
						}
						while (!ok);
					}
				}
				// Stops when a whole pass places nothing, so fx can remain above zero.
				if (fx == before) break;
			}
			// Faiths are placed first, so they get first pick of the central blocks before alcs.
			while (px > 0)
			{
				int before = px;
				for (var x = 1; x < 3; x++)
				{
					for (var y = 1; y < 3; y++)
					{
						var k = x + y * 4;
						var ok = false;
						int cc = 0;
						do
						{
							if (px == 0 || cc > 10) break;
							var pj = ta[k][rand.Next(ta[k].Length)];
							if (AddAlc(pj.X, pj.Y, ResouceSize.Size2, tiles, false, false, false))
							{
								ApplyToCircle(pj, 4, tiles, a => { a.Exists = true; });
								ok = true;
								px--;
							}
							cc++;
						}
						while (!ok);
					}
				}
				if (px == before) break;
			}

			// Twice the central count, e.g. 12 for 2 civilizations; each is one map-wide draw, and
			// a failed draw is not retried.
			int al = (int)((float)civ.Length * 6 / ((float)(civ.Length - 2) / 6.0f + 1.0f));
			int fl = (int)((float)civ.Length * 6 / ((float)(civ.Length - 2) / 6.0f + 1.0f));
			for (var i = 0; i < al; i++)
			{
				var pj = pppp[rand.Next(pppp.Length)];
				if (AddAlc(pj.X, pj.Y, ResouceSize.Size1, tiles, false, false, false))
				{
					ApplyToCircle(pj, 4, tiles, a => { a.Exists = true; });
				}
			}
			for (var i = 0; i < fl; i++)
			{
				var pj = pppp[rand.Next(pppp.Length)];
				if (AddFaith(pj.X, pj.Y, ResouceSize.Size1, tiles, false, false, false))
				{
					ApplyToCircle(pj, 4, tiles, a => { a.Exists = true; });
				}
			}

			// E.g. a 120 grid makes 36 forests, each with count 48 and so a target of 14 pieces.
			for (var i = 0; i < size * size / 400; i++)
			{
				var p = pppp[rand.Next(pppp.Length)];
				CreateForest(p, (int)((float)size / 2.5f), tiles, rand);
				ApplyToCircle(p, 10, tiles, a => { a.Exists = true; });
			}


			for (var i = 0; i < civ.Length; i++)
			{
				// Converts the start tile to the centre of a 32-unit cell, e.g. (10,20) becomes
				// (336,656).
				positions[civ[i].pnum].X = pp[i].X * 32f + 16f;
				positions[civ[i].pnum].Y = pp[i].Y * 32f + 16f;
			}
		}
		/// <summary>
		/// Chips are set in three passes: a default of 3, then 1 around objects, then 2 spread next
		/// to chip 1.
		/// </summary>
		protected override void SetChips(Map mapTiles, Tile[][] tiles, Random rand)
		{
			var size = tiles.Length;
			// Both accessors return null outside the grid so the neighbourhood scans below can run
			// off the edges.
			Func<int, int, Tile> tt = (_tx, _ty) =>
			{
				if (_tx < 0) return null;
				if (_ty < 0) return null;
				if (_tx >= size) return null;
				if (_ty >= size) return null;
				return tiles[_tx][_ty];
			};

			Func<int, int, Map.MapTile> tt2 = (_tx, _ty) =>
			{
				if (_tx < 0) return null;
				if (_ty < 0) return null;
				if (_tx >= size) return null;
				if (_ty >= size) return null;
				return mapTiles[_tx, _ty];
			};

			for (var y = 0; y < size; y++)
			{
				for (var x = 0; x < size; x++)
				{
					mapTiles[x, y].chipID = 3;
				}
			}

			for (var y = 0; y < size; y++)
			{
				for (var x = 0; x < size; x++)
				{
					var t = tt(x, y);
					if (t != null)
					{
						// Sets the 3×3 neighbourhood of each object tile to 1.
						if (t.Type == TileObjectType.Building || t.Type == TileObjectType.Magic || t.Type == TileObjectType.Alc || t.Type == TileObjectType.Faith)
						{
							for (var dy = y - 1; dy < y + 2; dy++)
							{
								for (var dx = x - 1; dx < x + 2; dx++)
								{
									var k = tt(dx, dy);
									if (k != null)
									{
										mapTiles[dx, dy].chipID = 1; // ただのくさ
									}
								}
							}
						}
					}
				}
			}

			for (var y = 0; y < size; y++)
			{
				for (var x = 0; x < size; x++)
				{
					var t = tt2(x, y);
					if (t == null) continue;
					// Skips chips 1 and 2, including cells turned to 2 earlier in this same scan.
					if (t.chipID < 3) continue;
					int cx = 0;
					for (var dy = y - 1; dy < y + 2; dy++)
					{
						for (var dx = x - 1; dx < x + 2; dx++)
						{
							var k = tt2(dx, dy);
							if (k != null && k.chipID == 1) cx++;
						}
					}
					// The chance depends on the count of chip-1 neighbours: one gives Next(2), a
					// 1/2 chance, while two or more give Next(1) or Next(0), which always return
					// 0.
					if (cx > 0 && rand.Next(Math.Max(0, 3 - cx)) == 0)
					{
						// Paints the 6×6 block from -2 to +3 with chip 2 without touching chip-1
						// cells.
						for (var dy = y - 2; dy < y + 4; dy++)
						{
							for (var dx = x - 2; dx < x + 4; dx++)
							{
								var k = tt2(dx, dy);
								if (k != null && k.chipID != 1) k.chipID = 2; // ただのくさ2
							}
						}
					}
				}
			}
		}
	}
}
