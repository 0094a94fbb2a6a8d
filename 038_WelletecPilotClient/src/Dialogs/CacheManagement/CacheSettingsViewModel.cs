/*
 * Backs the cache settings panel. It loads four stored values from the client settings service:
 * whether to check the cache size, the check interval, the maximum size and the target cache
 * drive. It exposes them as bindable properties and recomputes, after every edit, whether anything
 * differs from the stored values. Each setter raises a change notification and then runs
 * OnDataChanged. That method compares the edited values with the settings service and tells the
 * listener to re-evaluate saving and to show or hide a restart warning. Drive lookups match the
 * root of a cache path against the supplied drive list by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.OptionsDialog;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VirtualFileSystem;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Theme;
using Welletec.Pilot.SDK.ClearCache;
using System.IO;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    class CacheSettingsViewModel : PropertyChangedBase
    {
        private readonly IClientSettingsService _clientSettingsService;
        private readonly ICacheSettingListener _settingListener;
        private DriveInfoEx _cacheDrive;
        private bool _needCheckCacheSize;
        /// <summary>
        /// Choices for how often the cache size is checked; the number is the interval in days and
        /// is compared against the stored CheckInterval.
        /// </summary>
        private List<Interval> _checkIntervals = new List<Interval>
        {
            new Interval(Resources.OneDay, 1),
            new Interval(Resources.FiveDays, 5),
            new Interval(Resources.FifteenDays, 15),
            new Interval(Resources.OneMonth, 30),
            new Interval(Resources.SixMonths, 182)
        };
        private Interval _selectedInterval;
        private int _cacheMaxSize;

        public CacheSettingsViewModel(IClientSettingsService clientSettingsService, IList<DriveInfoEx> drives, ICacheSettingListener settingListener)
        {
            _clientSettingsService = clientSettingsService;
            _settingListener = settingListener;
            Drives = drives;
            _needCheckCacheSize = clientSettingsService.NeedCheckCacheSize;
            // A stored interval with no entry (e.g. 7) falls back to the five-day entry.
            _selectedInterval = _checkIntervals.Find(x => x.IntervalInt.Equals(clientSettingsService.CheckInterval)) ??
                _checkIntervals.Find(x => x.IntervalInt.Equals(5));
            // A zero or negative stored maximum size is replaced with 100.
            _cacheMaxSize = clientSettingsService.CacheMaxSize <= 0? 100 : clientSettingsService.CacheMaxSize;
            // The drive starts as the one holding the desired cache path, which may differ from
            // the drive in use; OnDataChanged treats that difference as needing a restart.
            _cacheDrive = DesiredCacheDrive;
        }

        /// <summary>
        /// Set only by OnDataChanged, so it stays false until the first edit of any property.
        /// </summary>
        public bool IsDataChanged { get; private set; }

        public IList<DriveInfoEx> Drives { get; }

        public bool NeedCheckCacheSize
        {
            get { return _needCheckCacheSize; }
            set
            {
                _needCheckCacheSize = value;
                NotifyOfPropertyChange(nameof(NeedCheckCacheSize));
                OnDataChanged();
            }
        }

        public IEnumerable<Interval> CheckIntervals
        {
            get { return _checkIntervals; }
        }

        public Interval SelectedInterval
        {
            get { return _selectedInterval; }
            set
            {
                _selectedInterval = value;
                NotifyOfPropertyChange(nameof(SelectedInterval));
                OnDataChanged();
            }
        }
        public int CacheMaxSize
        {
            get { return _cacheMaxSize; }
            set
            {
                _cacheMaxSize = value;
                NotifyOfPropertyChange(nameof(CacheMaxSize));
                OnDataChanged();
            }
        }
        public DriveInfoEx CacheDrive
        {
            get { return _cacheDrive; }
            set
            {
                _cacheDrive = value;
                NotifyOfPropertyChange(nameof(CacheDrive));
                OnDataChanged();
            }
        }

        /// <summary>
        /// Takes the root of the desired cache path (e.g. "C:\" from "C:\Cache\Data") and matches
        /// it case-insensitively to a drive name; returns null when the path has no root or no
        /// drive matches.
        /// </summary>
        public DriveInfoEx DesiredCacheDrive
        {
            get
            {
                var cachePath = _clientSettingsService.GetDesiredCachePath();
                var cacheDrive = Path.GetPathRoot(cachePath);
                if (cacheDrive == null)
                    return null;
                return Drives.FirstOrDefault(x => string.Equals(x.Name, cacheDrive, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Same lookup for the cache path currently in use; it is compared with the selected drive
        /// to decide on the restart warning.
        /// </summary>
        private DriveInfoEx CurrentCacheDrive
        {
            get
            {
                var cachePath = _clientSettingsService.GetCurrentCachePath();
                var cacheDrive = Path.GetPathRoot(cachePath);
                if (cacheDrive == null)
                    return null;
                return Drives.FirstOrDefault(x => string.Equals(x.Name, cacheDrive, StringComparison.InvariantCultureIgnoreCase));
            }
        }
        private void OnDataChanged()
        {
            // Both sides are taken from the same Drives list, so the same drive yields the same
            // instance and compares equal; choosing another drive counts as a change and raises
            // the warning.
            var hiddenWarning = !Equals(_cacheDrive, CurrentCacheDrive);
            // Each edited value is compared with its stored setting; e.g. stored interval 5 and a
            // selected fifteen-day entry (15) makes the flag true even if nothing else differs.
            IsDataChanged = hiddenWarning ||
                            !_clientSettingsService.NeedCheckCacheSize.Equals(_needCheckCacheSize) ||
                            !_clientSettingsService.CheckInterval.Equals(_selectedInterval.IntervalInt) ||
                            !_clientSettingsService.CacheMaxSize.Equals(_cacheMaxSize);

            // The flag is updated before the listener is notified, so anything it checks sees the
            // new value.
            _settingListener.RaiseCanSave();
            // Null is passed when the selected drive matches the one in use.
            _settingListener.ChangeWarning(hiddenWarning ? Resources.RestartRequired : null);
        }

    }
}
