/*
 * Wraps a changeset processor so that one person's server callback stays registered with the
 * notifier registry while the object lives, and passes every changeset call straight through to
 * the wrapped processor. Registration and removal are both keyed by the authenticated database
 * name and person id, so RegisterAsync must be called after construction, and Dispose pairs with
 * it to remove the same callback.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using IActionsLogger = Welletec.Pilot.Server.ActionsLogger.IUserActionLogger;

namespace Welletec.Pilot.Server
{
    internal class CallbackRegistrator : IChangesetProcessor, IDatabaseChangeResultListener, IDisposable
    {
        private readonly IPersonNotifierRegistry _notifier;
        private readonly IAuthenticationObject _auth;
        private readonly IServerCallback _callback;
        private readonly IChangesetProcessor _processor;

        public CallbackRegistrator(IPersonNotifierRegistry notifier, IAuthenticationObject auth, IServerCallback callback,
            IChangesetProcessor processor)
        {
            _notifier = notifier;
            _auth = auth;
            _callback = callback;
            _processor = processor;
        }

        public async Task RegisterAsync()
        {
            await _notifier.RegisterCallbackAsync(_auth.DatabaseName, _auth.Person.Id, _callback);
        }

        public void Dispose()
        {
            _notifier.UnregisterCallbackAsync(_auth.DatabaseName, _auth.Person.Id, _callback);
        }

        /// <summary>
        /// Results and both ChangeAsync overloads go to the wrapped processor unchanged; this class
        /// adds no handling of its own.
        /// </summary>
        public void OnDatabaseChangeResult(DatabaseAnswer<DatabaseChangeResult> result, DChangesetData changeset)
        {
            _processor.OnDatabaseChangeResult(result, changeset);
        }

        public Task ChangeAsync(DChangesetData changesetData)
        {
            return _processor.ChangeAsync(changesetData);
        }

        public Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, string address, IActionsLogger journal)
        {
            return _processor.ChangeAsync(changesetData, address, journal);
        }
    }
}
