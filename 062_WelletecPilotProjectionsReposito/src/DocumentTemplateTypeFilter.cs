/*
 * Matches only the ids of the two listed type names. TypeFilterBase resolves them against
 * repository metadata on first use, and a name missing from the metadata is skipped and matches
 * nothing.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class DocumentTemplateTypeFilter : TypeFilterBase
    {
        public override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Document_template_89B9E233-A6F9-4B9C-B970-55B3B3A77CED",
            "Document_template_folder_793D0CE8-65E6-484E-AAF9-7E095AF9DBD2"
        };

        public DocumentTemplateTypeFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
        }
    }
}
