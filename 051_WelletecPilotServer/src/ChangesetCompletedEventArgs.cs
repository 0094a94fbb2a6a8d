/*
 * Event arguments carrying one completed changeset, set once in the constructor and read-only
 * afterwards.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class ChangesetCompletedEventArgs : EventArgs
    {
        public INChangeset Changeset { get; }

        public ChangesetCompletedEventArgs(INChangeset changeset)
        {
            Changeset = changeset;
        }
    }
}
