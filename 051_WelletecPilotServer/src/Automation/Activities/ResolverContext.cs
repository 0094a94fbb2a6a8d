/*
 * Carries the change, the person who started it and the changeset identity that keyword and
 * recipient paths are resolved against.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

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
            // A default Guid counts as missing and is rejected with the same exception type as the
            // null arguments, so every context carries a real changeset identity.
            ChangesetIdentity = changesetIdentity != default(Guid) ? changesetIdentity : throw new ArgumentNullException(nameof(changesetIdentity));
        }
    }
}
