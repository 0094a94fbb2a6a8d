/*
 * Type filter over the "File" and "Project_folder" type names, which TypeFilterBase matches. It
 * can be built either from a context or directly from a repository.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public class PilotStorageTypeFilter : TypeFilterBase
    {
        protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
        {
            "File", "Project_folder"
        };

        public PilotStorageTypeFilter(IContext context) : base(context)
        {
        }

        public PilotStorageTypeFilter(IProjectionsRepository repository) : base(repository)
        {
        }
    }
}
