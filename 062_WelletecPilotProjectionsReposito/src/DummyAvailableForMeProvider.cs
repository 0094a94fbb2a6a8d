/*
 * A do-nothing IAvailableForMeProvider: both id lists read as empty, adds report false and store
 * nothing, removal ignores its input, and neither change event is raised because nothing here
 * invokes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class DummyAvailableForMeProvider : IAvailableForMeProvider
    {
        public IEnumerable<Guid> GetObjectsIds()
        {
            return Enumerable.Empty<Guid>();
        }

        public bool AddObjectId(Guid id)
        {
            return false;
        }

        public void RemoveObjectIds(IReadOnlyList<Guid> ids)
        {
        }

        public event EventHandler ObjectsIdsChanged;

        public IEnumerable<Guid> GetProjectItemsIds()
        {
            return Enumerable.Empty<Guid>();
        }

        public bool AddProjectItemId(Guid id)
        {
            return false;
        }

        public event EventHandler ProjectItemsIdsChanged;
    }
}
