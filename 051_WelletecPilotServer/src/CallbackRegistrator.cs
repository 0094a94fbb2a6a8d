/*
 * Wraps an existing changeset processor and forwards its change calls and database change results
 * to it unchanged, while tying a server callback to one authenticated person. RegisterAsync must
 * run before callbacks can reach that person. Dispose removes the registration under the same
 * database name and person id.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class CallbackRegistrator : IChangesetProcessor, IDatabaseChangeResultListener, IDisposable
    {
        private readonly IPersonNotifierRegistry _notifier;
        private readonly IAuthenticationObject _auth;
        private readonly IServerCallback _callback;
        private readonly IChangesetProcessor _processor;

        public CallbackRegistrator(IPersonNotifierRegistry notifier, IAuthenticationObject auth, IServerCallback callback, IChangesetProcessor processor)
        {
            _notifier = notifier;
            _auth = auth;
            _callback = callback;
            _processor = processor;
        }

        public async System.Threading.Tasks.Task RegisterAsync()
        {
            // The registration key is the database name plus the person id, both read from the
            // authentication object at call time.
            await _notifier.RegisterCallbackAsync(_auth.DatabaseName, _auth.Person.Id, _callback);
        }

        public void Dispose()
        {
            // Uses the same key and callback as RegisterAsync; the returned task is not awaited,
            // since Dispose is synchronous.
            _notifier.UnregisterCallbackAsync(_auth.DatabaseName, _auth.Person.Id, _callback);
        }

        public void OnDatabaseChangeResult(DatabaseAnswer<DatabaseChangeResult> result, DChangesetData changeset)
        {
            _processor.OnDatabaseChangeResult(result, changeset);
        }

        public System.Threading.Tasks.Task ChangeAsync(DChangesetData changesetData)
        {
            return _processor.ChangeAsync(changesetData);
        }

        public System.Threading.Tasks.Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, string address, IUserActionLogger journal)
        {
            return _processor.ChangeAsync(changesetData, address, journal);
        }
    }
}
