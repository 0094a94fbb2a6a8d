/*
 * Parses configuration text into numerator entries, one for each non-blank line split on carriage
 * returns.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Controls.Controls.Counters
{
    public static class NumeratorConfiguration
    {
        public static IEnumerable<NumeratorInfo> Parse(string configuration)
        {
            var result = new List<NumeratorInfo>();
            var lines = configuration.Split('\r');
            foreach (string line in lines)
            {
                // Trim also strips the '\n' left from CRLF line endings.
                string s = line.Trim();
                if (string.IsNullOrEmpty(s))
                    continue;
                string[] pair = s.Split(',');
                string type = String.Empty;
                string template = pair[0].TrimQuotes().Trim();
                // Only an exact pair sets the type: "a,b" gives type a and template b, while "a"
                // or "a,b,c" keeps an empty type with template a.
                if (pair.Length == 2)
                {
                    type = pair[0].TrimQuotes().Trim();
                    template = pair[1].TrimQuotes().Trim();
                }
                result.Add(new NumeratorInfo(type, template));
            }

            return result;
        }
    }
}
