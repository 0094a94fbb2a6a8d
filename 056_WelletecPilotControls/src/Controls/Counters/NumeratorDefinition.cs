/*
 * Turns multi-line configuration text into a list of display-name and configuration pairs. Parse
 * reads one entry per line and builds a NumeratorInfo for each line that is not blank.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Controls.Controls.Counters
{
    public class NumeratorInfo
    {
        public NumeratorInfo(string displayName, string innerConfiguration)
        {
            DisplayName = displayName;
            Configuration = innerConfiguration;
        }

        public string DisplayName { get; private set; }

        public string Configuration { get; private set; }

        public override string ToString()
        {
            // For example, name "Pump" and configuration "cfg1" give "Pump-cfg1".
            return $"{DisplayName}-{Configuration}";
        }
    }

    public static class NumeratorDeclaration
    {
        public static IEnumerable<NumeratorInfo> Parse(string configuration)
        {
            var listNumeratorInfos = new List<NumeratorInfo>();
            // Only '\r' separates entries, so with "\r\n" each later piece starts with '\n'; the
            // Trim below removes it.
            var serviceParams = configuration.Split('\r');
            foreach (var parameter in serviceParams)
            {
                var serviceParam = parameter.Trim();
                if (!string.IsNullOrEmpty(serviceParam))
                {
                    var items = serviceParam.Split(',');
                    var displayName = string.Empty;
                    // Default case: with one field, or three or more, the first field becomes the
                    // configuration and the name stays empty, so "a,b,c" keeps only "a".
                    var innerConfiguration = items[0].TrimQuotes().Trim();

                    if (items.Length == 2)
                    {
                        displayName = items[0].TrimQuotes().Trim();
                        innerConfiguration = items[1].TrimQuotes().Trim();
                    }

                    listNumeratorInfos.Add(new NumeratorInfo(displayName, innerConfiguration));
                }
            }

            return listNumeratorInfos;
        }
    }
}
