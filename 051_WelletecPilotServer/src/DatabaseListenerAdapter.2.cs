/*
 * Forwards database listener events to the admin notification service: a content change is wrapped
 * in a DatabaseChangeset for the named database, and indexing progress is passed on with its
 * percent value unchanged.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class DatabaseListenerAdapter : IDatabaseListener
    {
        private readonly IAdminNotificationService _adminCallbackPool;

        public DatabaseListenerAdapter(IAdminNotificationService adminCallbackPool)
        {
            _adminCallbackPool = adminCallbackPool;
        }

        public void NotifyChanged(string databaseName)
        {
            _adminCallbackPool.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
            _adminCallbackPool.NotifyIndexingStateChanged(databaseName, percent);
        }
    }
}
