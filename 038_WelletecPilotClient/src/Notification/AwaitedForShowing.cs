/*
 * Wraps a path of Guids whose first element is the target. Equality and hashing use only that
 * target, so hash-based collections treat two entries for the same target as duplicates even when
 * their paths differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Notification
{
    class AwaitedForShowing
    {
        private readonly Guid _targetId;
        private readonly IEnumerable<Guid> _pathToTarget;

        public AwaitedForShowing(List<Guid> pathToItem)
        {
            // The first element is the target, so an empty list makes First() throw
            // InvalidOperationException.
            _targetId = pathToItem.First();
            _pathToTarget = pathToItem;
        }

        public Guid TargetId => _targetId;

        public IEnumerable<Guid> PathToTarget => _pathToTarget;

        public override bool Equals(object obj)
        {
            var @base = obj as AwaitedForShowing;
            if (@base == null)
            {
                return false;
            }

            // Paths are ignored here, which keeps Equals consistent with GetHashCode below.
            return @base.TargetId == _targetId;
        }

        public override int GetHashCode()
        {
            return _targetId.GetHashCode();
        }
    }
}
