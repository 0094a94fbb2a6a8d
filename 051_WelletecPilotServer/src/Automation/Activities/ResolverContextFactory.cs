/*
 * Builds resolver contexts for arbitrary objects, reusing one person and changeset identity for
 * every object it is given.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class ResolverContextFactory : IContextFactory<ResolverContext>
    {
        private readonly INPerson _person;
        private readonly Guid _changesetIdentity;

        public ResolverContextFactory(INPerson person, Guid changesetIdentity)
        {
            _person = person;
            _changesetIdentity = changesetIdentity;
        }

        public ResolverContext GetContext(INObject obj)
        {
            // Null is passed as the previous state, so the change is built from the object alone.
            // A null person or default identity is accepted here but makes the ResolverContext
            // constructor throw.
            var change = DChange.NChange(null, obj);
            return new ResolverContext(change, _person, _changesetIdentity);
        }
    }
}
