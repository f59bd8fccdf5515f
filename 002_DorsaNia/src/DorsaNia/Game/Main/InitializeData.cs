/*
 * Holds the setup data gathered before a match: the map size and random seed, the per-civilization
 * caps on units, buildings, resources, actions and events, and the loaded definitions. Each
 * civilization slot carries unit, building and bullet kinds plus technology data and a button
 * event manager. Every kind pairs a data XmlDocument with a string-keyed texture dictionary and an
 * animation document. Resource kinds are held once, outside the civilizations. The class has no
 * logic of its own.
 */
using System.Collections.Generic;
using System.Xml;
using umw;

namespace DorsaNia.Game.Main
{
  internal class InitializeData
  {
    public GameSetting.MapSize MapSize = GameSetting.MapSize.Least; // 全体のマップの大きさ。

    public int MapRandomSeed = 0; // マップのランダムな表現に使われる。乱数のシード。

    public int UnitMax = 50; // 一つの文明が使えるユニットの数の最大数
    public int BuildingMax = 50;
    public int ResourceMax = 50;
    public int ActionMax = 10; // 同時処理中のアクションの数の最大数。
    public int EventMax = 200; // 同時に出れるイベント数の最大数

    /// <summary>
    /// Fixed at eight slots; each stays null until it is assigned.
    /// </summary>
    public Civilization[] Civilizations = new Civilization[8];

    public ResourceKind[] ResourceKinds;

    public class Civilization
    {
      public UnitKind[] UnitKinds;
      public XmlDocument UnitCategory;

      public BuildingKind[] BuildingKinds;
      public XmlDocument BuildingCategory;

      public BulletKind[] BulletKinds;
      public XmlDocument BulletCategory;

      public Technology[] Technologys;
      public XmlDocument TecData;
      public Code TStatusData;

      public ButtonEventManager mBEM;

      public class UnitKind
      {
        public XmlDocument UnitData;

        public Dictionary<string, Texture> Textures;
        public XmlDocument UnitAnimation;
      }

      public class BuildingKind
      {
        public XmlDocument BuildingData;

        public Dictionary<string, Texture> Textures;
        public XmlDocument BuildingAnimation;
      }
    }

    public class BulletKind
    {
      public XmlDocument BulletData;

      public Dictionary<string, Texture> Textures;
      public XmlDocument BulletAnimation;
    }

    public class ResourceKind
    {
      public XmlDocument ResourceData;

      public Dictionary<string, Texture> Textures;
      public XmlDocument ResourceAnimation;
    }
  }
}
