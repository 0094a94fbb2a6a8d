/*
 * Maps one legacy attribute name, as found in imported XML, to the current system attribute name.
 * ImportTypesHelper applies this map before it looks up the attribute.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.ProjectImport
{
    class OldSystemAttributes
    {
        public static Dictionary<string, string> OldAttrs = new Dictionary<string, string>
        {
            {
                "Title 4C281306-E329-423A-AF45-7B39EC30273F",
                "$Title"
            }
        };
    }
}
