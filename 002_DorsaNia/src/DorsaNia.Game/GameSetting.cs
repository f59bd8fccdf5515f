/*
 * Holds fixed tuning constants, a few static settings with their defaults, and per-player colour
 * tables indexed by player numbers 0 to 7. The static constructor sets the defaults once. Reset
 * restores WorkSpeed, CreatingUnitSpeed, MAXPOP, EnableUnique and BulletColorTime to those
 * defaults, but leaves MAXLINE, nfi and the colour tables untouched.
 */
using System.Globalization;

namespace DorsaNia.Game
{
	public class GameSetting
	{
		public enum MapSize
		{
			Least = 120,
			Less = 140,
			Normal = 160,
			Bigger = 200,
			Biggest = 240,
			Unknown = 0
		}

		public enum MapType
		{
			MayoinoMori,
			MayoinoMori_Aki,
			Chikurin,
			Kohan,
			Yama,
			Tenkai,
			Akuukan,
			Town
		}

		public const int PlayerMax = 8;

		public const int IconSize = 40;

		/// <summary>
		/// IconBoxMax equals IconBoxRowCount times IconBoxColumnCount: 5 * 4 = 20.
		/// </summary>
		public const int IconBoxRowCount = 5;

		public const int IconBoxColumnCount = 4;

		public const int IconBoxMax = 20;

		public const int MapTipSizeX = 64;

		/// <summary>
		/// Each half size is exactly half the matching tip size: 64/2 = 32 and 32/2 = 16.
		/// </summary>
		public const int MapTipHalfSizeX = 32;

		public const int MapTipSizeY = 32;

		public const int MapTipHalfSizeY = 16;

		public const int UnitArraySize = 19;

		public const int DrawScaleY = 1600;

		/// <summary>
		/// Drawing priorities stack in order: the map at 0, ground layers 17 to 21, field objects
		/// from offset 22, sky bullets at 1277, then life bars at 1280.
		/// </summary>
		public const int MapDrawingPriority = 0;

		public const int OverMapGroundDrawingPriority = 17;

		public const int ShadowDrawingPriority = 18;

		public const int ObjectGroundDrawingPriority = 19;

		public const int BulletGroundDrawingPriority = 20;

		public const int FrameDrawingPriority = 21;

		public const int FieldDrawingPriorityOffset = 22;

		public const int BulletSkyDrawingPriority = 1277;

		public const int LifeBarPriority = 1280;

		public const int BattleUIDrawingPriority = 0;

		public const float MapTipSizeInMap = 32f;

		public const float MapTipHalfSizeInMap = 16f;

		public const int SelectUnitMax = 40;

		public const int MakeUnitqueMax = 15;

		public const int StationUnitMax = 40;

		public const int CombatRange = 13;

		public const int CoverRange = 80;

		public const int WarningRange = 256;

		public const float GetRange = 8f;

		public const float BuildRange = 16f;

		public const int PlusSight = 2;

		public const int DieSight = 3;

		public const int StopRepairTime = 10;

		public const int StationRange = 16;

		public const int Rcount = 4;

		public const int FPS = 30;

		public const int Complete = 100;

		public static int MAXPOP;

		internal static int WorkSpeed;

		internal static int CreatingUnitSpeed;

		internal static int BulletColorTime;

		public static int MAXLINE;

		public static bool EnableUnique;

		public static NumberFormatInfo nfi;

		public static umw.Color[] PlayerColors;

		/// <summary>
		/// Both tables have PlayerMax (8) entries. The cursor's hover box draws player names in
		/// PlayerLightColors.
		/// </summary>
		public static umw.Color[] PlayerLightColors;

		static GameSetting()
		{
			GameSetting.MAXPOP = 200;
			GameSetting.WorkSpeed = 1;
			GameSetting.CreatingUnitSpeed = 1;
			GameSetting.BulletColorTime = 2;
			GameSetting.MAXLINE = 10;
			GameSetting.EnableUnique = true;
			GameSetting.nfi = new NumberFormatInfo();
			GameSetting.PlayerColors = new umw.Color[8];
			GameSetting.PlayerLightColors = new umw.Color[8];
			// Fixes the decimal separator to "." for any number formatting or parsing done with
			// nfi.
			GameSetting.nfi.NumberDecimalSeparator = ".";
			GameSetting.PlayerColors[0] = umw.Color.Blue;
			GameSetting.PlayerColors[1] = umw.Color.Red;
			GameSetting.PlayerColors[2] = umw.Color.Yellow;
			GameSetting.PlayerColors[3] = new umw.Color(0f, 1f, 0f, 1f);
			GameSetting.PlayerColors[4] = new umw.Color(1f, 0f, 1f, 1f);
			GameSetting.PlayerColors[5] = new umw.Color(1f, 0.5f, 0f, 1f);
			GameSetting.PlayerColors[6] = new umw.Color(0f, 1f, 1f, 1f);
			GameSetting.PlayerColors[7] = new umw.Color(0.6f, 0.6f, 0.6f, 1f);
			GameSetting.PlayerLightColors[0] = new umw.Color(0.7f, 0.7f, 1f, 1f);
			GameSetting.PlayerLightColors[1] = new umw.Color(1f, 0.5f, 0.5f, 1f);
			GameSetting.PlayerLightColors[2] = new umw.Color(1f, 1f, 0.5f, 1f);
			GameSetting.PlayerLightColors[3] = new umw.Color(0.5f, 1f, 0.5f, 1f);
			GameSetting.PlayerLightColors[4] = new umw.Color(1f, 0.7f, 1f, 1f);
			GameSetting.PlayerLightColors[5] = new umw.Color(1f, 0.9f, 0.5f, 1f);
			GameSetting.PlayerLightColors[6] = new umw.Color(0.5f, 1f, 1f, 1f);
			GameSetting.PlayerLightColors[7] = new umw.Color(0.9f, 0.9f, 0.9f, 1f);
		}

		public static void Reset()
		{
			GameSetting.WorkSpeed = 1;
			GameSetting.CreatingUnitSpeed = 1;
			GameSetting.MAXPOP = 200;
			GameSetting.EnableUnique = true;
			GameSetting.BulletColorTime = 2;
		}
	}
}
