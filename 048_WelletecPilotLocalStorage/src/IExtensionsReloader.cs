/*
 * Single-method contract that reloads extensions from the server API and the local storage.
 */
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    public interface IExtensionsReloader
    {
        void Reload(IServerApi api, ILocalStorage localStorage);
    }
}
