/*
 * Manages a ten-slot pool of animated minimap markers. SetPoint fills the first slot whose time is
 * exactly zero; otherwise it overwrites the slot with the smallest time below 600. Update
 * decrements every slot on every call, so expired slots go negative and are then reclaimed through
 * that minimum search. Draw renders each live slot as a one-pixel square outline. The outline's
 * half-size is derived from the remaining time, using a per-type cycle length held in the static
 * fields.
 */
using umw;

namespace DorsaNia.Game.Main
{
  internal class PointMessage
  {
    internal Point[] point = new Point[10];

    internal PointMessage()
    {
      for (int i = 0; i < point.Length; i++)
      {
        point[i] = new Point();
      }
    }

    internal void SetPoint(float x, float y, PointMessageType type, int time, GameMain g)
    {
      SetPoint(x, y, type, time, Color.White, g);
    }

    internal void SetPoint(float x, float y, PointMessageType type, int time, Color color, GameMain g)
    {
      // If every slot holds 600 or more, num stays 0 and slot 0 is overwritten. For times -5, 30
      // and so on, slot 0 is chosen because it holds the minimum.
      int min = 600;
      int num = 0;
      for (int i = 0; i < point.Length; i++)
      {
        if (point[i].time == 0)
        {
          point[i].Set(x, y, type, time, color, g);
          return;
        }
        if (point[i].time < min)
        {
          min = point[i].time;
          num = i;
        }
      }
      point[num].Set(x, y, type, time, color, g);
    }

    internal void SetFlare(float x, float y, int pnum, GameMain g)
    {
      // A flare lasts 90 ticks in the player's light color, which gives three 30-tick pulses in
      // Draw.
      SetPoint(x, y, PointMessageType.Flare, 90, GameSetting.PlayerLightColors[pnum], g);
    }

    internal void Update()
    {
      for (int i = 0; i < point.Length; i++)
      {
        // Decrements even slots at zero or below.
        point[i].time--;
      }
    }

    internal class Point
    {
      internal PointMessageType type;
      internal int time;
      internal int x;
      internal int y;
      /// <summary>
      /// This overload leaves color unchanged, so the slot keeps the color from its previous use.
      /// </summary>
      internal void Set(float xx, float yy, PointMessageType type, int ti, GameMain g)
      {
        this.type = type;
        this.time = ti;
        Utls.MapPostoMiniMapPos(ref x, ref y, xx, yy, g.map.MaptoMiniX, g.map.MaptoMiniY);
        // Marker positions are absolute screen positions: MiniMap_XM and MiniMap_YD are added in
        // full.
        x += SystemData.MiniMap_XM;
        y += SystemData.MiniMap_YD;
      }
      internal void Set(float xx, float yy, PointMessageType type, int ti, Color color, GameMain g)
      {
        this.type = type;
        this.color = color;
        this.time = ti;
        Utls.MapPostoMiniMapPos(ref x, ref y, xx, yy, g.map.MaptoMiniX, g.map.MaptoMiniY);
        x += SystemData.MiniMap_XM;
        y += SystemData.MiniMap_YD;
      }

      internal Color color = Color.White;
    }

    internal static int WTIME = 20;
    internal static int RTIME = 40;
    internal static int MTIME = 10;
    internal static int FTIME = 30;

    internal void Draw(ScnUI scnUI)
    {
      if (scnUI.Game.IsRecording) return;
      int i;
      for (i = 0; i < point.Length; i++)
      {
        if (point[i].time > 0)
        {
          if (point[i].type == PointMessageType.Warning)
          {
            // remindTime runs from 1 to 20, so the box grows and then snaps back every 20 ticks.
            // Example at time 35: 35 % 20 = 15, remindTime = 5, 11 * 5 / 20 = 2, giving a
            // half-extent of 3.
            int remindTime = WTIME - (point[i].time % WTIME);
            int px1 = point[i].x - 1 - (11 * remindTime) / WTIME;
            int px2 = point[i].x + 1 + (11 * remindTime) / WTIME;
            int py1 = point[i].y - 1 - (11 * remindTime) / WTIME;
            int py2 = point[i].y + 1 + (11 * remindTime) / WTIME;

            // The four calls draw the top, bottom, left and right edges as one-pixel lines.
            scnUI._DrawSquare(px1, py1, 0, 0, px2 - px1, 1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py2, 0, 0, px2 - px1, 1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py1, 0, 0, 1, py2 - py1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px2, py1, 0, 0, 1, py2 - py1, SystemData.White, AlphaBlend.Normal);
          }
          if (point[i].type == PointMessageType.Research)
          {
            // The box shrinks steadily as time counts down; at time 20 the extra half-extent is 11
            // * 20 / 40 = 5.
            int remindTime = point[i].time;
            int px1 = point[i].x - 1 - (11 * remindTime) / RTIME;
            int px2 = point[i].x + 1 + (11 * remindTime) / RTIME;
            int py1 = point[i].y - 1 - (11 * remindTime) / RTIME;
            int py2 = point[i].y + 1 + (11 * remindTime) / RTIME;

            scnUI._DrawSquare(px1, py1, 0, 0, px2 - px1, 1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py2, 0, 0, px2 - px1, 1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py1, 0, 0, 1, py2 - py1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px2, py1, 0, 0, 1, py2 - py1, SystemData.White, AlphaBlend.Normal);
          }
          if (point[i].type == PointMessageType.Move)
          {
            // At time 10 the extra half-extent is 7 * 10 / 10 = 7, shrinking to 0 as time runs
            // out.
            int remindTime = point[i].time;
            int px1 = point[i].x - 1 - 7 * remindTime / MTIME;
            int px2 = point[i].x + 1 + 7 * remindTime / MTIME;
            int py1 = point[i].y - 1 - 7 * remindTime / MTIME;
            int py2 = point[i].y + 1 + 7 * remindTime / MTIME;

            scnUI._DrawSquare(px1, py1, 0, 0, px2 - px1, 1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py2, 0, 0, px2 - px1, 1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py1, 0, 0, 1, py2 - py1, SystemData.White, AlphaBlend.Normal);
            scnUI._DrawSquare(px2, py1, 0, 0, 1, py2 - py1, SystemData.White, AlphaBlend.Normal);
          }
          if (point[i].type == PointMessageType.Flare)
          {
            // time % 30 makes the box shrink again in every 30-tick cycle; at time 45 the
            // remainder is 15, so the extra half-extent is 11 * 15 / 30 = 5.
            int remindTime = point[i].time % FTIME;
            int px1 = point[i].x - 1 - 11 * remindTime / FTIME;
            int px2 = point[i].x + 1 + 11 * remindTime / FTIME;
            int py1 = point[i].y - 1 - 11 * remindTime / FTIME;
            int py2 = point[i].y + 1 + 11 * remindTime / FTIME;

            scnUI._DrawSquare(px1, py1, 0, 0, px2 - px1, 1, point[i].color, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py2, 0, 0, px2 - px1, 1, point[i].color, AlphaBlend.Normal);
            scnUI._DrawSquare(px1, py1, 0, 0, 1, py2 - py1, point[i].color, AlphaBlend.Normal);
            scnUI._DrawSquare(px2, py1, 0, 0, 1, py2 - py1, point[i].color, AlphaBlend.Normal);
          }
        }
      }
    }
  }
}
