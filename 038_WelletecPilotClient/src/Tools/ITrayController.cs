using System;
using System.Windows.Input;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tools
{
    /// <summary>
    /// What the tray icon shows of the client: its icon, tooltips and the command a click on it
    /// runs (the main window's show command).
    /// </summary>
    public interface ITrayProvider
    {
        System.Drawing.Icon Icon { get; }
        string Tooltip { get; }
        string ShortTooltip { get; }
        ICommand DefaultCommand { get; }
    }

    /// <summary>
    /// The client's tray: told of the connection state, update downloads, objects being
    /// synchronized or refused by the server, and the notification count; it builds the tray's
    /// context menu.
    /// </summary>
    public interface ITrayController : ITrayProvider, ISyncListener, IContextMenuDirector
    {
        void SetConnectionState(ClientConnectionState value);
        void SetConnectionError(string errorText);
        void SetUpdateRequired();
        void SetUpdateDownloadStarted();
        void SetUpdateDownloadProgress(int percentage);
        void SetUpdateDownloadFinished();
        int NotificationsCount { get; set; }
        void AddNotAcceptedObject(Guid id, string error);
        void RemoveNotAcceptedObject(Guid id);
        void Clear();
    }
}
