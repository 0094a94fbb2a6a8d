using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Common.Utils
{
    /// <summary>
    /// Orders names character by character in the current culture, ignoring case; null sorts
    /// first.
    /// </summary>
    public class LexicographicStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
