/*
 * Wraps another events callback so that a changeset is passed on only when the given person may
 * view every changed object, as judged by an EventAccessChecker built from the object loader and
 * the database's object security.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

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
            // The task is not awaited, so the caller returns at once while the check runs, and any
            // failure is only logged inside NotifyChangeAsync.
            NotifyChangeAsync(ruleId, changeset);
        }

        private async Task NotifyChangeAsync(Guid ruleId, DChangesetData changeset)
        {
            try
            {
                await NotifyChangeCoreAsync(ruleId, changeset);
            }
            catch (Exception e)
            {
                // Catching here keeps an exception from the check or from the wrapped callback
                // from becoming an unobserved task fault.
                Logger.Error("SessionTimeout error", e);
            }
        }

        private async Task NotifyChangeCoreAsync(Guid ruleId, DChangesetData changeset)
        {
            if (await _accessChecker.CanViewAsync(changeset))
                _callback.NotifyChange(ruleId, changeset);
        }
    }
}
