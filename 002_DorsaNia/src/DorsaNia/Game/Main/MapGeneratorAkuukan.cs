/*
 * Supplies map content for the Akuukan map type. CreateMaterial loads one chip slot of ten
 * textures plus single Magic3s, Alc3s and Faith3s kinds, and SetChips paints every tile with chip
 * 1. SetObjects throws unconditionally, so object placement is never done by this generator.
 */
using System;
using umw;

namespace DorsaNia.Game.Main
{
    /// <summary>ランダムマップの生成を受け持ちます</summary>
    sealed class MapGeneratorAkuukan : MapGenerator
    {
        protected override MapMaterial CreateMaterial()
        {
            MapMaterial material = new MapMaterial();
            // Slot 1 gets ten entries whose files run 0 to 5 and then back 3, 2, 1, 0, so index i
            // and index 9 - i share a file for i from 0 to 3; each entry is its own CreateTexture
            // call, even for repeated files.
            material.Materials[1] = new Texture[10];
            material.Materials[1][0] = GraphicsManager.CreateTexture("Map/Akuukan/0.png");
            material.Materials[1][1] = GraphicsManager.CreateTexture("Map/Akuukan/1.png");
            material.Materials[1][2] = GraphicsManager.CreateTexture("Map/Akuukan/2.png");
            material.Materials[1][3] = GraphicsManager.CreateTexture("Map/Akuukan/3.png");
            material.Materials[1][4] = GraphicsManager.CreateTexture("Map/Akuukan/4.png");
            material.Materials[1][5] = GraphicsManager.CreateTexture("Map/Akuukan/5.png");
            material.Materials[1][6] = GraphicsManager.CreateTexture("Map/Akuukan/3.png");
            material.Materials[1][7] = GraphicsManager.CreateTexture("Map/Akuukan/2.png");
            material.Materials[1][8] = GraphicsManager.CreateTexture("Map/Akuukan/1.png");
            material.Materials[1][9] = GraphicsManager.CreateTexture("Map/Akuukan/0.png");
            // Only Magic3s, Alc3s and Faith3s are assigned, one kind each; any other resource
            // arrays keep whatever MapMaterial starts them with.
            material.Magic3s = new ResourceKind[1];
            material.Magic3s[0] = material.LoadResourceKind("Map/Akuukan/Magic");
            material.Alc3s = new ResourceKind[1];
            material.Alc3s[0] = material.LoadResourceKind("Map/Akuukan/Alc");
            material.Faith3s = new ResourceKind[1];
            material.Faith3s[0] = material.LoadResourceKind("Map/Akuukan/Faith");
            return material;
        }

        protected override void SetObjects(Civilization[] civ, MapGenerator.Tile[][] tiles, Vector2D[] positions, Random rand)
        {
            // The message says this map type cannot be used for random maps; no objects or
            // positions are ever produced here.
            throw new Exception("亜空間はランダムマップで使用不可");
        }

        protected override void SetChips(Map mapTiles, MapGenerator.Tile[][] tiles, Random rand)
        {
            // size comes from the outer array length and the grid is treated as size by size; both
            // helpers return null for coordinates outside 0 to size - 1.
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
            // Every tile gets chip 1, the only slot CreateMaterial fills.
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    mapTiles[x, y].chipID = 1;
                }
            }
        }
    }
}
