/*
 * A tray controller that does nothing. Its properties return null, an empty menu name or a stored
 * count, and its state-changing methods have empty bodies, so no icon or tooltip is ever produced.
 */
using Welletec.Pilot.LocalStorage;
using Avalonia.Controls;
using System;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;

internal class NullTrayController : ITrayController
{
    public WindowIcon WindowIcon => null;

    public string Tooltip => null;

    public string ShortTooltip => null;

    public System.Windows.Input.ICommand DefaultCommand => null;

    public string MenuName => string.Empty;

    public void AddSyncObject(Guid id, string title) { }

    public void RemoveSyncObject(Guid id) { }

    public void SetConnectionState(ClientConnectionState value) { }

    public void SetConnectionError(string errorText) { }

    public void SetUpdateRequired() { }

    public void SetUpdateDownloadStarted() { }

    public void SetUpdateDownloadProgress(int percentage) { }

    public void SetUpdateDownloadFinished() { }

    /// <summary>
    /// Unlike the other members, the count is kept as written, so a value set here reads back
    /// unchanged.
    /// </summary>
    public int NotificationsCount { get; set; } = 0;

    public void AddNotAcceptedObject(Guid id, string error) { }

    public void RemoveNotAcceptedObject(Guid id) { }

    public void Clear() { }
}
