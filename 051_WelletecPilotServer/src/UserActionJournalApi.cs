/*
 * Implements the journal API contract by rejecting a null auth object. Disposing it completes at
 * once.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    internal class UserActionJournalApi : IUserActionJournalApi
    {
        public UserActionJournalApi(IDatabaseManager databaseManager, IAuthenticationObject auth)
        {
            if (auth == null) throw new ArgumentNullException(nameof(auth));
        }

        public ValueTask DisposeAsync()
        {
            return new ValueTask();
        }
    }
}
