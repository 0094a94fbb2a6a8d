/*
 * Operations against an update server, every one returning void; SetCallbacks registers the
 * IUpdateManagerCallbacks receiver, and SetProxySettings accepts ProxyParams for the connection.
 */
using System;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    public interface IUpdateServerApi
    {
        void CheckRecentVersion();

        void CheckTestUrl();

        void DownloadUpdate(Uri uri, string pathToSave);

        void SetCallbacks(IUpdateManagerCallbacks updateManager);

        void UploadUpdate(string updateFilePath, Version updateVersion);

        void SetProxySettings(ProxyParams proxyParams);
    }
}
