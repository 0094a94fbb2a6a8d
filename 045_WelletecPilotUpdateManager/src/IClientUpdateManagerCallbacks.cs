/*
 * Channel through which the API reports back to the manager.
 */
using System;

namespace Welletec.Pilot.UpdateManager
{
    /// <summary>
    /// интерфейс - callback, т.е. для посылки сообщений менеджеру обновлений
    /// </summary>
    public interface IClientUpdateManagerCallbacks
    {
        void ReceiveDownload();

        /// <summary>
        /// The three overloads share one name and differ by argument: completion, progress
        /// percentage, or failure.
        /// </summary>
        void ReceiveDownload(int percentage);

        void ReceiveDownload(Exception e);

        void ReceiveRecentVersion(Version recentVersion);

        void ReceiveRecentVersion(Exception e);

        string GetEnvironment();

        void UpdateUnavailable();

        void DownloadStarted();
    }

}
