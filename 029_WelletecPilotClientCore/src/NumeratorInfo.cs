/*
 * Parses a numerator declaration text into NumeratorInfo entries, one for each non-blank line. A
 * line with two comma-separated parts gives a display name and a configuration; any other line
 * keeps only its first part as the configuration.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ClientCore
{
    public class NumeratorInfo
    {
        public NumeratorInfo(string displayName, string innerConfiguration)
        {
            DisplayName = displayName;
            Configuration = innerConfiguration;
        }

        public string DisplayName { get; }
        public string Configuration { get; }

        public override string ToString()
        {
            // For DisplayName "A" and Configuration "B" this returns "A-B"; an empty name gives
            // "-B".
            return DisplayName + "-" + Configuration;
        }
    }

    public static class NumeratorDeclaration
    {
        public static IEnumerable<NumeratorInfo> Parse(string configuration)
        {
            var result = new List<NumeratorInfo>();
            // In "\r\n" text, splitting on '\r' leaves a leading '\n' on each later line, and Trim
            // removes it. A null configuration throws NullReferenceException here.
            var splitted = configuration.Split('\r');
            foreach (var number in splitted)
            {
                var trimmedNumber = number.Trim();
                if (string.IsNullOrEmpty(trimmedNumber))
                    continue;
                var splittedNumber = trimmedNumber.Split(',');
                var displayName = string.Empty;
                // For example, "A,B" gives DisplayName "A" and Configuration "B", and "B" gives an
                // empty DisplayName. "A,B,C" keeps only "A", as the Configuration.
                if (splittedNumber.Length == 2)
                {
                    displayName = splittedNumber[0].TrimQuotes().Trim();
                    var innerNumber = splittedNumber[1].TrimQuotes().Trim();
                    result.Add(new NumeratorInfo(displayName, innerNumber));
                }
                else
                    result.Add(new NumeratorInfo(string.Empty, splittedNumber[0].TrimQuotes().Trim()));

            }
            return result;
        }
    }
}
