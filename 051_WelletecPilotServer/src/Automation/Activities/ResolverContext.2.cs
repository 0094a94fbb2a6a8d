/*
 * Bundles the change, the initiating person and the changeset identity that path resolution and
 * message formatting work from; all three are required at construction.
 */
using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class ResolverContext
    {
        public INChange Change { get; }
        public INPerson InitiatingPerson { get; }
        public Guid ChangesetIdentity { get; }

        public ResolverContext(INChange change, INPerson initiatingPerson, Guid changesetIdentity)
        {
            Change = change ?? throw new ArgumentNullException(nameof(change));
            InitiatingPerson = initiatingPerson ?? throw new ArgumentNullException(nameof(initiatingPerson));
            // An empty identity fails with ArgumentNullException, the same exception as the null
            // references.
            if (changesetIdentity == Guid.Empty)
                throw new ArgumentNullException(nameof(changesetIdentity));
            ChangesetIdentity = changesetIdentity;
        }
    }
}
