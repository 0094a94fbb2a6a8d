using System;
using System.Collections.Concurrent;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Remembers the parent of each object seen and tells whether it changed since the last time.
    /// </summary>
    public class ParentPropertyChangeHandler
    {
        private readonly ConcurrentDictionary<Guid, Guid> _parents = new ConcurrentDictionary<Guid, Guid>();

        /// <summary>
        /// True once the object's parent has been recorded.
        /// </summary>
        public bool IsUpdated(Guid objectId)
        {
            return _parents.ContainsKey(objectId);
        }

        /// <summary>
        /// Records the object's parent. isInitial is true when the object is seen for the first time;
        /// the result is true when the parent differs from the one recorded before.
        /// </summary>
        public bool IsCalcParentIdUpdated(INObject obj, out bool isInitial)
        {
            isInitial = !_parents.TryGetValue(obj.Id, out var previous);
            _parents[obj.Id] = obj.ParentId;
            return isInitial || previous != obj.ParentId;
        }
    }
}
