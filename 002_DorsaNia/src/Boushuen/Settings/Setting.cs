/*
 * Provides a NumberFormatInfo whose decimal separator is ".", for parsing and formatting numbers
 * independent of the current culture.
 */
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Runtime;
using System.Globalization;

namespace DorsaNia
{
    public class Setting
    {
        public static NumberFormatInfo NFI { get; private set; }

        static Setting()
        {
            NFI = new NumberFormatInfo();
            NFI.NumberDecimalSeparator = ".";
        }
    }



}
