/*
 * Models the square tile grid as a flat, row-major array of MapSize by MapSize tiles, together
 * with scale factors between map coordinates and minimap pixels and per-player and per-team sight
 * state. The constructor takes the minimap rectangle from SystemData and narrows it for small
 * maps. It then computes the scale factors in both directions and creates every tile with its grid
 * coordinates and a precomputed minimap position. GetSight and BuildingGetSight stamp an area
 * around a unit or around a building footprint: they set the outpost and seeobj flags and add plus
 * to the visible counters for one player and one team. Update only advances MapTime.
 */
using System.Collections.Generic;
using umw;

namespace DorsaNia.Game.Main
{
  internal class Map
  {
    internal float MaptoMiniX;
    internal float MaptoMiniY;
    internal float MiniXtoMap;
    internal float MiniYtoMap;
    internal int MinitoScreen;
    internal GameMain g;

    public Vector2D[] FirstPositions;

    public MapMaterial Material { get; set; }

    public int MapSize { get; private set; }
    public int UpperMaptipIndex { get; private set; }
    public int LowerMapTipIndex { get; private set; }

    public Map(int mapsize)
    {
      MapSize = mapsize;
      UpperMaptipIndex = MapSize - 1;
      LowerMapTipIndex = 1;

      int x_right = SystemData.MiniMap_XR;
      int x_left = SystemData.MiniMap_X;
      int y_down = SystemData.MiniMap_YD;
      int y_up = SystemData.MiniMap_Y;
      int mid_x = SystemData.MiniMap_XM;
      int mid_y = SystemData.MiniMap_YM;

      // Maps under 80 tiles get a rectangle narrowed around its centre, with a half-extent of span
      // / 2.2; a 200-pixel width becomes 90 on each side, so 180 in total.
      if (MapSize < 80)
      {
        int width = x_right - x_left;
        int height = y_down - y_up;
        x_left = mid_x - (int)(width / 2.2f);
        x_right = mid_x + (int)(width / 2.2f);
        y_up = mid_y - (int)(height / 2.2f);
        y_down = mid_y + (int)(height / 2.2f);
      }

      // Each direction's factors share the minimap span and MapSize, with 64 on X and 32 on Y, so
      // the map-to-minimap and minimap-to-map conversions stay consistent.
      MaptoMiniX = Utls.MapTipHalfSizeXdividedInMap * (x_right - x_left) / (64 * MapSize);
      MaptoMiniY = Utls.MapTipHalfSizeYdividedInMap * (y_down - y_up) / (32 * MapSize);

      MiniXtoMap = 64 * MapSize * Utls.MapTipInMapdividedSizeX / (x_right - x_left);
      MiniYtoMap = 32 * MapSize * Utls.MapTipInMapdividedSizeY / (y_down - y_up);

      // Allocated before the loop, because the private indexer setter writes into this array.
      tiles = new MapTile[MapSize * MapSize];

      for (int i = 0; i < MapSize; ++i)
      {
        for (int j = 0; j < MapSize; ++j)
        {
          this[i, j] = new MapTile();
          // Grid coordinates are stored as bytes, which hold 0 through 255.
          this[i, j].x = (byte)i;
          this[i, j].y = (byte)j;

          float pos_x = 0f;
          float pos_y = 0f;
          Utls.MapTipNumbertoTipCenterPosition(i, j, ref pos_x, ref pos_y);


          Utls.MapPostoMiniMapPos(ref this[i, j].minimapx, ref this[i, j].minimapy, pos_x, pos_y, MaptoMiniX, MaptoMiniY);
          // Tile minimap positions are offset relative to the minimap's left and top edges,
          // whereas PointMessage.Point adds MiniMap_XM and MiniMap_YD directly.
          this[i, j].minimapx += SystemData.MiniMap_XM - SystemData.MiniMap_X;
          this[i, j].minimapy += SystemData.MiniMap_YD - SystemData.MiniMap_Y;
        }
      }

      // One flag per player slot, all starting closed; OpenSights and OpenAllSights only ever set
      // them true.
      OpensSight = new bool[8];
      for (int i = 0; i < OpensSight.Length; ++i)
      {
        OpensSight[i] = false;
      }
    }

    private MapTile[] tiles;
    public MapTile this[int x, int y]
    {
      get
      {
        // Row-major: with MapSize 100, tile (3, 2) is element 2 * 100 + 3 = 203. Only the array's
        // own bounds are checked, so x at or beyond MapSize lands on the next row.
        return tiles[MapSize * y + x];
      }
      private set
      {
        tiles[MapSize * y + x] = value;
      }
    }
    public MapTile[] Tiles
    {
      get { return this.tiles; }
    }

    public bool[] OpensSight { get; private set; }

    public int MapTime { get; private set; }

    public void OpenAllSights()
    {
      for (int i = 0; i < 8; ++i)
      {
        this.OpensSight[i] = true;
      }
    }

    public void OpenSights(int p, int team)
    {
      // Only the flag for p is set.
      this.OpensSight[p] = true;
    }

    /// <summary>
    /// Added to the radius before squaring so that tiles at exactly range are included: for range 3
    /// the limit is 3.3² = 10.89, so offset (0, 3) with 9 and (3, 1) with 10 pass, while (3, 2)
    /// with 13 does not.
    /// </summary>
    const float SightPlus = 0.3f;

    internal void Update()
    {
      this.MapTime++;
    }

    /// <summary>
    /// Clamps both axes into 0 through MapSize * 32.
    /// </summary>
    public void TrimPosition(ref float x, ref float y)
    {
      if (x < 0f) { x = 0f; }
      if (y < 0f) { y = 0f; }
      if (x > MapSize * 32f) { x = MapSize * 32f; }
      if (y > MapSize * 32f) { y = MapSize * 32f; }
    }

    //------ GetSight

    internal void GetSight(int plus, int x, int y, int pnum, int team, int range)
    {
      // Three cases: a range of 1 through 60 stamps a disc clipped to the grid, zero or less
      // stamps only the unit's own tile, and anything above 60 stamps the whole map.
      if (range > 0 && range <= 60)
      {
        int xmin = -range;
        int xmax = range;
        int ymin = -range;
        int ymax = range;
        // The offset bounds are clipped so that x + ix and y + iy stay within 0 through MapSize -
        // 1.
        if (x - range < 0) { xmin = -x; }
        if (x + range >= MapSize) { xmax = MapSize - x - 1; }
        if (y - range < 0) { ymin = -y; }
        if (y + range >= MapSize) { ymax = MapSize - y - 1; }

        float range_plus = range + SightPlus;
        float range2 = range_plus * range_plus;

        for (int ix = xmin; ix <= xmax; ++ix)
        {
          for (int iy = ymin; iy <= ymax; ++iy)
          {
            if (ix * ix + iy * iy < range2)
            {
              MapTile m = this[x + ix, y + iy];
              m.outpost[pnum] = true;
              m.seeobj[pnum] = true;
              m.visible[pnum] += plus;
              // team is 1-based here, since team - 1 indexes the eight-entry team arrays, so it
              // must be between 1 and 8.
              m.OutpostFromTeam[team - 1] = true;
              m.SeeObjFromTeam[team - 1] = true;
              m.VisibleFromTeam[team - 1] += plus;
            }
          }
        }
      }
      else if (range <= 0)
      {
        MapTile m = this[x, y];
        m.outpost[pnum] = true;
        m.seeobj[pnum] = true;
        m.visible[pnum] += plus;
        m.OutpostFromTeam[team - 1] = true;
        m.SeeObjFromTeam[team - 1] = true;
        m.VisibleFromTeam[team - 1] += plus;
      }
      else
      {
        for (int i = 0; i < MapSize; ++i)
        {
          for (int j = 0; j < MapSize; ++j)
          {
            MapTile m = this[i, j];
            m.outpost[pnum] = true;
            m.seeobj[pnum] = true;
            m.visible[pnum] += plus;
            m.OutpostFromTeam[team - 1] = true;
            m.SeeObjFromTeam[team - 1] = true;
            m.VisibleFromTeam[team - 1] += plus;
          }
        }
      }
    }
    /// <summary>
    /// The footprint is a size-by-size square whose top-left tile is (x, y). For a positive range,
    /// four side strips are stamped with the footprint's width, reaching out up to range tiles. The
    /// four corner regions are then stamped using a disc test measured from the nearest footprint
    /// corner, and finally the footprint itself. Example with size 2 and range 1: the strips are
    /// one tile wide, and each corner tile has 1 + 1 = 2, which is not below 1.3² = 1.69, so the
    /// corners are skipped.
    /// </summary>
    internal void BuildingGetSight(int plus, int x, int y, int size, int pnum, int team, int range)
    {
      int xmin = x;
      int ymin = y;
      int xmax = x + size - 1;
      int ymax = y + size - 1;
      if (range > 0)
      {
        int ix1 = -range;
        int ix2 = range;
        int iy1 = -range;
        int iy2 = range;
        // ix1 and iy1 are offsets from xmin and ymin, while ix2 and iy2 are offsets from xmax and
        // ymax, each clipped so that no tile falls off the grid. Unlike GetSight, there is no
        // upper limit on range.
        if (xmin - range < 0) { ix1 = -xmin; }
        if (xmax + range >= MapSize) { ix2 = MapSize - xmax - 1; }
        if (ymin - range < 0) { iy1 = -ymin; }
        if (ymax + range >= MapSize) { iy2 = MapSize - ymax - 1; }

        float range_plus = range + SightPlus;
        float range2 = range_plus * range_plus;

        // Negative offsets run from ix1 up to -1 and positive ones from ix2 down to 1. Offset zero
        // is left out because the footprint's own rows and columns are covered by the last loop.
        for (int ix = ix1; ix < 0; ++ix)
        {
          for (int iy = ymin; iy <= ymax; ++iy)
          {
            MapTile m = this[xmin + ix, iy];
            m.outpost[pnum] = true;
            m.seeobj[pnum] = true;
            m.visible[pnum] += plus;
            m.OutpostFromTeam[team - 1] = true;
            m.SeeObjFromTeam[team - 1] = true;
            m.VisibleFromTeam[team - 1] += plus;
          }
        }
        for (int ix = ix2; ix > 0; --ix)
        {
          for (int iy = ymin; iy <= ymax; ++iy)
          {
            MapTile m = this[xmax + ix, iy];
            m.outpost[pnum] = true;
            m.seeobj[pnum] = true;
            m.visible[pnum] += plus;
            m.OutpostFromTeam[team - 1] = true;
            m.SeeObjFromTeam[team - 1] = true;
            m.VisibleFromTeam[team - 1] += plus;
          }
        }
        for (int iy = iy1; iy < 0; ++iy)
        {
          for (int ix = xmin; ix <= xmax; ++ix)
          {
            MapTile m = this[ix, ymin + iy];
            m.outpost[pnum] = true;
            m.seeobj[pnum] = true;
            m.visible[pnum] += plus;
            m.OutpostFromTeam[team - 1] = true;
            m.SeeObjFromTeam[team - 1] = true;
            m.VisibleFromTeam[team - 1] += plus;
          }
        }
        for (int iy = iy2; iy > 0; --iy)
        {
          for (int ix = xmin; ix <= xmax; ++ix)
          {
            MapTile m = this[ix, ymax + iy];
            m.outpost[pnum] = true;
            m.seeobj[pnum] = true;
            m.visible[pnum] += plus;
            m.OutpostFromTeam[team - 1] = true;
            m.SeeObjFromTeam[team - 1] = true;
            m.VisibleFromTeam[team - 1] += plus;
          }
        }

        for (int ix = ix1; ix < 0; ++ix)
        {
          for (int iy = iy1; iy < 0; ++iy)
          {
            if (ix * ix + iy * iy < range2)
            {
              MapTile m = this[xmin + ix, ymin + iy];
              m.outpost[pnum] = true;
              m.seeobj[pnum] = true;
              m.visible[pnum] += plus;
              m.OutpostFromTeam[team - 1] = true;
              m.SeeObjFromTeam[team - 1] = true;
              m.VisibleFromTeam[team - 1] += plus;
            }
          }
        }
        for (int ix = ix1; ix < 0; ++ix)
        {
          for (int iy = iy2; iy > 0; --iy)
          {
            if (ix * ix + iy * iy < range2)
            {
              MapTile m = this[xmin + ix, ymax + iy];
              m.outpost[pnum] = true;
              m.seeobj[pnum] = true;
              m.visible[pnum] += plus;
              m.OutpostFromTeam[team - 1] = true;
              m.SeeObjFromTeam[team - 1] = true;
              m.VisibleFromTeam[team - 1] += plus;
            }
          }
        }
        for (int ix = ix2; ix > 0; --ix)
        {
          for (int iy = iy1; iy < 0; ++iy)
          {
            if (ix * ix + iy * iy < range2)
            {
              MapTile m = this[xmax + ix, ymin + iy];
              m.outpost[pnum] = true;
              m.seeobj[pnum] = true;
              m.visible[pnum] += plus;
              m.OutpostFromTeam[team - 1] = true;
              m.SeeObjFromTeam[team - 1] = true;
              m.VisibleFromTeam[team - 1] += plus;
            }
          }
        }
        for (int ix = ix2; ix > 0; --ix)
        {
          for (int iy = iy2; iy > 0; --iy)
          {
            if (ix * ix + iy * iy < range2)
            {
              MapTile m = this[xmax + ix, ymax + iy];
              m.outpost[pnum] = true;
              m.seeobj[pnum] = true;
              m.visible[pnum] += plus;
              m.OutpostFromTeam[team - 1] = true;
              m.SeeObjFromTeam[team - 1] = true;
              m.VisibleFromTeam[team - 1] += plus;
            }
          }
        }
      }

      // Runs for every range, so a range of zero or less reveals exactly the footprint.
      for (int ix = xmin; ix <= xmax; ++ix)
      {
        for (int iy = ymin; iy <= ymax; ++iy)
        {
          MapTile m = this[ix, iy];
          m.outpost[pnum] = true;
          m.seeobj[pnum] = true;
          m.visible[pnum] += plus;
          m.OutpostFromTeam[team - 1] = true;
          m.SeeObjFromTeam[team - 1] = true;
          m.VisibleFromTeam[team - 1] += plus;
        }
      }
    }

    internal class MapTile
    {
      public byte x;
      public byte y;

      public int minimapx;
      public int minimapy;

      public bool HasObstacle = false;

      public int chipID = 2;

      // 見えるか見えないか
      public bool[] outpost = new bool[8];
      /// <summary>
      /// Eight slots each, indexed by player for the lower-case arrays and by team - 1 for the
      /// FromTeam arrays. The visible counters accumulate plus, while the sight methods only ever
      /// set the flags true.
      /// </summary>
      public int[] visible = new int[8];
      public bool[] seeobj = new bool[8];
      public bool[] OutpostFromTeam = new bool[8];
      public int[] VisibleFromTeam = new int[8];
      public bool[] SeeObjFromTeam = new bool[8];

      public List<Resource> Resources = new List<Resource>();
    }
  }
}
