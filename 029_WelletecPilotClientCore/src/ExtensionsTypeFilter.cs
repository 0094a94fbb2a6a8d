/*
 * Type filter for extension types: it supplies the two type names that TypeFilterBase matches
 * against and hands the context to the base.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public class ExtensionsTypeFilter : TypeFilterBase
    {
        protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "Extension",
            "Extension_folder"
        };

        public ExtensionsTypeFilter(IContext context)
            : base(context)
        {
        }
    }
}
