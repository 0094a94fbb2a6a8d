/*
 * Scans every type in the repository instead of a name list, accepting types named File or
 * Project_folder plus any marked visible on storage. The base class caches the resulting ids until
 * the cache is cleared.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class PilotStorageTypeFilter : TypeFilterBaseBase
    {
        public PilotStorageTypeFilter(IContext context, IContextThreadDispatcher dispatcher) : base(context, dispatcher)
        {
        }

        public PilotStorageTypeFilter(IProjectionsRepository repository, IContextThreadDispatcher dispatcher) : base(repository, dispatcher)
        {
        }

        protected override IEnumerable<INType> GetTypes(IProjectionsRepository repository)
        {
            foreach (var type in repository.GetTypes().Values)
            {
                if (type.Name == "File" || type.Name == "Project_folder" || type.IsVisibleOnStorage)
                    yield return type;
            }
        }
    }
}
