/*
 * Backs the cache management dialog: it finds eligible local drives, builds two child view models
 * over them, and gathers their messages and change state. Both children receive this object as
 * their listener, which exposes RaiseCanSave, ChangeInfo and ChangeWarning for updating the OK
 * command and the message texts. On OK, Save copies the cache settings into the client settings
 * service, persists them, and then saves the clear-options store. The store is created here and
 * handed to ClearCacheViewModel, so the clearing side and Save work on the same instance.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.OptionsDialog;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    class CacheManagementViewModel : PropertyChangedBase, ITitleProvider, ICacheSettingListener
    {
        private readonly IClientSettingsService _clientSettingsService;
        private readonly DelegateCommand _okCommand;
        private readonly CacheManagementStore _store;
        private string _warningMessage;
        private string _infoMessage;

        public CacheManagementViewModel(IClientSettingsService clientSettingsService, IProjectionsRepository repository, IFileStorage fileStorage, IPilotStorage pilotStorage, IDialogService dialogService, IViewModelContext viewModelContext, CommonCacheCleanerListener commonCacheCleanerListener)
        {
            _clientSettingsService = clientSettingsService;
            // Drives are listed once here and the same list is passed to both child view models.
            var drives = GetDrives();
            _okCommand = new DelegateCommand(Save, CanSave);
            _store = new CacheManagementStore();
            ClearCacheViewModel = new ClearCacheViewModel(clientSettingsService, drives, repository, fileStorage, pilotStorage, dialogService, this, _store, viewModelContext, commonCacheCleanerListener);
            CacheSettingsViewModel = new CacheSettingsViewModel(clientSettingsService, drives, this);
        }

        public string Title => Properties.Resources.CacheManagement;

        public string WarningMessage
        {
            get => _warningMessage;
            set
            {
                _warningMessage = value;
                NotifyOfPropertyChange(nameof(WarningMessage));
            }
        }
        public string InfoMessage
        {
            get => _infoMessage;
            set
            {
                _infoMessage = value;
                NotifyOfPropertyChange(nameof(InfoMessage));
            }
        }

        public ClearCacheViewModel ClearCacheViewModel { get; }

        public void StopCalculation()
        {
            ClearCacheViewModel.StopCalculation();
        }

        public CacheSettingsViewModel CacheSettingsViewModel { get; }
        public ICommand OkCommand => _okCommand;

        /// <summary>
        /// Readiness and fixed type are checked on the raw DriveInfo before wrapping, because
        /// reading the format of a drive that is not ready throws. After that, only NTFS drives
        /// whose format is not a virtual-drive format are kept.
        /// </summary>
        private IList<DriveInfoEx> GetDrives()
        {
            return DriveInfo.GetDrives()
                    .Where(x => x.DriveType == DriveType.Fixed && x.IsReady)
                    .Select(x => new DriveInfoEx(x))
                    .Where(x => x.DriveFormat == "NTFS" && x.DriveType == DriveType.Fixed && !ShellClientConstants.IsVirtualDriveFormat(x.DriveFormat))
                    .ToList();
        }
        /// <summary>
        /// Makes the OK command query CanSave again, so the button turns on as soon as either child
        /// reports changed data.
        /// </summary>
        public void RaiseCanSave()
        {
            _okCommand.RaiseCanExecuteChanged();
        }

        public void ChangeInfo(string info)
        {
            InfoMessage = info;
        }

        public void ChangeWarning(string warning)
        {
            WarningMessage = warning;
        }

        /// <summary>
        /// The desired cache path is set only when a drive is selected; the size check, maximum
        /// size and interval are always copied. Client settings are saved before the clear-options
        /// store.
        /// </summary>
        private void Save()
        {
            var drive = CacheSettingsViewModel.CacheDrive;
            if (drive != null)
                _clientSettingsService.SetDesiredCachePath(BuildCacheDesiredPath(drive));
            _clientSettingsService.NeedCheckCacheSize = CacheSettingsViewModel.NeedCheckCacheSize;
            _clientSettingsService.CacheMaxSize = CacheSettingsViewModel.CacheMaxSize;
            _clientSettingsService.CheckInterval = CacheSettingsViewModel.SelectedInterval.IntervalInt;
            _clientSettingsService.SaveApplicationSetting();
            _store.Save();
        }

        private bool CanSave()
        {
            return CacheSettingsViewModel.IsDataChanged || ClearCacheViewModel.IsDataChanged;
        }

        /// <summary>
        /// If the chosen drive is the root of the default cache directory, the default directory is
        /// kept; any other drive gets a fixed folder and the product name under its root. For
        /// example, with the default under C:\, choosing "c:\" keeps the default because case is
        /// ignored, while choosing "D:\" gives D:\, then the fixed folder, then the product name.
        /// </summary>
        private string BuildCacheDesiredPath(DriveInfoEx drive)
        {
            if (!string.Equals(drive.Name, Path.GetPathRoot(SpecialDirectoryProvider.DefaultLocalCacheDirectory), System.StringComparison.InvariantCultureIgnoreCase))
                return Path.Combine(drive.Name, "PilotCache", SpecialDirectoryProvider.ProductName);
            return SpecialDirectoryProvider.DefaultLocalCacheDirectory;
        }

        /// <summary>
        /// Returns the title, so anything that shows this object as text displays the dialog title.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
