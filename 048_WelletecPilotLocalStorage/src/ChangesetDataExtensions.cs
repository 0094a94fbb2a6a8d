using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public static class ChangesetDataExtensions
    {
        /// <summary>
        /// Ids of the files the changeset adds (in any snapshot of a new object state and not in
        /// the old one), each once.
        /// </summary>
        public static IEnumerable<Guid> GetChangedFiles(this INChangesetData changeset)
        {
            return changeset.Changes.SelectMany(change => change.GetChangedFiles()).Select(file => file.Id).Distinct();
        }
    }
}
