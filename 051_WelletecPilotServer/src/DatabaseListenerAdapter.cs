/*
 * Forwards database events to the admin notification service. A content change becomes a
 * DatabaseChangeset that carries only the database name, and indexing progress passes through
 * unchanged with its percent value.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Класс адаптер, оповещает подключенных администраторов об обмене в базах данных
    /// </summary>
    class DatabaseListenerAdapter : IDatabaseListener
    {
        private readonly IAdminNotificationService _adminNotificationService;

        public DatabaseListenerAdapter(IAdminNotificationService adminNotificationService)
        {
            _adminNotificationService = adminNotificationService;
        }

        public void NotifyChanged(string databaseName)
        {
            // The changeset is built from the database name alone, and no other detail of the
            // change is passed on.
            _adminNotificationService.NotifyChangeset(new DatabaseChangeset(databaseName));
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
            _adminNotificationService.NotifyIndexingStateChanged(databaseName, percent);
        }
    }
}
