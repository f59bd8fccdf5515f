/*
 * Keeps log lines in a static list in call order. The parameterless WriteLine adds an empty line,
 * and GetLog returns an array copy that later writes do not change.
 */
using System.Collections.Generic;

namespace DorsaNia
{
    /// <summary>
    /// 起動時の情報とエラーを溜めておくログ。異常終了時に error.txt へ書き出される
    /// </summary>
    static class ErrorLog
    {
        static List<string> log = new List<string>();

        public static void WriteLine(string text)
        {
            log.Add(text);
        }

        public static void WriteLine()
        {
            log.Add(string.Empty);
        }

        public static string[] GetLog()
        {
            return log.ToArray();
        }
    }
}
