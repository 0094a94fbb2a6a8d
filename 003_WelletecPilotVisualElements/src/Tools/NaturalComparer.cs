using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Orders strings as people read them ("Unit 2" before "Unit 10"), by NaturalSortComparer's rule.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public static readonly NaturalComparer Instance = new NaturalComparer();

        public static int Compare(string a, string b)
        {
            return NaturalSortComparer.CompareNatural(a, b);
        }

        int IComparer<string>.Compare(string x, string y)
        {
            return Compare(x, y);
        }
    }
}
