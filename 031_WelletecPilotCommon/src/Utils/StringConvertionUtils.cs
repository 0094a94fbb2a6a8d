/*
 * Joins values into one string with a fixed delimiter, splits such strings back into parts, and
 * reads a GUID from a file's name.
 */
using System;
using System.IO;
using System.Text;

namespace Welletec.Pilot.Common.Utils
{
    public class StringConvertionUtils
    {
        private const string cStrangeDelimiter = "|||";

        public static string Objects2DelimitedString(params object[] toPrint)
        {
            var res = new StringBuilder();
            for (int i = 0; i < toPrint.Length; i++)
            {
                res.Append(toPrint[i]);
                // The delimiter goes only between items, so three values give "a|||b|||c" and an
                // empty array gives "".
                if (i != toPrint.Length - 1)
                {
                    res.Append(cStrangeDelimiter);
                }
            }
            return res.ToString();
        }

        public static string[] String2DelimitedStrings(string content)
        {
            return content.Split(new[] { cStrangeDelimiter }, StringSplitOptions.None);
        }

        public static Guid ParseGuid(FileInfo fi)
        {
            // The name includes any extension, and any parse failure leaves Guid.Empty as the
            // result.
            var res = Guid.Empty;
            try
            {
                res = Guid.Parse(fi.Name);
            }
            catch (Exception)
            {
            }
            return res;
        }
    }
}
