/*
 * Parses a scenario from two Shift_JIS (code page 932) CSV files into plain data. LoadMap reads
 * the map type, the starting view position and one row per civilization into the parallel
 * Civilizations and PlayerTeam arrays. LoadTiles turns a grid of cell codes into a rectangular
 * Tile[row][column] array. The two loaders write separate fields, so either can run first, and
 * both throw on fields that don't parse. Limits such as UnitMax keep their field defaults unless a
 * caller changes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

using Uguu.IO.Csv;
using Uguu.IO;
using umw;
using DorsaNia.Game.Main;

namespace DorsaNia.Game
{
    class Story
    {
        public GameSetting.MapType MapType { get; set; }
        /// <summary>
        /// LoadMap sets this to the centre of a 32-unit tile: tile (3, 5) becomes (3 * 32 + 16, 5 *
        /// 32 + 16) = (112, 176).
        /// </summary>
        public Vector2D SightPosition = new Vector2D();
        public CivilizationData[] Civilizations { get; private set; }
        public int[] PlayerTeam { get; private set; }
        /// <summary>
        /// Indexed as Tiles[row][column]; LoadTiles gives every row the same length.
        /// </summary>
        public Tile[][] Tiles;

        public int UnitMax = 200;
        public int BulletMax = 250;
        public int ResourceMax = 1900;
        public int ActionMax = 10;
        public int EventMax = 200;
        public int RandomSeed;

        /// <summary>
        /// Allocates both arrays with the same length, so Civilizations[i] and PlayerTeam[i]
        /// describe the same CSV row. Any earlier contents are dropped.
        /// </summary>
        public void SetPlayerMax(int count)
        {
            this.Civilizations = new CivilizationData[count];
            this.PlayerTeam = new int[count];
        }

        public enum TileType
        {
            None,
            Magic,
            Alc,
            Faith,
            Obstacle,
            Building,
            Unit,
        }

        /// <summary>
        /// One map cell. Resource and obstacle tiles carry a Size and Civ -1, while unit and
        /// building tiles carry Size 0, an owning civilization index and a category name.
        /// </summary>
        public class Tile
        {
            public TileType Type;
            /// <summary>
            /// The defaults apply only to a Tile built directly; every factory below sets all four
            /// fields.
            /// </summary>
            public int Size = 1;
            public int Civ = -1;
            public string CategoryName = string.Empty;

            public static Tile None() { return new Tile() { Type = TileType.None, Size = 0, Civ = -1, CategoryName = string.Empty }; }
            public static Tile Magic(int size) { return new Tile() { Type = TileType.Magic, Size = size, Civ = -1, CategoryName = string.Empty }; }
            public static Tile Alc(int size) { return new Tile() { Type = TileType.Alc, Size = size, Civ = -1, CategoryName = string.Empty }; }
            public static Tile Faith(int size) { return new Tile() { Type = TileType.Faith, Size = size, Civ = -1, CategoryName = string.Empty }; }
            public static Tile Obstacle(int size) { return new Tile() { Type = TileType.Obstacle, Size = size, Civ = -1, CategoryName = string.Empty }; }
            public static Tile Unit(int civ, string categoryName) { return new Tile() { Type = TileType.Unit, Size = 0, Civ = civ, CategoryName = categoryName }; }
            public static Tile Building(int civ, string categoryName) { return new Tile() { Type = TileType.Building, Size = 0, Civ = civ, CategoryName = categoryName }; }
        }

        /// <summary>
        /// Record 1 holds the map name in field 1, and record 2 holds the view tile X and Y in
        /// fields 1 and 2. Record 3 is read and discarded, and every record after it describes one
        /// civilization.
        /// </summary>
        public void LoadMap(string path)
        {
            using (var st = FileManager.OpenRead(path))
            using (var reader = new StreamReader(st, Encoding.GetEncoding(932)))
            using (var csv = new CsvReader(reader))
            {
                csv.Read();

                var mapName = csv[1];
                // A name matching none of these leaves MapType at its current value, which is the
                // enum default on a new Story.
                if (mapName == "魔法の森")
                {
                    this.MapType = GameSetting.MapType.MayoinoMori;
                }
                else if (mapName == "魔法の森・秋")
                {
                    this.MapType = GameSetting.MapType.MayoinoMori_Aki;
                }
                else if (mapName == "竹林")
                {
                    this.MapType = GameSetting.MapType.Chikurin;
                }
                else if (mapName == "湖畔")
                {
                    this.MapType = GameSetting.MapType.Kohan;
                }
                else if (mapName == "妖怪の山")
                {
                    this.MapType = GameSetting.MapType.Yama;
                }
                else if (mapName == "天界")
                {
                    this.MapType = GameSetting.MapType.Tenkai;
                }
                else if (mapName == "街")
                {
                    this.MapType = GameSetting.MapType.Town;
                }
                else if (mapName == "亜空間")
                {
                    this.MapType = GameSetting.MapType.Akuukan;
                }

                csv.Read();
                this.SightPosition.X = int.Parse(csv[1]) * 32f + 16f;
                this.SightPosition.Y = int.Parse(csv[2]) * 32f + 16f;

                // This third record is skipped without looking at its fields.
                csv.Read();
                var record = new List<List<string>>();
                while (csv.Read())
                {
                    var row = new List<string>();

                    for (int i = 0; i < csv.FieldCount; i++)
                    {
                        row.Add(csv[i]);
                    }

                    record.Add(row);
                }
                // The number of records after the skipped one fixes the civilization count; a file
                // with none gives empty arrays.
                this.SetPlayerMax(record.Count);

                for (int i = 0; i < record.Count; i++)
                {
                    // Field 0 is the directory name, field 1 the team and field 2 the AI level. A
                    // level other than the five listed names is passed as a raw string to the
                    // other CreateFromDirectoryName overload.
                    var str = record[i][2];

                    if (str == "Practice")
                    {
                        Civilizations[i] = CivilizationData.CreateFromDirectoryName(record[i][0], AILevel.Practice);
                    }
                    else if (str == "Easy")
                    {
                        Civilizations[i] = CivilizationData.CreateFromDirectoryName(record[i][0], AILevel.Easy);
                    }
                    else if (str == "Normal")
                    {
                        Civilizations[i] = CivilizationData.CreateFromDirectoryName(record[i][0], AILevel.Normal);
                    }
                    else if (str == "Hard")
                    {
                        Civilizations[i] = CivilizationData.CreateFromDirectoryName(record[i][0], AILevel.Hard);
                    }
                    else if (str == "Lunatic")
                    {
                        Civilizations[i] = CivilizationData.CreateFromDirectoryName(record[i][0], AILevel.Lunatic);
                    }
                    else
                    {
                        Civilizations[i] = CivilizationData.CreateFromDirectoryName(record[i][0], str);
                    }

                    // Age labels map Easy to 1 through Lunatic to 4; any other text keeps whatever
                    // Age CreateFromDirectoryName set.
                    var age = record[i][3];
                    if (age == "Easy") { this.Civilizations[i].Age = 1; }
                    else if (age == "Normal") { this.Civilizations[i].Age = 2; }
                    else if (age == "Hard") { this.Civilizations[i].Age = 3; }
                    else if (age == "Lunatic") { this.Civilizations[i].Age = 4; }

                    this.Civilizations[i].SetRule("Default/Default.py");
                    // Fields 4 to 7 feed ResourceMagic, ResourceAlc, ResourceFaith and
                    // ResourcePoint, so every row needs at least eight fields. A shorter row
                    // throws ArgumentOutOfRangeException, and non-numeric text throws
                    // FormatException.
                    this.Civilizations[i].ResourceMagic = int.Parse(record[i][4]);
                    this.Civilizations[i].ResourceAlc = int.Parse(record[i][5]);
                    this.Civilizations[i].ResourceFaith = int.Parse(record[i][6]);
                    this.Civilizations[i].ResourcePoint = int.Parse(record[i][7]);
                    this.PlayerTeam[i] = int.Parse(record[i][1]);
                }
            }
        }
        public void LoadTiles(string path)
        {
            List<List<string>> records;
            var rowCount = 0;
            var colCount = 0;

            using (var st = FileManager.OpenRead(path))
            using (var reader = new StreamReader(st, Encoding.GetEncoding(932)))
            using (var csv = new CsvReader(reader))
            {
                records = new List<List<string>>();

                while (csv.Read())
                {
                    var row = new List<string>(); ;

                    for (int i = 0; i < csv.FieldCount; i++)
                    {
                        row.Add(csv[i]);
                    }

                    records.Add(row);

                    // colCount tracks the widest record so that shorter records still fit the
                    // grid.
                    colCount = Math.Max(csv.FieldCount, colCount);
                    rowCount++;
                }
            }

            // Every cell starts as a None tile, so cells past the end of a short record stay None.
            this.Tiles = new Tile[rowCount][];
            for (int y = 0; y < rowCount; y++)
            {
                this.Tiles[y] = new Tile[colCount];
                for (int x = 0; x < colCount; x++)
                {
                    this.Tiles[y][x] = Tile.None();
                }
            }

            for (int y = 0; y < rowCount; y++) // 縦
            {
                for (int x = 0; x < records[y].Count; x++) // 横
                {
                    var str = records[y][x];

                    // Codes are a kind character plus a size digit, so 酒2 becomes an Alc tile of
                    // size 2; obstacles also accept size 0. Each continue moves straight to the
                    // next column.
                    switch (str)
                    {
                        case "魔1":
                            this.Tiles[y][x] = Tile.Magic(1); continue;
                        case "魔2":
                            this.Tiles[y][x] = Tile.Magic(2); continue;
                        case "魔3":
                            this.Tiles[y][x] = Tile.Magic(3); continue;
                        case "酒1":
                            this.Tiles[y][x] = Tile.Alc(1); continue;
                        case "酒2":
                            this.Tiles[y][x] = Tile.Alc(2); continue;
                        case "酒3":
                            this.Tiles[y][x] = Tile.Alc(3); continue;
                        case "信1":
                            this.Tiles[y][x] = Tile.Faith(1); continue;
                        case "信2":
                            this.Tiles[y][x] = Tile.Faith(2); continue;
                        case "信3":
                            this.Tiles[y][x] = Tile.Faith(3); continue;
                        case "障0":
                            this.Tiles[y][x] = Tile.Obstacle(0); continue;
                        case "障1":
                            this.Tiles[y][x] = Tile.Obstacle(1); continue;
                        case "障2":
                            this.Tiles[y][x] = Tile.Obstacle(2); continue;
                        case "障3":
                            this.Tiles[y][x] = Tile.Obstacle(3); continue;
                        case "":
                            this.Tiles[y][x] = Tile.None(); continue;
                        // Any other text must be civ_Name. For example, 1_Home gives a Building
                        // for civilization 1, and 0_Farmer gives a Unit for civilization 0. Text
                        // without an underscore throws IndexOutOfRangeException on unit[1], and a
                        // non-numeric prefix throws FormatException.
                        default:
                            var unit = str.Split('_');
                            var civ = int.Parse(unit[0]);
                            var buildings = new[] { "Home", "House", "MagicCircleRed", "MagicCircleGreen", "MagicCircleBlue", "W", "Tower", "School", "Wall" };
                            var units = new[] { "Farmer", "RedArmy", "GreenArmy", "BlueArmy", "RedCanon", "GreenCanon", "BlueCanon", "Unique0", "Unique1", "Unique2" };

                            if (buildings.Contains(unit[1]))
                            {
                                this.Tiles[y][x] = Tile.Building(civ, unit[1]);
                                continue;
                            }
                            else if (units.Contains(unit[1]))
                            {
                                this.Tiles[y][x] = Tile.Unit(civ, unit[1]);
                                continue;
                            }

                            // A name in neither list is still stored as a unit tile, so only the
                            // buildings list changes the outcome.
                            this.Tiles[y][x] = Tile.Unit(civ, unit[1]);
                            break;
                    }
                }
            }
        }
    }
}
