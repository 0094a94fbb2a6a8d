/*
 * Adds removal of client registrations, for a whole database or for one login.
 */
namespace Welletec.Pilot.Server.Core
{
    public interface INotificationServiceRegistry : INotificationService
    {
        void UnregisterClients(string database);
        void UnregisterClientByLogin(string databaseName, string login);
    }
}
