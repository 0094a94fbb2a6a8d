/*
 * Contract for a pool of admin callbacks that also serves as the admin notification service; a
 * callback registers with or without a database name and can be unregistered.
 */
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    public interface IAdminCallbackPool : IAdminNotificationService
    {
        void RegisterCallback(IServerAdminCallback callback);
        void RegisterCallback(string databaseName, IServerAdminCallback callback);
        void UnregisterCallback(IServerAdminCallback callback);
    }
}
