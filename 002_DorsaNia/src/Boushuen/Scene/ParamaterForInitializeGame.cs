/*
 * Static holder for the settings handed to a game or replay scene: map type and size, per-player
 * teams, names and civilization folders, AI level, rule, time limit and random seeds. The static
 * constructor creates empty lists and zeroes the seeds, while GameLevel, Rule and LimitTime keep
 * their type defaults. Because every member is static, values carry over from one game to the next
 * unless overwritten.
 */
using System;
using System.Collections.Generic;

namespace DorsaNia
{
    class ParamaterForInitializeGame
    {
        // マップタイプ
        public static int MapType;

        // マップサイズ
        public static int MapSize;

        // プレイヤーチーム
        public static List<int> PlayerTeamList;

        // プレイヤー名
        public static List<string> PlayerNameList;

        // 選択文明
        public static List<String> Civ_DirectoryName;

        // ゲームのレベル
        public static AILevel GameLevel { get; set; }

        // ゲームのルール
        public static int Rule { get; set; }

        // ゲーム制限時間
        public static int LimitTime { get; set; }

        // ランダムシード
        public static int RandomSeed { get; set; }

        // マップランダム発生シード
        public static int MapRandomSeed { get; set; }

        // リプレイシーン、ゲームシーンは起動用
        static ParamaterForInitializeGame()
        {
            MapType = 0;
            MapSize = 0;
            PlayerTeamList = new List<int>();
            PlayerNameList = new List<string>();
            Civ_DirectoryName = new List<string>();
            RandomSeed = 0;
            MapRandomSeed = 0;
        }
    }
}
