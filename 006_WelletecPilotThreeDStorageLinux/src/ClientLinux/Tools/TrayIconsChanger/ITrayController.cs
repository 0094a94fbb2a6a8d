/*
 * Connection states and the tray-icon contract. ITrayController joins the read side (icon,
 * tooltips, default command) from ITrayProvider with sync listening, and adds setters for
 * connection state, errors, update-download progress and notifications. Items that were not
 * accepted are added and removed by Guid.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Tools;
using Avalonia.Controls;
using log4net;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger
{
    /// <summary>
    /// Six states that SetConnectionState and IConnectionView.ClientConnectionState take.
    /// </summary>
    public enum ClientConnectionState
    {
        Online,
        Connecting,
        NoSettings,
        Error,
        Offline,
        LoggedOff
    }
    
    public interface ITrayController: ITrayProvider, ISyncListener
    {
        void SetConnectionState(ClientConnectionState value);

        void SetConnectionError(string errorText);
        void SetUpdateRequired();
        void SetUpdateDownloadStarted();
        /// <summary>
        /// The progress value is a plain int. The interface sets no range, so whoever calls it must
        /// agree with the implementation on the scale.
        /// </summary>
        void SetUpdateDownloadProgress(int percentage);
        void SetUpdateDownloadFinished();
        int NotificationsCount { get; set; }
        /// <summary>
        /// Removing an entry later needs the same Guid through RemoveNotAcceptedObject, so callers
        /// should keep the id they used here.
        /// </summary>
        void AddNotAcceptedObject(Guid id, string error);
        void RemoveNotAcceptedObject(Guid id);
        void Clear();
    }

    /// <summary>
    /// Read-only members a tray host can bind to, with no setters.
    /// </summary>
    public interface ITrayProvider
    {
        WindowIcon WindowIcon { get; }
        string Tooltip { get; }
        string ShortTooltip { get; }
        ICommand DefaultCommand { get; }
    }
}
