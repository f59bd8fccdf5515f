/*
 * Builds the starting contents of a square tile map, either procedurally from a seed or from a
 * prepared grid of story tiles. Each Generate overload creates a fresh grid of temporary Tile
 * records, which serve only as an occupancy ledger. Subclasses place objects through the protected
 * Add helpers, which check bounds and occupancy and then register the real unit, building,
 * resource or obstacle with the managers on GameMain. SetChips runs last with the filled grid and
 * the same Random, so one seed gives one layout only if the calls and their draws happen in the
 * same order. The fields are set at the start of Generate, so the helpers work only during or
 * after a Generate call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Game.Main
{
    /// <summary>
    /// Abstract base that a concrete generator extends by supplying the material set, object
    /// placement and chip painting; the shared helpers below record each placement on the temporary
    /// grid before handing the object to the game.
    /// </summary>
    abstract class MapGenerator
    {
        #region private変数
        /// <summary>
        /// Side length of the square map in tiles, copied from Map.MapSize; every bounds check
        /// below compares against it.
        /// </summary>
        int mapSize;
        /// <summary>
        /// Game instance whose unit, building, resource and obstacle managers receive each placed
        /// object.
        /// </summary>
        GameMain main;
        Map map;
        /// <summary>
        /// Seeded generator shared by Generate, the subclass hooks and the resource and obstacle
        /// helpers, which draw from it to pick a kind.
        /// </summary>
        Random rand;
        #endregion

        /// <summary>
        /// Pools of resource and obstacle kinds for this generator; the Add helpers draw one entry
        /// at random from the pool for the requested size.
        /// </summary>
        private MapMaterial material;

        #region abstractメソッド

        /// <summary>
        /// Supplies the material pools; called once at the start of each Generate, before any
        /// helper reads them.
        /// </summary>
        protected abstract MapMaterial CreateMaterial();

        /// <summary>
        /// Subclass hook for random maps: places objects on the grid and fills positions, one start
        /// point per player, which Generate then stores on the map.
        /// </summary>
        protected abstract void SetObjects(Civilization[] civ, Tile[][] tiles, Vector2D[] positions, Random rand);

        /// <summary>
        /// Subclass hook that receives the grid after all objects are placed, so it can read which
        /// tiles are taken.
        /// </summary>
        protected abstract void SetChips(Map map, Tile[][] tiles, Random rand);

        #endregion

        /// <summary>
        /// Random-map path. It resets the shared state, builds an empty mapSize by mapSize grid,
        /// lets the subclass place objects, then paint chips, and finally saves the start
        /// positions.
        /// </summary>
        public void Generate(Map map, int seed, ScnGame scnGame)
        {
            this.material = this.CreateMaterial();
            map.g = scnGame.Main;
            map.Material = material;
            this.mapSize = map.MapSize;
            this.main = scnGame.Main;
            this.map = map;
            // A new Random per call makes the layout repeatable: the same seed, map size and
            // civilizations give the same draws in the same order.
            this.rand = new Random(seed);

            // Jagged grid indexed as tiles[first][second]; the Add helpers pass their first
            // coordinate argument as the outer index.
            Tile[][] tiles = new Tile[this.mapSize][];
            for (int i = 0; i < mapSize; i++)
            {
                tiles[i] = new Tile[this.mapSize];
                for (int j = 0; j < mapSize; j++)
                {
                    tiles[i][j] = new Tile();
                }
            }
            // One slot per player; the array starts with default values and keeps them unless
            // SetObjects writes into it.
            Vector2D[] positions = new Vector2D[scnGame.Main.PlayerCount];
            // Null entries in the civilization list are skipped and at most PlayerCount
            // civilizations are kept, so civ may be shorter than positions if there are fewer
            // non-null entries.
            var civ = scnGame.Main.Civilizations.Where(c => c != null).Take(scnGame.Main.PlayerCount).ToArray();
            // Objects go in before chips, so SetChips sees the final occupancy and draws from rand
            // after every placement draw.
            SetObjects(civ, tiles, positions, rand);

            SetChips(map, tiles, rand);

            // Assigned after the hooks finish, so the map receives whatever SetObjects wrote into
            // the array.
            map.FirstPositions = positions;
        }

        /// <summary>
        /// Story path: objects come from a prepared grid instead of random placement. rand is still
        /// seeded because the helpers draw from it to pick resource and obstacle kinds, and
        /// SetChips uses it too. This overload does not assign map.FirstPositions.
        /// </summary>
        public void Generate(Map map, Story.Tile[][] storyTiles, int seed, ScnGame scnGame)
        {
            this.material = this.CreateMaterial();
            map.g = scnGame.Main;
            map.Material = material;
            this.mapSize = map.MapSize;
            this.main = scnGame.Main;
            this.map = map;
            this.rand = new Random(seed);

            Tile[][] tiles = new Tile[this.mapSize][];
            for (int i = 0; i < mapSize; i++)
            {
                tiles[i] = new Tile[this.mapSize];
                for (int j = 0; j < mapSize; j++)
                {
                    tiles[i][j] = new Tile();
                }
            }
            // The full civilization array is used here, null entries included, because story tiles
            // refer to civilizations by their index in it.
            var civ = scnGame.Main.Civilizations;
            SetObjects(civ, tiles, storyTiles);

            SetChips(map, tiles, rand);
        }

        /// <summary>
        /// Walks every cell of the story grid and turns it into a placement call. storyTiles must
        /// be at least as large as tiles in both directions. Failed placements return a code that
        /// is ignored here, so a blocked or unknown entry is skipped without notice.
        /// </summary>
        private void SetObjects(Civilization[] civ, Tile[][] tiles, Story.Tile[][] storyTiles)
        {
            int size = tiles.Length;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The story grid is read as [y][x], and y is passed as the helpers' first
                    // argument, so tiles are indexed in the same [y][x] order as the story data.
                    var st = storyTiles[y][x];
                    if (st.Type == Story.TileType.Magic)
                    {
                        // Story sizes count from one while ResouceSize counts from zero: a story
                        // size of 2 becomes ResouceSize.Size2 (value 1), a 2 by 2 block. A story
                        // size of 0 gives -1, which matches no branch, and the helper returns
                        // false.
                        AddMagic(y, x, (ResouceSize)(st.Size - 1), tiles);
                    }
                    else if (st.Type == Story.TileType.Alc)
                    {
                        AddAlc(y, x, (ResouceSize)(st.Size - 1), tiles);
                    }
                    else if (st.Type == Story.TileType.Faith)
                    {
                        AddFaith(y, x, (ResouceSize)(st.Size - 1), tiles);
                    }
                    else if (st.Type == Story.TileType.Obstacle)
                    {
                        // ObstacleSize starts at -1, so a story size of 0 maps to Size0 and 1 maps
                        // to Size1; both fill a single tile but draw from different pools.
                        AddObstacle(y, x, (ObstacleSize)(st.Size - 1), tiles);
                    }
                    else if (st.Type == Story.TileType.Building)
                    {
                        if (st.CategoryName == "Home")
                        {
                            // Takes the first building category whose type is HomeCenter; at least
                            // one must exist, or b[0] fails. This goes through the name-based
                            // AddBuilding, which never sets FirstHomeCenter.
                            var b = civ[st.Civ].GetBuildingCategories(bc => bc.type == BuildingType.HomeCenter);
                            AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "House")
                        {
                            // First throws if no category has the House hot key, unlike the other
                            // branches, which index the result array directly.
                            var b = civ[st.Civ].BuildingCategories.Select(a => a.Value).Where(a => a.HotKeyName == "House").First();
                            AddBuilding(y, x, b.Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "MagicCircleRed")
                        {
                            var b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "魔方陣・赤");
                            AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "MagicCircleGreen")
                        {
                            var b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "魔方陣・緑");
                            AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "MagicCircleBlue")
                        {
                            var b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "魔方陣・青");
                            AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "W")
                        {
                            var b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "結界");
                            AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "Wall")
                        {
                            var b = civ[st.Civ].GetBuildingCategories(bc => bc.HotKeyName == "Wall");
                            AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "Tower")
                        {
                            BuildingCategory[] b = null;
                            // The tower category is picked by civilization name, and each listed
                            // name maps to its own literal category name. Any other civilization
                            // falls back to the default literal.
                            switch (civ[st.Civ].Name)
                            {
                                case "Youyoumu":
                                    b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "スキマ");
                                    AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                                    break;
                                case "Hisouten":
                                    b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "石柱");
                                    AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                                    break;
                                case "Seirensen":
                                    b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "宝塔");
                                    AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                                    break;
                                default:
                                    b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "塔");
                                    AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                                    break;
                            }
                        }
                        else if (st.CategoryName == "School")
                        {
                            BuildingCategory[] b = null;
                            b = civ[st.Civ].GetBuildingCategories(bc => bc.Name == "寺子屋");
                            AddBuilding(y, x, b[0].Name, civ[st.Civ], tiles);
                        }
                        // Runs for every building tile after any named branch above. It looks up
                        // CategoryName as a literal category name; when nothing has that name, or
                        // the footprint was just taken by the branch above, it returns -1 and
                        // nothing changes.
                        AddBuilding(y, x, st.CategoryName, civ[st.Civ], tiles);
                    }
                    else if (st.Type == Story.TileType.Unit)
                    {
                        if (st.CategoryName == "Farmer")
                        {
                            // Farmers are matched by the category Tag, not by name; the first
                            // match is placed.
                            var u = civ[st.Civ].GetUnitCategories(uc => uc.Tag == "農民");
                            AddUnit(y, x, u[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "RedArmy")
                        {
                            // The army and cannon branches all look up the unit whose HotKeyName
                            // equals the story category name itself.
                            var u = civ[st.Civ].GetUnitCategories(uc => uc.HotKeyName == st.CategoryName);
                            AddUnit(y, x, u[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "BlueArmy")
                        {
                            var u = civ[st.Civ].GetUnitCategories(uc => uc.HotKeyName == st.CategoryName);
                            AddUnit(y, x, u[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "GreenArmy")
                        {
                            var u = civ[st.Civ].GetUnitCategories(uc => uc.HotKeyName == st.CategoryName);
                            AddUnit(y, x, u[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "RedCanon")
                        {
                            var u = civ[st.Civ].GetUnitCategories(uc => uc.HotKeyName == st.CategoryName);
                            AddUnit(y, x, u[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "BlueCanon")
                        {
                            var u = civ[st.Civ].GetUnitCategories(uc => uc.HotKeyName == st.CategoryName);
                            AddUnit(y, x, u[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "GreenCanon")
                        {
                            var u = civ[st.Civ].GetUnitCategories(uc => uc.HotKeyName == st.CategoryName);
                            AddUnit(y, x, u[0].Name, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "Unique0")
                        {
                            // Unique0 to Unique2 select the first, second or third unique unit
                            // category in the order UnitCategories enumerates.
                            AddUnitUnique(y, x, 0, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "Unique1")
                        {
                            AddUnitUnique(y, x, 1, civ[st.Civ], tiles);
                        }
                        else if (st.CategoryName == "Unique2")
                        {
                            AddUnitUnique(y, x, 2, civ[st.Civ], tiles);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the first unit category whose Pattern[0] flag is set. It returns false, with the
        /// grid and the game unchanged, when there is no such category, the tile is off the map, or
        /// the tile is already taken.
        /// </summary>
        protected bool AddUnitFarmer(int x, int y, Civilization c, Tile[][] tiles)
        {
            UnitCategory unitCategory = null;
            foreach (KeyValuePair<string, UnitCategory> v in c.UnitCategories)
            {
                UnitCategory uc = v.Value;
                // Pattern must have at least one element for each category visited, or this index
                // fails.
                if (uc.Pattern[0])
                {
                    unitCategory = uc;
                    break;
                }
            }
            if (unitCategory == null)
            {
                return false;
            }
            // The category lookup comes first, so a civilization without a matching category fails
            // even for a valid tile.
            if (x >= mapSize)
            {
                return false;
            }
            if (y >= mapSize)
            {
                return false;
            }
            if (x < 0)
            {
                return false;
            }
            if (y < 0)
            {
                return false;
            }
            // A unit takes one tile and marks it taken, so later buildings, resources and
            // obstacles cannot overlap it.
            if (tiles[x][y].Exists)
            {
                return false;
            }
            tiles[x][y].Exists = true;
            tiles[x][y].Type = TileObjectType.Unit;
            // Tile coordinates become world coordinates at 32 per tile, offset by 16 to the tile
            // centre: tile (3, 5) gives (112, 176).
            main.m_UnitManager.AddUnit(x * 32 + 16, y * 32 + 16, c.pnum, unitCategory);
            return true;
        }

        /// <summary>
        /// Counts only categories with Unique set and picks the one at position unique in
        /// enumeration order; unique = 1 skips the first unique category and takes the second. An
        /// index past the last unique category returns false.
        /// </summary>
        protected bool AddUnitUnique(int x, int y, int unique, Civilization c, Tile[][] tiles)
        {
            UnitCategory unitCategory = null;
            int i = 0;
            foreach (KeyValuePair<string, UnitCategory> v in c.UnitCategories)
            {
                UnitCategory uc = v.Value;
                if (uc.Unique)
                {
                    // i grows only on unique categories, so other categories between them do not
                    // shift the count.
                    if (i == unique)
                    {
                        unitCategory = uc;
                        break;
                    }
                    i++;
                }
            }
            if (unitCategory == null)
            {
                return false;
            }
            if (x >= mapSize)
            {
                return false;
            }
            if (y >= mapSize)
            {
                return false;
            }
            if (x < 0)
            {
                return false;
            }
            if (y < 0)
            {
                return false;
            }
            if (tiles[x][y].Exists)
            {
                return false;
            }
            tiles[x][y].Exists = true;
            tiles[x][y].Type = TileObjectType.Unit;
            main.m_UnitManager.AddUnit(x * 32 + 16, y * 32 + 16, c.pnum, unitCategory);
            return true;
        }

        /// <summary>
        /// Places a unit by category name and returns its GameID, or -1 when the name is unknown,
        /// the tile is off the map or the tile is taken.
        /// </summary>
        protected int AddUnit(int x, int y, string category, Civilization c, Tile[][] tiles)
        {
            UnitCategory unitCategory = null;
            foreach (KeyValuePair<string, UnitCategory> v in c.UnitCategories)
            {
                UnitCategory uc = v.Value;
                // The loop does not stop at a match, so if two categories share the name, the last
                // one in enumeration order is used.
                if (uc.Name == category)
                {
                    unitCategory = uc;
                }
            }
            if (unitCategory == null)
            {
                return -1;
            }
            if (x >= mapSize)
            {
                return -1;
            }
            if (y >= mapSize)
            {
                return -1;
            }
            if (x < 0)
            {
                return -1;
            }
            if (y < 0)
            {
                return -1;
            }
            if (tiles[x][y].Exists)
            {
                return -1;
            }
            tiles[x][y].Exists = true;
            tiles[x][y].Type = TileObjectType.Unit;
            Unit u = main.m_UnitManager.AddUnit(x * 32 + 16, y * 32 + 16, c.pnum, unitCategory);
            // GameID is whatever the unit manager assigns, so callers can keep it to find the unit
            // later.
            return u.GameID;
        }

        /// <summary>
        /// Places the first building category of the given type with its top-left corner at (x, y),
        /// filling a Size by Size square. Returns false without changes if there is no such
        /// category or any cell is off the map or taken.
        /// </summary>
        protected bool AddBuilding(int x, int y, BuildingType type, Civilization c, Tile[][] tiles)
        {
            BuildingCategory buildingCategory = null;
            foreach (KeyValuePair<string, BuildingCategory> v in c.BuildingCategories)
            {
                if (v.Value.type == type)
                {
                    buildingCategory = v.Value;
                    break;
                }
            }
            if (buildingCategory == null)
            {
                return false;
            }
            int size = buildingCategory.Size;
            // Every footprint cell is checked before any is marked, so a failed placement leaves
            // the grid as it was.
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    if (j + x >= mapSize)
                    {
                        return false;
                    }
                    if (i + y >= mapSize)
                    {
                        return false;
                    }
                    if (j + x < 0)
                    {
                        return false;
                    }
                    if (i + y < 0)
                    {
                        return false;
                    }
                    if (tiles[j + x][i + y].Exists)
                    {
                        return false;
                    }
                }
            }
            // Marking all cells as Building keeps later placements from overlapping any part of
            // the footprint.
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    tiles[j + x][i + y].Exists = true;
                    tiles[j + x][i + y].Type = TileObjectType.Building;
                }
            }
            // x*32 + 16*size is the centre of the square: a size 2 building at tile (3, 5) sits at
            // (128, 192).
            Building b = main.m_BuildingManager.AddBuilding(x * 32 + 16 * size, y * 32 + 16 * size, c.pnum, buildingCategory, 100f);
            // Only the first HomeCenter placed through this overload is kept. The object cast
            // forces a reference check, so an overloaded == on Building is not used.
            if (type == BuildingType.HomeCenter && (object)c.FirstHomeCenter == null)
            {
                c.FirstHomeCenter = b;
            }
            return true;
        }

        /// <summary>
        /// Name-based version of the method above. It returns the new building's GameID, or -1 on
        /// any failure, and never touches FirstHomeCenter.
        /// </summary>
        protected int AddBuilding(int x, int y, string category, Civilization c, Tile[][] tiles)
        {
            BuildingCategory buildingCategory = null;
            foreach (KeyValuePair<string, BuildingCategory> v in c.BuildingCategories)
            {
                if (v.Value.Name == category)
                {
                    buildingCategory = v.Value;
                    // Unlike AddUnit, the first category with a matching name wins.
                    break;
                }
            }
            if (buildingCategory == null)
            {
                return -1;
            }
            int size = buildingCategory.Size;
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    if (j + x >= mapSize)
                    {
                        return -1;
                    }
                    if (i + y >= mapSize)
                    {
                        return -1;
                    }
                    if (j + x < 0)
                    {
                        return -1;
                    }
                    if (i + y < 0)
                    {
                        return -1;
                    }
                    if (tiles[j + x][i + y].Exists)
                    {
                        return -1;
                    }
                }
            }
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    tiles[j + x][i + y].Exists = true;
                    tiles[j + x][i + y].Type = TileObjectType.Building;
                }
            }
            Building b = main.m_BuildingManager.AddBuilding(x * 32 + 16 * size, y * 32 + 16 * size, c.pnum, buildingCategory, 100f);
            // The building is added with the value 100f, the same as in the type-based overload.
            return b.GameID;
        }

        /// <summary>
        /// Places a magic resource of 1, 2 or 3 tiles square with its top-left at (x, y). By
        /// default it refuses user-area cells. Exists2 and Exists3 are checked only when the
        /// matching flag is passed. All checks run before any cell is marked, so failure leaves the
        /// grid unchanged.
        /// </summary>
        protected bool AddMagic(int x, int y, ResouceSize size, Tile[][] tiles, bool allowUserArea = false, bool useExist2=false, bool useExist3=false)
        {
            if (size == ResouceSize.Size1)
            {
                // An empty pool for the size makes the call fail before any bounds check, so a
                // material set can turn off a size by leaving its pool empty.
                if (material.Magic1s.Length == 0)
                {
                    return false;
                }
                if (x >= mapSize)
                {
                    return false;
                }
                if (y >= mapSize)
                {
                    return false;
                }
                if (x < 0)
                {
                    return false;
                }
                if (y < 0)
                {
                    return false;
                }
                if (tiles[x][y].Exists)
                {
                    return false;
                }
                // Exists2 and Exists3 are extra occupancy layers that block placement only when
                // the caller asks, so different object groups can be kept apart.
                if (useExist2 == true && tiles[x][y].Exists2)
                {
                    return false;
                }
                if (useExist3 == true && tiles[x][y].Exists3)
                {
                    return false;
                }
                // IsUserArea cells are refused unless allowUserArea is true; the unit and building
                // helpers do not check this flag.
                if (allowUserArea == false && tiles[x][y].IsUserArea)
                {
                    return false;
                }
                tiles[x][y].Exists = true;
                tiles[x][y].Type = TileObjectType.Magic;
                // The resource kind is drawn at random from the size-1 pool, one draw from rand
                // for each successful placement.
                ResourceKind r = material.Magic1s[rand.Next(material.Magic1s.Length)];
                main.resourceManager.AddResource(x * 32 + 16, y * 32 + 16, r);
                return true;
            }
            // The 2 by 2 footprint runs from (x, y) to (x+1, y+1); every cell must pass every
            // check.
            if (size == ResouceSize.Size2)
            {
                if (material.Magic2s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (useExist2 == true && tiles[j + x][i + y].Exists2)
                        {
                            return false;
                        }
                        if (useExist3 == true && tiles[j + x][i + y].Exists3)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Magic;
                    }
                }
                ResourceKind r = material.Magic2s[rand.Next(material.Magic2s.Length)];
                // Offset 32 puts the point at the shared corner of the four tiles: top-left tile
                // (3, 5) gives (128, 192).
                main.resourceManager.AddResource(x * 32 + 32, y * 32 + 32, r);
                return true;
            }
            if (size == ResouceSize.Size3)
            {
                if (material.Magic3s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (useExist2 == true && tiles[j + x][i + y].Exists2)
                        {
                            return false;
                        }
                        if (useExist3 == true && tiles[j + x][i + y].Exists3)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Magic;
                    }
                }
                ResourceKind r = material.Magic3s[rand.Next(material.Magic3s.Length)];
                // Offset 48 is the centre of the middle tile of the 3 by 3 block: top-left tile
                // (3, 5) gives (144, 208).
                main.resourceManager.AddResource(x * 32 + 48, y * 32 + 48, r);
                return true;
            }
            // Reached only for a size value outside the three named ones, such as the -1 from a
            // story size of 0.
            return false;
        }

        /// <summary>
        /// Same rules and footprints as AddMagic, but it draws from the Alc pools and marks cells
        /// as Alc.
        /// </summary>
        protected bool AddAlc(int x, int y, ResouceSize size, Tile[][] tiles, bool allowUserArea = false, bool useExist2 = false, bool useExist3 = false)
        {
            if (size == ResouceSize.Size1)
            {
                if (material.Alc1s.Length == 0)
                {
                    return false;
                }
                if (x >= mapSize)
                {
                    return false;
                }
                if (y >= mapSize)
                {
                    return false;
                }
                if (x < 0)
                {
                    return false;
                }
                if (y < 0)
                {
                    return false;
                }
                if (tiles[x][y].Exists)
                {
                    return false;
                }
                if (useExist2 == true && tiles[x][y].Exists2)
                {
                    return false;
                }
                if (useExist3 == true && tiles[x][y].Exists3)
                {
                    return false;
                }
                if (allowUserArea == false && tiles[x][y].IsUserArea)
                {
                    return false;
                }
                tiles[x][y].Exists = true;
                // The tile type records which kind of resource holds the cell; only Exists is read
                // by the checks in this class.
                tiles[x][y].Type = TileObjectType.Alc;
                ResourceKind r = material.Alc1s[rand.Next(material.Alc1s.Length)];
                main.resourceManager.AddResource(x * 32 + 16, y * 32 + 16, r);
                return true;
            }
            if (size == ResouceSize.Size2)
            {
                if (material.Alc2s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (useExist2 == true && tiles[j + x][i + y].Exists2)
                        {
                            return false;
                        }
                        if (useExist3 == true && tiles[j + x][i + y].Exists3)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Alc;
                    }
                }
                ResourceKind r = material.Alc2s[rand.Next(material.Alc2s.Length)];
                main.resourceManager.AddResource(x * 32 + 32, y * 32 + 32, r);
                return true;
            }
            if (size == ResouceSize.Size3)
            {
                if (material.Alc3s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (useExist2 == true && tiles[j + x][i + y].Exists2)
                        {
                            return false;
                        }
                        if (useExist3 == true && tiles[j + x][i + y].Exists3)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Alc;
                    }
                }
                ResourceKind r = material.Alc3s[rand.Next(material.Alc3s.Length)];
                main.resourceManager.AddResource(x * 32 + 48, y * 32 + 48, r);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules and footprints as AddMagic, but it draws from the Faith pools and marks cells
        /// as Faith.
        /// </summary>
        protected bool AddFaith(int x, int y, ResouceSize size, Tile[][] tiles, bool allowUserArea = false, bool useExist2 = false, bool useExist3 = false)
        {
            if (size == ResouceSize.Size1)
            {
                if (material.Faith1s.Length == 0)
                {
                    return false;
                }
                if (x >= mapSize)
                {
                    return false;
                }
                if (y >= mapSize)
                {
                    return false;
                }
                if (x < 0)
                {
                    return false;
                }
                if (y < 0)
                {
                    return false;
                }
                if (tiles[x][y].Exists)
                {
                    return false;
                }
                if (useExist2 == true && tiles[x][y].Exists2)
                {
                    return false;
                }
                if (useExist3 == true && tiles[x][y].Exists3)
                {
                    return false;
                }
                if (allowUserArea == false && tiles[x][y].IsUserArea)
                {
                    return false;
                }
                tiles[x][y].Exists = true;
                tiles[x][y].Type = TileObjectType.Faith;
                ResourceKind r = material.Faith1s[rand.Next(material.Faith1s.Length)];
                main.resourceManager.AddResource(x * 32 + 16, y * 32 + 16, r);
                return true;
            }
            if (size == ResouceSize.Size2)
            {
                if (material.Faith2s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (useExist2 == true && tiles[j + x][i + y].Exists2)
                        {
                            return false;
                        }
                        if (useExist3 == true && tiles[j + x][i + y].Exists3)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Faith;
                    }
                }
                ResourceKind r = material.Faith2s[rand.Next(material.Faith2s.Length)];
                main.resourceManager.AddResource(x * 32 + 32, y * 32 + 32, r);
                return true;
            }
            if (size == ResouceSize.Size3)
            {
                if (material.Faith3s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (useExist2 == true && tiles[j + x][i + y].Exists2)
                        {
                            return false;
                        }
                        if (useExist3 == true && tiles[j + x][i + y].Exists3)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Faith;
                    }
                }
                ResourceKind r = material.Faith3s[rand.Next(material.Faith3s.Length)];
                main.resourceManager.AddResource(x * 32 + 48, y * 32 + 48, r);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places an obstacle from the pool for its size. It has no Exists2 or Exists3 options, but
        /// it refuses taken cells and, by default, user-area cells. Size0 and Size1 both fill one
        /// tile; Size2 and Size3 fill 2 by 2 and 3 by 3 blocks.
        /// </summary>
        protected bool AddObstacle(int x, int y, ObstacleSize size, Tile[][] tiles, bool allowUserArea = false)
        {
            // Size0 has the value -1, so the story value 0 (stored size minus one) lands here.
            if (size == ObstacleSize.Size0)
            {
                if (material.Obstacle0s.Length == 0)
                {
                    return false;
                }
                if (x >= mapSize)
                {
                    return false;
                }
                if (y >= mapSize)
                {
                    return false;
                }
                if (x < 0)
                {
                    return false;
                }
                if (y < 0)
                {
                    return false;
                }
                if (tiles[x][y].Exists)
                {
                    return false;
                }
                if (allowUserArea == false && tiles[x][y].IsUserArea)
                {
                    return false;
                }
                tiles[x][y].Exists = true;
                tiles[x][y].Type = TileObjectType.Obstacle;
                ObstacleKind r = material.Obstacle0s[rand.Next(material.Obstacle0s.Length)];
                main.obstacleManager.AddObstacle(x * 32 + 16, y * 32 + 16, r);
                return true;
            }
            // Same single-tile rules as Size0 but with the Obstacle1s pool, so the two sizes
            // differ only in the kinds they can produce.
            if (size == ObstacleSize.Size1)
            {
                if (material.Obstacle1s.Length == 0)
                {
                    return false;
                }
                if (x >= mapSize)
                {
                    return false;
                }
                if (y >= mapSize)
                {
                    return false;
                }
                if (x < 0)
                {
                    return false;
                }
                if (y < 0)
                {
                    return false;
                }
                if (tiles[x][y].Exists)
                {
                    return false;
                }
                if (allowUserArea == false && tiles[x][y].IsUserArea)
                {
                    return false;
                }
                tiles[x][y].Exists = true;
                tiles[x][y].Type = TileObjectType.Obstacle;
                ObstacleKind r = material.Obstacle1s[rand.Next(material.Obstacle1s.Length)];
                main.obstacleManager.AddObstacle(x * 32 + 16, y * 32 + 16, r);
                return true;
            }
            if (size == ObstacleSize.Size2)
            {
                if (material.Obstacle2s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Obstacle;
                    }
                }
                ObstacleKind r = material.Obstacle2s[rand.Next(material.Obstacle2s.Length)];
                // Centre offsets follow the resource helpers: +32 for a 2 by 2 block and +48 for a
                // 3 by 3 block.
                main.obstacleManager.AddObstacle(x * 32 + 32, y * 32 + 32, r);
                return true;
            }
            if (size == ObstacleSize.Size3)
            {
                if (material.Obstacle3s.Length == 0)
                {
                    return false;
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (j + x >= mapSize)
                        {
                            return false;
                        }
                        if (i + y >= mapSize)
                        {
                            return false;
                        }
                        if (j + x < 0)
                        {
                            return false;
                        }
                        if (i + y < 0)
                        {
                            return false;
                        }
                        if (tiles[j + x][i + y].Exists)
                        {
                            return false;
                        }
                        if (allowUserArea == false && tiles[j + x][i + y].IsUserArea)
                        {
                            return false;
                        }
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        tiles[j + x][i + y].Exists = true;
                        tiles[j + x][i + y].Type = TileObjectType.Obstacle;
                    }
                }
                ObstacleKind r = material.Obstacle3s[rand.Next(material.Obstacle3s.Length)];
                main.obstacleManager.AddObstacle(x * 32 + 48, y * 32 + 48, r);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places one start point per civilization on a circle around the map centre. Members of a
        /// team sit next to each other, with a gap before each team, and teams appear in random
        /// order. Team numbers must run from 1 to the highest team present, because they are used
        /// as team-1 indexes. An empty civ array makes Max throw. The result is indexed like civ.
        /// </summary>
        protected Point2D[] GetStartPoints(Civilization[] civ, int size, float available, Random rand, float radiusRandParam = 0.05f)
        {
            Point2D[] poss = new Point2D[civ.Length];
            Tuple<int, int>[] crand = new Tuple<int, int>[civ.Length];
            for (int i = 0; i < civ.Length; i++)
            {
                // Each civilization gets a random key from 0 to 1023 paired with its index;
                // sorting by the key shuffles the civilizations.
                crand[i] = new Tuple<int, int>(rand.Next(1024), i);
            }
            // The shuffled order decides where members of the same team sit within that team's
            // arc.
            crand = crand.OrderBy(teamrand => teamrand.Item1).ToArray();

            // The highest team number sets the size of every per-team array; a team number of 0 or
            // less would index outside them.
            int maxTeam = civ.Max(c => c.team);
            int[] teamRand = new int[maxTeam];
            for (int i = 0; i < maxTeam; i++)
            {
                teamRand[i] = rand.Next(Int32.MaxValue);
            }
            // OrderBy is stable, so sorting the shuffled list by a random key per team groups each
            // team together and keeps the shuffled order inside it. Teams that draw the same key
            // may mix.
            int[] ord = crand.OrderBy(teamrand => teamRand[civ[teamrand.Item2].team - 1]).Select(teamrand => teamrand.Item2).ToArray();

            int[] teamCount = new int[maxTeam];

            foreach (Civilization c in civ)
            {
                // teamCount holds members per team; for teams 1,1,2,2 it is {2, 2}.
                teamCount[c.team - 1]++;
            }

            float[] teamStart = new float[maxTeam];

            for (int i = 0; i < maxTeam; i++)
            {
                // teamStart is each team's share of the full circle: 0.5 for each team of two out
                // of four players.
                teamStart[i] = (float)teamCount[i] / (float)civ.Length;
            }
            bool[] teamFlag = new bool[maxTeam];

            for (int i = 0; i < maxTeam; i++)
            {
                teamFlag[i] = false;
            }


            // size/2 is integer division before scaling: size 128 with available 0.8 gives a
            // radius of 64 * 0.8 = 51.2 tiles.
            float radiusBase = size / 2 * available;
            // Circumference at the base radius, about 321.7 for a radius of 51.2; it scales the
            // random inward shift below.
            float sumLength = radiusBase * 2 * 3.1415927f;
            // Random starting fraction of a turn in [0, 1), so the whole ring is rotated by a
            // different amount each time.
            float nxtDef = rand.Next(1024) / 1024f;
            float nxt = nxtDef;

            for (int i = 0; i < ord.Length; i++)
            {
                int o = ord[i];
                // The team's share is cut into teamCount+1 steps, one per member plus a leading
                // gap. For teams 1,1,2,2 each step is 0.5/3 = 1/6, and the two teams' six steps
                // make one full turn.
                float tsa = teamStart[civ[o].team - 1] / (teamCount[civ[o].team - 1] + 1);
                // The first member of each team moves the cursor one extra step, which opens the
                // gap between teams: with 1/6 steps the first team's members fall at +1/6 and +2/6
                // and the second team's at +4/6 and +5/6.
                if (!teamFlag[civ[o].team - 1])
                {
                    nxt += tsa;
                    teamFlag[civ[o].team - 1] = true;
                }

                // Jitter of rand.Next(1024)/512 - 1, in [-1, 1), times tsa/7 moves the point by
                // less than a seventh of a step, so neighbours cannot swap places.
                float rnd = nxt + ((rand.Next(1024) / 512f) - 1) * tsa / 7f;
                // Each point moves inward by up to tsa*sumLength*radiusRandParam; with step 1/6,
                // circumference 321.7 and the default 0.05 that is about 2.7 tiles.
                float radius = radiusBase - (rand.Next(1024) / 1024f) * tsa * sumLength * radiusRandParam;

                // rnd is a fraction of a turn, so 360*rnd gives degrees; X uses sine and Y cosine
                // around the centre tile (size/2, size/2), and the result is truncated to whole
                // tiles.
                poss[o].X = (int)(Sin(360f * rnd) * radius + (size / 2));
                poss[o].Y = (int)(Cos(360f * rnd) * radius + (size / 2));

                // The cursor moves one step per member, so it ends one full turn past nxtDef once
                // every civilization is placed.
                nxt += tsa;
            }
            return poss;
        }

        /// <summary>
        /// Converts degrees to radians by multiplying by 3.1400/180 and returns the sine as a
        /// float.
        /// </summary>
        protected float Sin(float angle)
        {
            return (float)Math.Sin(angle / 180f * 3.1400f);
        }

        /// <summary>
        /// Uses the same degree factor as Sin, so positions built from the pair share one angle
        /// scale.
        /// </summary>
        protected float Cos(float angle)
        {
            return (float)Math.Cos(angle / 180f * 3.1400f);
        }

        /// <summary>
        /// 一時利用クラス。
        /// Mapクラスに格納する情報でないだけ
        /// </summary>
        protected class Tile
        {
            /// <summary>
            /// Main occupancy flag: every Add helper refuses a cell with it set and sets it on each
            /// cell it fills.
            /// </summary>
            public bool Exists;
            /// <summary>
            /// Optional second occupancy layer; the resource helpers check it only when useExist2
            /// is true.
            /// </summary>
            public bool Exists2;
            public bool Exists3;
            /// <summary>
            /// What holds the cell after a placement; None, the default, means nothing placed yet.
            /// </summary>
            public TileObjectType Type;
            /// <summary>
            /// Marks a reserved cell; the resource and obstacle helpers avoid it unless
            /// allowUserArea is true.
            /// </summary>
            public bool IsUserArea;
        }

        /// <summary>
        /// What kind of object a helper recorded on a grid cell.
        /// </summary>
        protected enum TileObjectType
        {
            None, Building, Magic, Alc, Faith, Unit, Obstacle
        }

        /// <summary>
        /// Resource footprint sizes; values 0, 1 and 2 mean 1, 2 and 3 tiles per side.
        /// </summary>
        protected enum ResouceSize
        {
            Size1, Size2, Size3
        }
        /// <summary>
        /// Starting at -1 makes Size1 to Size3 share the values 0 to 2 with ResouceSize. Size0 and
        /// Size1 both fill one tile.
        /// </summary>
        protected enum ObstacleSize
        {
            Size0 = -1, Size1, Size2, Size3
        }
    }
}
