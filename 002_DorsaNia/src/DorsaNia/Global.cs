/*
 * Holds compile-time constants for the application's version strings, a trial-build label and a
 * numeric version ID.
 */
using System;
using System.Windows.Forms;

namespace DorsaNia
{
    class Global
    {
        public const string Version = "1.0 rev2010 Ver 07/09 18:00";
        ///// < 動作試験版の時に表示するメッセージ >
        ///// 表示しないときはnullを代入
        public const string TrialVersion = "動作試験版(07/09版)";

        public const string BalanceVersion = "rev2010 Ver 07/09 18:00";

        private const int versionID = 2;//サブバージョン番号 0090 は1000 90は1090 
        /// <summary>
        /// With versionID set to 2, this evaluates to 1002 at compile time.
        /// </summary>
        public const int VersionID = 1000 + (versionID);
    }
}
