/*
 * Download callbacks with three overloads: no argument, a percentage, or an exception.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    internal interface IDownloadUpdatePackCallback
    {
        void ReceiveDownload();

        void ReceiveDownload(int percentage);

        void ReceiveDownload(Exception e);
    }
}
