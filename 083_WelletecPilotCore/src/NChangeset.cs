using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Immutable changeset header with its own copy of the changed object ids.
    /// </summary>
    public class NChangeset : INChangeset
    {
        private readonly HashSet<Guid> _changed;

        public NChangeset(DChangeset source)
        {
            Id = source.Id;
            Identity = source.Identity;
            _changed = new HashSet<Guid>(source.Changed);
        }

        public long Id { get; }
        public Guid Identity { get; }
        public ICollection<Guid> Changed => new HashSet<Guid>(_changed);

        public DChangeset Dto => new DChangeset(Id, Identity, _changed);
    }
}
