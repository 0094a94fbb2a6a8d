using System;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The main window's connection panel as the connection view controller drives it: state,
    /// texts and the last error, and the reactions it asks for (credentials again, offline mode,
    /// the update check, licence and access messages).
    /// </summary>
    public interface IConnectionView
    {
        ClientConnectionState ClientConnectionState { get; set; }
        string ConnectionStateText { get; set; }
        string ConnectionErrorText { get; set; }
        string ServerUrlText { get; set; }
        string LicenseErrorText { get; set; }
        Exception Error { get; set; }

        void RequestAuth();
        void ForceOfflineMode();
        void NotifyOffline(Exception error);
        void OnAccessDeniedException(string message);
        void CheatedLicense();
        void CheckClientIsUpToDate();
        void HideUpdatePanel();
    }
}
