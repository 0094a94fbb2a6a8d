/*
 * Matches the document template and template folder types, comparing the type names in full,
 * suffixes included.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.TypeFilters
{
    public class DocumentTemplateTypeFilter : TypeFilterBase
    {
        protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Document_template_89B9E233-A6F9-4B9C-B970-55B3B3A77CED",
            "Document_template_folder_793D0CE8-65E6-484E-AAF9-7E095AF9DBD2"
        };

        public DocumentTemplateTypeFilter(IContext context) : base(context)
        {
        }
    }
}
