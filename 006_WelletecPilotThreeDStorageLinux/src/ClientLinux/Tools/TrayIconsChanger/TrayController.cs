/*
 * Keeps the tray icon and tooltips in step with the client's state: connection state and error, an
 * update-required flag, a notification count, and the sets of objects being synced or not
 * accepted. Each public setter queues its change on the context dispatcher and ends in
 * InvalidateTray. InvalidateTray picks one icon index by priority, rebuilds the full and short
 * tooltips, and raises change notifications for bindings. Icons are cut from a horizontal strip of
 * 16-pixel tiles and cached by index. Moving away from a sync icon is deferred through a shared
 * delayed executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Welletec.Pilot.ThreeDStorageLinux.Properties;
using ReactiveUI;
using System.Windows.Input;
using log4net;
using Welletec.Pilot.ThreeDStorageLinux.Stubs.Dummy;
using Avalonia.Markup.Xaml.Styling;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools;
using Welletec.Pilot.ThreeDStorageLinux.Tools;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Tools;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;

internal abstract class TrayController : ReactiveObject, ITrayController
{
    private readonly ApplicationViewModel _mainViewModel;
    private readonly IContextThreadDispatcher _dispatcher;
    private readonly IExtensionsObserver _extensions;
    private readonly ICommand _defaultCommand;
    private readonly int _iconSize;

    private WindowIcon _windowIcon;
    private string _tooltip;
    private string _shortTooltip;
    private int _notificationsCount;
    private ClientConnectionState _connectionState;
    private string _connectionError;
    private bool _updateRequired;
    private int _updateProgressPercentage;
    /// <summary>
    /// Objects being synced, keyed by id; any entry selects the sync icon.
    /// </summary>
    private readonly Dictionary<Guid, string> _sync = new();
    /// <summary>
    /// Objects with a not-accepted error, keyed by id; these are shown only while nothing is
    /// syncing.
    /// </summary>
    private readonly Dictionary<Guid, string> _notAccepted = new();
    /// <summary>
    /// Icons already cut from the strip, keyed by strip index, so each tile is cropped at most once
    /// per controller.
    /// </summary>
    private readonly Dictionary<int, WindowIcon> _iconsCache = new();
    /// <summary>
    /// -1 matches no tile, so the first SetIconIndexCore call always loads an icon.
    /// </summary>
    private int _iconIndex = -1;
    /// <summary>
    /// Strip indices of the two sync icons, connected and logged off; a change away from them is
    /// delayed in SetIconIndex.
    /// </summary>
    private readonly static HashSet<int> SyncIconIndices = new() { 13, 26 };

    /// <summary>
    /// Static, so every controller instance schedules its deferred icon changes on this one
    /// executor.
    /// </summary>
    private readonly static DelayedExecutor IconUpdater = new(TimeSpan.FromMilliseconds(200));
    private readonly static ILog Logger = LogManager.GetLogger(typeof(TrayController));

    protected TrayController(ApplicationViewModel mainViewModel, IContextThreadDispatcher dispatcher, IExtensionsObserver extensions)
    {
        _mainViewModel = mainViewModel;
        _dispatcher = dispatcher;
        _extensions = extensions;
        _iconSize = 16;
        _defaultCommand = ReactiveCommand.Create(InvokeDefaultCommand);
    }

    public WindowIcon WindowIcon
    {
        // Builds the icon on first read by running a full invalidation, which also fills both
        // tooltips; this runs on the reader's thread, not through the dispatcher.
        get
        {
            if (_windowIcon == null)
                InvalidateTray();
            return _windowIcon;
        }
    }

    public string Tooltip
    {
        get => _tooltip;
        private set
        {
            _tooltip = value;
            this.RaisePropertyChanged(nameof(Tooltip));
        }
    }

    public string ShortTooltip
    {
        get => _shortTooltip;
        private set
        {
            _shortTooltip = value;
            this.RaisePropertyChanged(nameof(ShortTooltip));
        }
    }

    public ICommand DefaultCommand => _defaultCommand;

    public void SetConnectionState(ClientConnectionState value)
    {
        Logger.Debug($"{nameof(SetConnectionState)}: {value}");

        _dispatcher.BeginInvoke(() =>
        {
            _connectionState = value;
            // Logging off also drops the update flag, and any state other than Error drops the
            // error text, so a stale error cannot keep icon 0 showing.
            if (_connectionState == ClientConnectionState.LoggedOff)
            {
                _connectionError = null;
                _updateRequired = false;
            }
            if (_connectionState != ClientConnectionState.Error)
                _connectionError = null;
            InvalidateTray();
        });
    }

    public void SetConnectionError(string errorText)
    {
        _dispatcher.BeginInvoke(() =>
        {
            _connectionError = errorText;
            // Forcing the Error state here means a later non-Error state will clear the text
            // again.
            _connectionState = ClientConnectionState.Error;
            InvalidateTray();
        });
    }

    public void SetUpdateRequired()
    {
        _dispatcher.BeginInvoke(() =>
        {
            _updateRequired = true;
            InvalidateTray();
        });
    }

    public void SetUpdateDownloadStarted()
    {
    }

    public void SetUpdateDownloadProgress(int percentage)
    {
        // Only the tooltips are refreshed here; the icon choice does not depend on download
        // progress.
        _dispatcher.BeginInvoke(new Action(() =>
        {
            _updateProgressPercentage = percentage;
            Tooltip = GetTooltip();
            ShortTooltip = GetTooltip(false);
        }));
    }

    public void SetUpdateDownloadFinished()
    {
    }

    public int NotificationsCount
    {
        get => _notificationsCount;
        set
        {
            // The count is stored at once on the caller's thread, while the icon and tooltips are
            // redrawn later on the dispatcher.
            _notificationsCount = value;
            _dispatcher.BeginInvoke(InvalidateTray);
        }
    }

    public void AddSyncObject(Guid id, string title)
    {
        _dispatcher.BeginInvoke(() =>
        {
            // A duplicate id is ignored, so the first title is kept.
            if (_sync.ContainsKey(id))
                return;
            _sync[id] = title;
            InvalidateTray();
        });
    }

    public void RemoveSyncObject(Guid id)
    {
        _dispatcher.BeginInvoke(() =>
        {
            // Removing an unknown id changes nothing but still triggers a redraw.
            _sync.Remove(id);
            InvalidateTray();
        });
    }

    public void AddNotAcceptedObject(Guid id, string error)
    {
        _dispatcher.BeginInvoke(() =>
        {
            Logger.Debug($"{nameof(AddNotAcceptedObject)}: {id} - {error}");
            if (_notAccepted.ContainsKey(id))
                return;
            _notAccepted[id] = error;
            InvalidateTray();
        });
    }

    public void RemoveNotAcceptedObject(Guid id)
    {
        _dispatcher.BeginInvoke(() =>
        {
            Logger.Debug($"{nameof(RemoveNotAcceptedObject)}: {id}");
            _notAccepted.Remove(id);
            InvalidateTray();
        });
    }

    public void Clear()
    {
        // Resets to the no-settings state. The index goes back to -1, so the following redraw
        // loads an icon even if it picks the same tile as before. That redraw is not deferred,
        // because -1 is not a sync index.
        _dispatcher.BeginInvoke(() =>
        {
            _windowIcon = null;
            _iconIndex = -1;
            _tooltip = null;
            _notificationsCount = 0;
            _connectionState = ClientConnectionState.NoSettings;
            _connectionError = null;
            _updateRequired = false;
            _updateProgressPercentage = 0;
            _sync.Clear();
            _notAccepted.Clear();
            InvalidateTray();
        });
    }

    private void InvokeDefaultCommand()
    {
    }

    private void InvalidateTray()
    {
        // Icon first, then both tooltips; each setter raises its own change notification.
        InvalidateIcon();
        Tooltip = GetTooltip();
        ShortTooltip = GetTooltip(false);
    }

    /// <summary>
    /// Picks one strip index by priority: update required (1), then connection error (0), then
    /// syncing, then not accepted, and finally the notification count.
    /// </summary>
    private void InvalidateIcon()
    {
        if (_updateRequired)
        {
            SetIconIndex(1);
            return;
        }

        if (_connectionError != null)
        {
            SetIconIndex(0);
            return;
        }

        var offset = 2;
        if (_connectionState == ClientConnectionState.LoggedOff)
            offset += 13;
        // The sync icon is offset + 11: 13 when connected, 2 + 13 + 11 = 26 when logged off.
        if (_sync.Any())
        {
            SetIconIndex(offset + 11);
            return;
        }

        if (_notAccepted.Any())
        {
            // Not-accepted icon: 14 when connected, 27 when logged off.
            SetIconIndex(offset + 12);
            return;
        }
        // Counts above 10 share one tile. With 25 notifications while connected the index is 2 +
        // 10 = 12; logged off with 3 it is 2 + 13 + 3 = 18.
        SetIconIndex(offset + Math.Min(_notificationsCount, 10));
    }

    private string GetTooltip(bool full = true)
    {
        var sb = new StringBuilder();
        // The full tooltip starts with the product name and ends with the notification count; the
        // short one leaves both out.
        if (full)
            sb.Append(SpecialDirectoryProvider.ProductName);

        if (!string.IsNullOrEmpty(_mainViewModel.ConnectionStateText))
        {
            if (full)
                sb.AppendLine();
            sb.Append(_mainViewModel.ConnectionStateText);
            if (_mainViewModel.Login != null)
                sb.Append($" - {_mainViewModel.Login}");
        }

        // While an update is required, the connection error text is left out of the tooltip.
        if (_updateRequired)
        {
            sb.AppendLine();
        }
        else
        {
            if (!string.IsNullOrEmpty(_connectionError))
            {
                sb.AppendLine();
                sb.Append(_connectionError);
            }
        }

        if (full && _notificationsCount > 0)
        {
            sb.AppendLine();
            sb.Append($"{Welletec.Pilot.ThreeDStorageLinux.Properties.Resources.NotificationsCountTrayCaption} - {_notificationsCount}");
        }
        return sb.ToString();
    }


    private void SetIconIndex(int index)
    {
        // While a sync icon is showing, the change away from it goes to the shared executor, built
        // with a 200 ms delay, instead of being applied at once.
        if (SyncIconIndices.Contains(_iconIndex))
        {
            IconUpdater.Schedule(() => SetIconIndexCore(index));
            return;
        }
        SetIconIndexCore(index);
    }

    private void SetIconIndexCore(int index)
    {
        // Skips loading and the change notification when the index is unchanged.
        if (_iconIndex == index)
            return;

        _iconIndex = index;
        _windowIcon = GetIconByIndex(_iconIndex);
        this.RaisePropertyChanged(nameof(WindowIcon));
    }

    private WindowIcon GetIconByIndex(int iconIndex)
    {
        if (_iconsCache.TryGetValue(iconIndex, out WindowIcon icon))
            return icon;

        // The strip holds 16-pixel tiles side by side, so tile n spans x = 16n to 16n + 16; for
        // example, index 13 covers x 208 to 224.
        var source = $"images/tray_16.png";
        var totalRect = new PixelRect(new PixelPoint(0, 0), new PixelPoint(_iconSize, _iconSize));
        var iconRect = new PixelRect(
            new PixelPoint(totalRect.Width * iconIndex, 0),
            new PixelPoint(totalRect.Width * iconIndex + totalRect.Width, totalRect.Height));
        
        // On each cache miss the whole strip is loaded, then disposed once the tile has been drawn
        // into a standalone bitmap.
        using var image = new Bitmap(AssetLoader.LoadStream(source));
        using var segment = new CroppedBitmap(image, iconRect);
        var target = new RenderTargetBitmap(totalRect.Size);
        using (var dc = target.CreateDrawingContext(true))
            segment.Draw(dc, totalRect.ToRect(1), totalRect.ToRect(1));

        icon = new WindowIcon(target);
        _iconsCache[iconIndex] = icon;
        return icon;
    }

    public string MenuName => "AUIDClientTrayContextMenu";
}
