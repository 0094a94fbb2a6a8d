/*
 * Indexes the given changes by the Id of their New object; two changes for the same id make
 * ToDictionary throw an ArgumentException.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class ProvideChanges : IProvideChanges
    {
        public ProvideChanges(IEnumerable<INChange> changes)
        {
            Changes = changes.ToDictionary(x => x.New.Id, x => x);
        }

        public IReadOnlyDictionary<System.Guid, INChange> Changes { get; }
    }
}
