/*
 * Callbacks for download, upload, recent-version and test-server operations, each with an
 * Exception overload for failure; download and upload also report integer percentages.
 */
using System;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    public interface IUpdateManagerCallbacks
    {
        void ReceiveDownload();

        void ReceiveDownload(int percentage);

        void ReceiveDownload(Exception e);

        void ReceiveUpload(int percentage);

        void ReceiveUpload(Exception e);

        void ReceiveRecentVersion(string response);

        void ReceiveRecentVersion(Exception e);

        void ReceiveTestServer();

        void ReceiveTestServer(Exception e);
    }
}
