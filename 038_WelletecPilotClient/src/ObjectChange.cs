/*
 * Pairs a changeset identifier with a single change; both properties are set once, in the
 * constructor.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    class ObjectChange
    {
        public Guid ChangesetId { get; private set; }
        public INChange Change { get; private set; }

        public ObjectChange(Guid changesetId, INChange change)
        {
            ChangesetId = changesetId;
            Change = change;
        }
    }
}
