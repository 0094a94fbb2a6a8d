/*
 * Pairs a change with the identity of the changeset it belongs to, which ChangeApplyCache uses to
 * tell applied changes from new ones.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public class ObjectChange
    {
        public ObjectChange(Guid identity, INChange change)
        {
            Identity = identity;
            Change = change;
        }

        public Guid Identity { get; }
        public INChange Change { get; }
    }
}
