/*
 * Reports whether an XDocument can be constructed: false when the construction throws, true
 * otherwise.
 */
using System.Xml.Linq;

namespace DorsaNia
{
    class CheckDotNetFramework40
    {
        static public bool IsInstalled()
        {
            // .Net Framework 4.0 のクラスが定義されているか確認する
            try
            {
                XDocument docFreeWriter = new XDocument();
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
