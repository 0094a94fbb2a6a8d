/*
 * Declares the update manager contract: the recent version arrives as XML text or as an Exception,
 * and a download can target a given Version.
 */
using System;

namespace Welletec.Pilot.XpsViewer
{
    public interface IXpsViewerUpdateManager
    {
        void ReceiveRecentVersion(string xmlString);
        void ReceiveRecentVersion(Exception e);

        Version AvailableVersion { get; }

        void StartDownloadUpdate();
        void CheckIfClientIsUpToDate();

        void DownloadUpdate(Version availableVersion);
        bool CheckBetaChannel { get; set; }
    }
}
