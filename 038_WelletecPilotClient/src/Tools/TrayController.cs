/*
 * Drives the client's tray icon. NullTrayController does nothing. TrayController keeps connection,
 * update, sync, not-accepted and notification state, and turns it into an icon cut from a sprite
 * strip plus full and short tooltip texts. Most setters queue their change on the context
 * dispatcher and then call InvalidateTray, which recomputes the icon and both tooltips from the
 * whole state. The controller also acts as the tray's context-menu director: subclasses supply
 * BuildContextMenu, and the default command runs the menu item marked as default.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.UpdateManager.Properties;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

using log4net;

using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Tools
{
    /// <summary>
    /// Getters return null or an empty name and every method ignores its input; NotificationsCount
    /// is its only member that stores a value.
    /// </summary>
    internal class NullTrayController : ITrayController
    {
        public System.Drawing.Icon Icon
        {
            get { return null; }
        }

        public string Tooltip
        {
            get { return null; }
        }

        public string ShortTooltip
        {
            get { return null; }
        }

        public System.Windows.Input.ICommand DefaultCommand
        {
            get { return null; }
        }

        public string MenuName
        {
            get { return System.String.Empty; }
        }

        public void Construct(Welletec.Pilot.VisualElements.Tools.ContextMenuBuilder contextMenu, System.Windows.FrameworkElement target)
        { }

        public void AddSyncObject(System.Guid id, string title)
        { }

        public void RemoveSyncObject(System.Guid id)
        { }

        public void SetConnectionState(Welletec.Pilot.VisualElements.Controls.ClientConnectionState value)
        { }

        public void SetConnectionError(string errorText)
        { }

        public void SetUpdateRequired()
        { }

        public void SetUpdateDownloadStarted()
        { }

        public void SetUpdateDownloadProgress(int percentage)
        { }

        public void SetUpdateDownloadFinished()
        { }

        public int NotificationsCount { get; set; }

        public void AddNotAcceptedObject(System.Guid id, string error)
        { }

        public void RemoveNotAcceptedObject(System.Guid id)
        { }

        public void Clear()
        { }
    }

    /// <summary>
    /// Subclasses supply BuildContextMenu; this base raises change notifications for Icon, Tooltip
    /// and ShortTooltip whenever InvalidateTray runs.
    /// </summary>
    internal abstract class TrayController : PropertyChangedBase, ITrayController
    {
        /// <summary>
        /// Only whether these maps are empty affects the icon, which InvalidateIcon checks.
        /// </summary>
        protected readonly Dictionary<Guid, string> _sync = new Dictionary<Guid, string>();
        protected readonly Dictionary<Guid, string> _notAccepted = new Dictionary<Guid, string>();
        /// <summary>
        /// Icons cut from the sprite strip, keyed by cell index; each one is created once and kept
        /// for the life of the controller.
        /// </summary>
        protected readonly Dictionary<int, Icon> _iconsCache = new Dictionary<int, Icon>();

        private readonly MainViewModelBase _mainViewModel;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IExtensionsObserver _extensions;
        
        private readonly DelegateCommand _defaultCommand;

        /// <summary>
        /// 16 or 32 pixels, fixed in the constructor; it chooses the strip file and is also the
        /// width of each cell.
        /// </summary>
        protected readonly int _iconSize;
        protected Icon _icon;
        protected string _tooltip;
        protected string _shortTooltip;
        protected int _notificationsCount;
        protected ClientConnectionState _connectionState;
        protected string _connectionError;
        /// <summary>
        /// -1 matches no real cell, so the first SetIconIndexCore call always loads an icon.
        /// </summary>
        protected int _iconIndex = -1;

        protected bool _updateRequired;
        protected bool _updateDownloading;
        protected bool _updateDownloadFinished;
        protected int _updateProgressPercentage;

        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TrayController).Name);
        /// <summary>
        /// While one of these two sync cells is showing, the next icon change is passed through
        /// IconUpdater instead of applied at once; cell 13 is also used while an update downloads.
        /// </summary>
        private static readonly HashSet<int> SyncIconIndices = new HashSet<int> { 13, 26 };
        /// <summary>
        /// Static, so all TrayController instances share one 200 ms executor.
        /// </summary>
        private static readonly DelayedExecutor IconUpdater = new DelayedExecutor(TimeSpan.FromMilliseconds(200));

        protected TrayController(
            MainViewModelBase mainViewModel,
            IContextThreadDispatcher dispatcher,
            IExtensionsObserver extensions)
        {
            _mainViewModel = mainViewModel;
            _dispatcher = dispatcher;
            _extensions = extensions;
            // Dpi.X of 96 (100% scaling) or less picks the 16-pixel strip and anything higher the
            // 32-pixel one; for example, 120 DPI gives tray_32.png.
            _iconSize = Dpi.X <= 96 ? 16 : 32;
            _defaultCommand = new DelegateCommand(InvokeDefaultCommand);
        }

        public Icon Icon
        {
            get
            {
                // The first read builds the icon from the current state if no setter has done so
                // yet.
                if (_icon == null)
                {
                    InvalidateTray();
                }

                return _icon;
            }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            // Raising the change notification here lets the bound tray tooltip refresh whenever
            // InvalidateTray rewrites the text.
            private set
            {
                _tooltip = value;
                NotifyOfPropertyChange("Tooltip");
            }
        }

        public string ShortTooltip
        {
            get { return _shortTooltip; }
            private set
            {
                _shortTooltip = value;
                NotifyOfPropertyChange("ShortTooltip");
            }
        }

        public System.Windows.Input.ICommand DefaultCommand
        {
            get { return _defaultCommand; }
        }

        public void SetConnectionState(ClientConnectionState value)
        {
            Logger.Debug(string.Format("SetConnectionState: {0}", value));
            // The call is logged on the caller's thread but applied on the dispatcher, so it is
            // ordered with the other queued setters.
            _dispatcher.BeginInvoke(() =>
            {
                _connectionState = value;
                // Going offline also clears the error text and the update-required flag, so the
                // icon falls back to the offline cells rather than the error or update cell.
                if (_connectionState == ClientConnectionState.Offline)
                {
                    _connectionError = null;
                    _updateRequired = false;
                }
                // Any state other than Error drops the error text, because InvalidateIcon shows
                // the error cell whenever _connectionError is non-null.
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
                // The text forces Error state, so a later SetConnectionState with another value
                // clears it again.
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
            _dispatcher.BeginInvoke(() =>
            {
                _updateDownloading = true;
                InvalidateTray();
            });
        }

        public void SetUpdateDownloadProgress(int percentage)
        {
            _dispatcher.BeginInvoke(() =>
            {
                _updateProgressPercentage = percentage;
                // Only the tooltips are refreshed; the icon does not depend on progress.
                Tooltip = GetTooltip();
                ShortTooltip = GetTooltip(false);
            });
        }

        public void SetUpdateDownloadFinished()
        {
            _dispatcher.BeginInvoke(() =>
            {
                _updateDownloading = false;
                _updateDownloadFinished = true;
                InvalidateTray();
            });
        }

        public int NotificationsCount
        {
            get { return _notificationsCount; }
            set
            {
                // The field is written on the caller's thread; only the recompute is queued on the
                // dispatcher.
                _notificationsCount = value;
                _dispatcher.BeginInvoke(() => InvalidateTray());
            }
        }

        public void AddSyncObject(Guid id, string title)
        {
            _dispatcher.BeginInvoke(() =>
            {
                // An id that is already present keeps its first title, and a duplicate does not
                // trigger a recompute.
                if (_sync.ContainsKey(id)) return;

                _sync[id] = title;
                InvalidateTray();
            });
        }

        public void RemoveSyncObject(Guid id)
        {
            _dispatcher.BeginInvoke(() =>
            {
                // Removing an id that is not present is harmless, and the tray is still
                // recomputed.
                _sync.Remove(id);
                InvalidateTray();
            });
        }

        public void AddNotAcceptedObject(Guid id, string error)
        {
            _dispatcher.BeginInvoke(() =>
            {
                Logger.Debug(string.Format("AddNotAcceptedObject: {0} - {1}", id, error));
                // The first error text recorded for an id wins; a duplicate is ignored.
                if (_notAccepted.ContainsKey(id)) return;

                _notAccepted[id] = error;
                InvalidateTray();
            });
        }

        public void RemoveNotAcceptedObject(Guid id)
        {
            _dispatcher.BeginInvoke(() =>
            {
                Logger.Debug(string.Format("RemoveNotAcceptedObject: {0}", id));
                _notAccepted.Remove(id);
                InvalidateTray();
            });
        }

        public void Clear()
        {
            _dispatcher.BeginInvoke(() =>
            {
                _icon = null;
                // Resetting to -1 makes SetIconIndex skip the sync delay and forces
                // SetIconIndexCore to load an icon again.
                _iconIndex = -1;
                _tooltip = null;
                _notificationsCount = 0;
                _connectionState = ClientConnectionState.Unavailable;
                _connectionError = null;
                _updateRequired = false;
                _updateDownloading = false;
                _updateDownloadFinished = false;
                _updateProgressPercentage = 0;
                _sync.Clear();
                _notAccepted.Clear();
                InvalidateTray();
            });
        }

        /// <summary>
        /// Asks the main view model to restore the connection. It then builds a throwaway menu with
        /// the same director logic as the tray menu and executes the first bold item if that item's
        /// command can execute.
        /// </summary>
        private void InvokeDefaultCommand()
        {
            _mainViewModel.RequestRestoreConnection();
            var menu = new ContextMenu();
            var contextMenu = new ContextMenuBuilder(menu.Items);
            ((IContextMenuDirector)this).Construct(contextMenu, null);
            // Only top-level items are searched, and the search stops at the first default item
            // even when its command cannot execute.
            foreach (var item in menu.Items.OfType<MenuItem>())
            {
                if (item.IsDefaultContextMenuItem())
                {
                    if (item.Command.CanExecute(item.CommandParameter))
                        item.Command.Execute(item.CommandParameter);
                    break;
                }
            }
        }
        
        protected abstract void BuildContextMenu(IContextMenuBuilder contextMenu);

        private void InvalidateTray()
        {
            // Callers change fields first and then call this, so the icon and both tooltips are
            // rebuilt from the complete state.
            InvalidateIcon();
            Tooltip = GetTooltip();
            ShortTooltip = GetTooltip(false);
        }

        /// <summary>
        /// Priority order is: update downloading (13), update required (1), connection error (0),
        /// then a base of 2, or 15 when offline, plus 11 for syncing, 12 for not-accepted objects,
        /// or the notification count capped at 10. For example, online with 3 notifications gives
        /// 5, offline with 25 gives 25, and offline while syncing gives 26.
        /// </summary>
        private void InvalidateIcon()
        {
            if (_updateDownloading)
            {
                SetIconIndex(13);
                return;
            }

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

            // With offsets of 0 to 12 added below, cells 2 to 14 form the connected set and cells
            // 15 to 27 the offline set.
            var index = 2;

            if (_connectionState == ClientConnectionState.Offline)
            {
                index += 13;
            }

            if (_sync.Any())
            {
                // Sync: 2 + 11 = 13 connected, 15 + 11 = 26 disconnected.
                SetIconIndex(index + 11);
                return;
            }

            if (_notAccepted.Any())
            {
                SetIconIndex(index + 12);
                return;
            }

            // Counts above 10 share the last notification cell; for example, 10 and 42 both give
            // index 12.
            SetIconIndex(index + Math.Min(_notificationsCount, 10));
        }

        /// <summary>
        /// The full form adds the product name at the top and the notification count at the end.
        /// The short form omits both, and its connection text starts without a leading line break.
        /// </summary>
        private string GetTooltip(bool full = true)
        {
            var sb = new StringBuilder();
            if (full)
            {
                sb.Append(SpecialDirectoryProvider.ProductName);
            }

            if (!string.IsNullOrEmpty(_mainViewModel.ConnectionStateText))
            {
                if (full)
                {
                    sb.AppendLine();
                }
                sb.Append(_mainViewModel.ConnectionStateText);

                // Only the first entry of CurrentUserNameInfo is appended after the state text.
                if (_mainViewModel.CurrentUserNameInfo != null)
                    sb.Append(" - " + _mainViewModel.CurrentUserNameInfo[0]);
            }


            // Update information takes precedence, so the connection error text appears only when
            // no update is required.
            if (_updateRequired)
            {
                sb.AppendLine();
                // Falls back to the error message when the info message is blank or only
                // whitespace.
                if (!string.IsNullOrWhiteSpace(_mainViewModel.ClientUpdatePanelViewModel.PanelFields.InfoMessage))
                {
                    sb.Append(_mainViewModel.ClientUpdatePanelViewModel.PanelFields.InfoMessage);
                }
                else
                {
                    sb.Append(_mainViewModel.ClientUpdatePanelViewModel.PanelFields.ErrorMessage);
                }

                sb.AppendLine();
                // The progress value formatted here is read from the update panel's fields.
                sb.Append(string.Format(Welletec.Pilot.UpdateManager.Properties.Resources.DownloadingUpdateProgressFormatString, _mainViewModel.ClientUpdatePanelViewModel.PanelFields.Progress));

            }
            else if (!string.IsNullOrEmpty(_connectionError))
            {
                sb.AppendLine();
                sb.Append(_connectionError);
            }

            if (full && _notificationsCount > 0)
            {
                sb.AppendLine();
                sb.Append(string.Format("{0} - {1}", Welletec.Pilot.Client.Properties.Resources.NotificationsCountTrayCaption, _notificationsCount));
            }

            return sb.ToString();
        }

        private void SetIconIndex(int index)
        {
            // If the current icon is a sync cell (13 or 26), the change is handed to IconUpdater's
            // 200 ms executor instead of being applied immediately.
            if (SyncIconIndices.Contains(_iconIndex))
            {
                IconUpdater.Schedule(() => SetIconIndexCore(index));
            }
            else
            {
                SetIconIndexCore(index);
            }
        }

        private void SetIconIndexCore(int index)
        {
            // The same index means the same icon, so there is no reload and no change
            // notification.
            if (_iconIndex == index)
            {
                return;
            }

            _iconIndex = index;
            _icon = GetIconByIndex(_iconIndex);
            // _icon is replaced before notifying, so a binding that rereads Icon gets the new one.
            NotifyOfPropertyChange("Icon");
        }

        private Icon GetIconByIndex(int iconIndex)
        {
            Icon icon;
            // On a cache miss, the whole strip is loaded again from the application resources and
            // one cell is cut out of it.
            if (!_iconsCache.TryGetValue(iconIndex, out icon))
            {
                var path = string.Format("/Images/tray_{0}.png", _iconSize);
                var iconStreamInfo = System.Windows.Application.GetResourceStream(new Uri(path, UriKind.Relative));
                if (iconStreamInfo == null)
                {
                    // A missing strip raises an error instead of producing a blank icon.
                    throw new FileNotFoundException(path);
                }

                using (var sourceBmp = new Bitmap(iconStreamInfo.Stream))
                {
                    // Cell n starts at x = size × n; for example, index 13 at 16 pixels covers x
                    // 208 to 223.
                    var iconRect = new Rectangle(_iconSize * iconIndex, 0, _iconSize, _iconSize);
                    using (var bmp = new Bitmap(iconRect.Width, iconRect.Height))
                    {
                        using (var gr = Graphics.FromImage(bmp))
                        {
                            gr.DrawImage(sourceBmp, new Rectangle(0, 0, bmp.Width, bmp.Height), iconRect, GraphicsUnit.Pixel);
                        }

                        // GetHicon creates a native handle independent of bmp, so bmp can be
                        // disposed while the cached Icon keeps wrapping that handle.
                        icon = Icon.FromHandle(bmp.GetHicon());
                        _iconsCache[iconIndex] = icon;
                    }
                }
            }

            return icon;
        }

        #region IContextMenuDirector

        public string MenuName
        {
            // Used as the automation id of the tray menu that TrayContextMenuBuilder creates.
            get { return "AUIDClientTrayContextMenu"; }
        }

        /// <summary>
        /// target is ignored, so the same items are built for the tray menu and for
        /// InvokeDefaultCommand, which passes null.
        /// </summary>
        void IContextMenuDirector.Construct(ContextMenuBuilder contextMenu, FrameworkElement target)
        {
            BuildContextMenu(contextMenu);
        }

        #endregion

        /// <summary>
        /// Plugins implementing IMenu&lt;SystemTrayContext&gt; are built first, each with its own
        /// new context, followed by the ISystemTrayMenu plugins.
        /// </summary>
        protected void BuildPluginContextMenu(IContextMenuBuilder contextMenu)
        {
            foreach (var menu in _extensions.GetService<IMenu<SystemTrayContext>>().ToList())
            {
                var context = new SystemTrayContext();
                // Each plugin gets its own builder over the shared contextMenu, and that builder
                // is disposed as soon as Build returns.
                using (var hostItem = new PluginMenuBuilder<SystemTrayContext>(contextMenu, menu, context))
                {
                    menu.Build(hostItem, context);
                }
            }
            BuildPluginContextMenuOld(contextMenu);
        }

        private void BuildPluginContextMenuOld(IContextMenuBuilder contextMenu)
        {
            foreach (var menu in _extensions.GetService<ISystemTrayMenu>())
            {
                // Each ISystemTrayMenu gets its own host item over the shared menu, disposed right
                // after BuildMenu returns.
                using (var host = new MenuHostItem(contextMenu, menu))
                {
                    menu.BuildMenu(host);
                }
            }
        }
    }
}
