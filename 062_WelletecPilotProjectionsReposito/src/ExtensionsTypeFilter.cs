/*
 * Matches only the ids of the four listed extension type names. TypeFilterBase resolves them from
 * repository metadata when first needed, and names absent from the metadata are skipped.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ExtensionsTypeFilter : TypeFilterBase
    {
        public override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Extension",
            "$PilotServerExtension",
            "WebExtension",
            "Extension_folder"
        };

        public ExtensionsTypeFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
        }
    }
}
