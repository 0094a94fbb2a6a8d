/*
 * The constructor only checks that the authentication object is not null, throwing
 * ArgumentNullException otherwise; asynchronous disposal returns an already completed task.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{

    internal class UserActionJournalApi : IUserActionJournalApi
    {
        public UserActionJournalApi(IDatabaseManager databaseManager, IAuthenticationObject auth)
        {
            if (auth == null)
            {
                throw new ArgumentNullException(nameof(auth));
            }
        }

        public ValueTask DisposeAsync()
        {
            return ValueTask.CompletedTask;
        }
    }
}
