/*
 * Client-side updater contract: start a client update from a package, restart a client, or unzip a
 * package; implementers are disposable.
 */
using System;

namespace Welletec.Pilot.Updater.Interface
{
    public interface IClientUpdater : IDisposable
    {
        void StartUpdateClient(int attachedApplicationId, string userLogin, string appPath, string packagePath);

        void RestartClient(int attachedApplicationId, string userLogin, string appPath);

        string UnzipPackage(string zipPath, string searchTag, string environment);
    }
}
