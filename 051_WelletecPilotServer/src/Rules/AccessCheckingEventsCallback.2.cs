/*
 * Wraps another events callback so that a change notification is forwarded only when one person is
 * allowed to view the changeset. The constructor builds an EventAccessChecker from the object
 * loader, the person and the database's object security. NotifyChange starts the check without
 * awaiting it and returns at once, and any exception from the check or the forward is logged
 * rather than rethrown.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.Server.Rules
{
    internal class AccessCheckingEventsCallback : IEventsCallback
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AccessCheckingEventsCallback));

        private readonly IEventsCallback _callback;
        private readonly EventAccessChecker _accessChecker;

        public AccessCheckingEventsCallback(IEventsCallback callback, IObjectLoader objectLoader, DPerson person, IDatabase database)
        {
            _accessChecker = new EventAccessChecker(objectLoader, person, database.ObjectSecurity);
            _callback = callback;
        }

        public void NotifyChange(Guid ruleId, DChangesetData changeset)
        {
            // Discarding the task keeps the caller from blocking, and the caller cannot see
            // failures, so NotifyChangeAsync catches them.
            _ = NotifyChangeAsync(ruleId, changeset);
        }

        private async Task NotifyChangeAsync(Guid ruleId, DChangesetData changeset)
        {
            try
            {
                await NotifyChangeCoreAsync(ruleId, changeset);
            }
            catch (Exception ex)
            {
                Logger.Error("SessionTimeout error", ex);
            }
        }

        private async Task NotifyChangeCoreAsync(Guid ruleId, DChangesetData changeset)
        {
            if (await _accessChecker.CanViewAsync(changeset))
            {
                // A denied changeset is dropped without any notice to the inner callback.
                _callback.NotifyChange(ruleId, changeset);
            }
        }
    }
}
