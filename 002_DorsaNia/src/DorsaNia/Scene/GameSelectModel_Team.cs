/*
 * Keeps the team choices for the player slots consistent with TeamMax, and checks whether every
 * player has been placed on one fixed team.
 */
using System;

namespace DorsaNia.Scene
{
    partial class GameSelectModel
    {
        /// <summary>
        /// PlayerMax/TeamMaxの変更後、範囲外になったチームを未定(ランダム／レート)に戻す。
        /// </summary>
        private static void AssignTeam()
        {
            // All 8 slots are checked, not only those below PlayerMax. A slot already set to
            // TeamRandom or TeamRate is left unchanged.
            for (int i = 0; i < 8; ++i)
            {
                if (PlayerTeam[i] == TeamRandom || PlayerTeam[i] == TeamRate) continue;
                if (PlayerTeam[i] >= TeamMax)
                {
                    PlayerTeam[i] = IsAutoMatching ? TeamRate : TeamRandom;
                }
            }
        }

        /// <summary>
        /// 全プレイヤーが同じチームに決まっているか。
        /// </summary>
        public static bool AreAllPlayerTeamSame()
        {
            int team = PlayerTeam[0];
            // If player 0's team is still undecided, the answer is false. With PlayerMax 1, a
            // fixed team for player 0 gives true.
            if (team == TeamRandom || team == TeamRate) return false;
            for (int i = 1; i < PlayerMax; ++i)
            {
                if (PlayerTeam[i] != team) return false;
            }
            return true;
        }
    }
}
