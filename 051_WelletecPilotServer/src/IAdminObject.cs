/*
 * Contract for the server admin async API plus opening a database by name.
 */
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    public interface IAdminObject : IServerAdminAsyncApi
    {
        void OpenDatabase(string name);
    }
}
