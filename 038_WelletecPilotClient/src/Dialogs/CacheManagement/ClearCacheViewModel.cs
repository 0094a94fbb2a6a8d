/*
 * Drives the clear-cache dialog page. Construction subscribes to the shared cleaner listener and
 * builds the run and stop toolbar commands. It restores three size-band options and one option per
 * cache-clearing extension from the store. Unless cleaning is already running, it then asks the
 * repository for cleanable file ids. Those ids are bucketed by disk size into the bands on a
 * background task, with partial totals published every 200 ms. RunCleaning filters the collected
 * ids by the checked bands and hands them, with the checked extensions, to the cleaner listener.
 * Finish resets all counts and reloads the ids for a fresh scan. Every toggle of an option writes
 * the checked states back to the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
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
using Welletec.Pilot.XpsRender;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK.ClearCache;
using System.IO;
using System.Diagnostics;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    using IProgressListener = Welletec.Pilot.LocalStorage.IProgressListener;
    /// <summary>
    /// Option that selects files by on-disk size; Condition takes a byte count and says whether
    /// that file falls in this band.
    /// </summary>
    internal class ConditionalClearCacheOption : ClearCacheOption
    {
        public ConditionalClearCacheOption(string title, Func<long, bool> condition, bool isChecked, ICheckChangeListener checkChangeListener) : base(title, isChecked, checkChangeListener)
        {
            Condition = condition;
        }

        public Func<long, bool> Condition { get; }
    }

    /// <summary>
    /// Option backed by a clearing extension; its counts come from the extension's GetInfo rather
    /// than from the file scan.
    /// </summary>
    public class ExtensionClearCacheOption : ClearCacheOption
    {
        private readonly IClearCache _extension;

        public IClearCache Extension => _extension;

        public ExtensionClearCacheOption(string title , bool isChecked, ICheckChangeListener checkChangeListener,
            IClearCache extension) : base(title, isChecked, checkChangeListener)
        {
            _extension = extension;
            var clearCacheInfo = new ClearCacheInfo();

            // GetInfo fills the passed object, and the count and size are read back from it.
            extension.GetInfo(clearCacheInfo);

            FilesCount = clearCacheInfo.FileCount;
            FilesSize = clearCacheInfo.Size;
        }

        /// <summary>
        /// Re-queries the extension instead of zeroing, so the option shows what the extension
        /// reports after cleaning.
        /// </summary>
        public override void ResetCounts()
        {
            var clearCacheInfo = new ClearCacheInfo();

            _extension.GetInfo(clearCacheInfo);

            FilesCount = clearCacheInfo.FileCount;
            FilesSize = clearCacheInfo.Size;
        }

    }

    internal class ClearCacheViewModel : PropertyChangedBase, ICleanableFileIdsListener, IProgressListener, ICheckChangeListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        readonly IPilotStorage _pilotStorage;
        readonly IDialogService _dialogService;
        private readonly ICacheSettingListener _settingListener;
        private readonly ICacheManagementStore _store;
        private readonly CommonCacheCleanerListener _commonCacheCleanerListener;
        private readonly DelegateCommand _runCleaningCommand;
        private readonly DelegateCommand _stopCleaningCommand;


        /// <summary>
        /// Band check states as loaded from the store, read by index 0 to 2, so the store must
        /// return at least three values; CheckedChange compares against them.
        /// </summary>
        private readonly IList<bool> _initOptionValues;
        /// <summary>
        /// Extension check states keyed by extension title; a title missing from this map defaults
        /// to checked.
        /// </summary>
        private readonly Dictionary<string, bool> _initExtOptionValues;

        /// <summary>
        /// Ids gathered by the scan; always accessed under a lock because the scan task,
        /// RunCleaning's filter task and FinishClearProcess touch it on different threads.
        /// </summary>
        private readonly List<Guid> _files = new List<Guid>();
        /// <summary>
        /// One source serves every scan this instance starts; only StopCalculation cancels it.
        /// </summary>
        private readonly CancellationTokenSource _calculation = new CancellationTokenSource();
        private string _diskSymbol;

        /// <summary>
        /// Minimum gap between publishes of partial counts during a scan.
        /// </summary>
        private static readonly TimeSpan NotifyInterval = TimeSpan.FromMilliseconds(200);

        private bool _inProgress;
        private int _progressValue;
        private int _progressTotal;
       
        public ClearCacheViewModel(
            IClientSettingsService clientSettingsService,
            IEnumerable<DriveInfoEx> drives,
            IProjectionsRepository repository,
            IFileStorage fileStorage,
            IPilotStorage pilotStorage,
            IDialogService dialogService,
            ICacheSettingListener settingListener,
            ICacheManagementStore store,
            IViewModelContext viewModelContext,
            CommonCacheCleanerListener commonCacheCleanerListener)
        {
            _repository = repository;
            _fileStorage = fileStorage;
            _pilotStorage = pilotStorage;
            _dialogService = dialogService;
            _settingListener = settingListener;
            _store = store;
            _commonCacheCleanerListener = commonCacheCleanerListener;

            // Registers this instance with the shared listener before reading its InProgress
            // state.
            _commonCacheCleanerListener.Subscribe(this);

            // Assigned to the field directly, so no notifications or info text are raised here; a
            // dialog opened during a run starts in progress and skips the initial scan.
            _inProgress = commonCacheCleanerListener.InProgress;

            _runCleaningCommand = new DelegateCommand(RunCleaning, CanRunCleaning) { Icon = Theme.Icons.Instance.PlayIcon , Caption = Resources.RunCleaning };
            _stopCleaningCommand = new DelegateCommand(StopCleaning, CanStopCleaning) { Icon = Theme.Icons.Instance.StopIcon, Caption = XpsRender.Properties.Resources.Stop };
            ToolbarItems = new ObservableCollection<IToolbarItem>
            {
                new ToolbarButtonItem("tbiRunCleaning").WithCommand(_runCleaningCommand),
                new ToolbarButtonItem("tbiStopCleaning").WithCommand(_stopCleaningCommand)
            };

            SetCacheCurrentDrive(clientSettingsService, drives);

            _initOptionValues = _store.GetClearOptions();

            // Bands by disk size: a 2 GiB file matches only the first, 300 MiB only the second, 50
            // MiB only the third. This order must match the _initOptionValues indices and the
            // order in which CheckedChange saves the states.
            Options = new ObservableCollection<ClearCacheOption>
            {
                new ConditionalClearCacheOption(Resources.CleanUpMore1Gb, size => size >= 1024 * 1024 * 1024, _initOptionValues[0], this),
                new ConditionalClearCacheOption(Resources.CleanUpMore100Mb, size => size >= 100 * 1024 * 1024 && size < 1024 * 1024 * 1024, _initOptionValues[1], this),
                new ConditionalClearCacheOption(Resources.CleanUpLess100Mb, size => size <= 100 * 1024 * 1024, _initOptionValues[2], this),
            };
            _initExtOptionValues = store.GetExtensionsClearOptions();
            if (viewModelContext.ExtensionsObserver != null)
            {
                // Each registered IClearCache extension gets its own option, appended after the
                // three bands.
                foreach (var extension in viewModelContext.ExtensionsObserver.GetService<IClearCache>().ToList())
                {
                    var isChecked = true;
                    if (_initExtOptionValues.ContainsKey(extension.Title))
                    {
                        isChecked = _initExtOptionValues[extension.Title];
                    }

                    Options.Add(
                        new ExtensionClearCacheOption(
                            extension.Title, isChecked, this, extension));

                    HasExtensions = true;
                }
            }

            // While a run is in progress no scan starts, so the band counts stay zero.
            if (InProgress)
            {
                return;
            }

            // Cleared in the scan task's finally block.
            IsSearchingForFilesAndCalculatingTotalSize = true;
            // Passes this instance as the listener that receives the cleanable ids.
            repository.LoadCleanableFileIds(null, this);

            NotifyOfPropertyChange(nameof(TotalBytesPilot));
        }

        public bool HasExtensions { get; }

        public ObservableCollection<IToolbarItem> ToolbarItems { get; }
        
        public ObservableCollection<ClearCacheOption> Options { get; }

        /// <summary>
        /// Recomputed on each read, so a change notification must be raised whenever counts or
        /// check states change.
        /// </summary>
        public long TotalBytesPilot => Options.Where(o => o is ConditionalClearCacheOption && o.IsChecked).Sum(o => o.FilesSize);

        public long TotalBytesExtensions => Options.Where(o => o is ExtensionClearCacheOption && o.IsChecked).Sum(o => o.FilesSize);

        public int ProgressTotal
        {
            get { return _progressTotal; }
            set
            {
                _progressTotal = value;
                NotifyOfPropertyChange(nameof(ProgressTotal));
            }
        }

        public string DiskSymbol
        {
            get
            {
                return _diskSymbol;
            }
            set
            {
                _diskSymbol = value;
                NotifyOfPropertyChange(nameof(DiskSymbol));
            }
        }

        public bool IsSearchingForFilesAndCalculatingTotalSize { get; private set; }

        public bool InProgress
        {
            get { return _inProgress; }
            set {
                // The commands and the property notification fire only on a real change, but the
                // info text is refreshed on every assignment: shown while in progress, null
                // otherwise.
                if (_inProgress != value)
                {
                    _inProgress = value;
                    _stopCleaningCommand.RaiseCanExecuteChanged();
                    _runCleaningCommand.RaiseCanExecuteChanged();
                    NotifyOfPropertyChange(nameof(InProgress));
                }
                _settingListener.ChangeInfo(value ? Resources.CloseInfoText : null); 
            }

        }

        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }

            set { _progressValue = value; NotifyOfPropertyChange(nameof(ProgressValue)); NotifyOfPropertyChange(nameof(ProgressText)); }
        }

        /// <summary>
        /// The label beside the progress: a fixed text while Pilot files are deleted, the
        /// extension's title while an extension cleans, otherwise null.
        /// </summary>
        public string ProgressText
        {
            get
            {
                if (_commonCacheCleanerListener.InProgress)
                {
                    switch (_commonCacheCleanerListener.ActionInProgress)
                    {
                        case ClearingCacheFor.Pilot:
                            return Resources.FilesDeleted;
                        case ClearingCacheFor.Extensions when _commonCacheCleanerListener.CurrentClearingExtension != null:
                            return $"{_commonCacheCleanerListener.CurrentClearingExtension.Title} :";
                    }
                }
                return null;
            }
        }

        private bool CanStopCleaning()
        {
            return InProgress;
        }

        /// <summary>
        /// Only asks the shared listener to stop; InProgress is not changed here.
        /// </summary>
        private void StopCleaning()
        {
            _commonCacheCleanerListener.StopCleaning();
            _stopCleaningCommand.RaiseCanExecuteChanged();
        }

        private bool CanRunCleaning()
        {
            // Requires that no run is in progress and that at least one option is checked.
            return !InProgress && Options.Any(o => o.IsChecked);
        }

        private void RunCleaning()
        {
            // Set first so both commands update before the background filter starts.
            InProgress = true;
            var extOpts = new List<IClearCache>();
            var condOpts = new List<ConditionalClearCacheOption>();
            // Splits the checked options into extension handlers and size bands.
            foreach (var opt in Options.Where(o => o.IsChecked))
            {
                var extensionOpt = opt as ExtensionClearCacheOption;
                if (extensionOpt != null)
                {
                    extOpts.Add(extensionOpt.Extension);
                }
                else
                {
                    var optionClearCache = opt as ConditionalClearCacheOption;

                    if (optionClearCache != null)
                    {
                        condOpts.Add(optionClearCache);
                    }
                }
            }
            // Filters the collected ids on a background task and keeps an id if its disk size
            // satisfies any checked band; e.g. with only the 1 GiB band checked, a 300 MiB file is
            // left out.
            Task
                .Factory
                .StartNew(() => { lock (_files) { return _files.Where(f => condOpts.Any(o => o.Condition(_fileStorage.GetFileSizeOnDisk(f)))).ToList(); } })
                .ContinueWith((task =>
                {
                    // A failed filter is logged, and InProgress is reset on the UI thread because
                    // it raises command and property notifications.
                    if (task.IsFaulted)
                    {
                        LogManager.GetLogger(GetType()).Error(task.Exception);
                        _dialogService.UiThreadDispatcher.Invoke(() => { InProgress = false; });
                        return;
                    }
                    var toDelete = task.Result;

                    // Runs even when no file matched, so the checked extensions are still cleaned.
                    _commonCacheCleanerListener.RunCleaning(toDelete, extOpts);
                }));
        }

        /// <summary>
        /// Finds the drive holding the current cache path and shows its text with colons trimmed
        /// from both ends; DiskSymbol stays unset when the path has no root or no drive matches.
        /// </summary>
        private void SetCacheCurrentDrive(IClientSettingsService clientSettingsService, IEnumerable<DriveInfoEx> drives)
        {
            var cachePath = clientSettingsService.GetCurrentCachePath();
            var cacheDrive = Path.GetPathRoot(cachePath);
            if (cacheDrive == null)
                return;
            var currentDrive = drives.FirstOrDefault(x => string.Equals(x.Name, cacheDrive, StringComparison.InvariantCultureIgnoreCase));
            if (currentDrive != null)
                DiskSymbol = currentDrive.ToString().Trim(':');
        }

        #region ICleanableFileIdsListener

        /// <summary>
        /// The scan loop checks the token once per id and returns without publishing the counts it
        /// has not yet pushed.
        /// </summary>
        public void StopCalculation()
        {
            _calculation.Cancel();
        }

        void ICleanableFileIdsListener.UpdateCleanableFileIds(IEnumerable<Guid> fileIds)
        {
            var cancellationToken = _calculation.Token;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    var ids = fileIds as Guid[] ?? fileIds.ToArray();
                    // Ids are stored before sizing, so RunCleaning can filter them while sizing
                    // continues.
                    lock (_files) _files.AddRange(ids);
                    _runCleaningCommand.RaiseCanExecuteChanged();

                    var optionClearCaches = Options.OfType<ConditionalClearCacheOption>().ToList();

                    // Per-band counters are accumulated locally and added to the options in
                    // batches, avoiding a notification per file.
                    var counts = new long[optionClearCaches.Count];
                    var sizes = new long[optionClearCaches.Count];

                    var lastNotifyTime = Stopwatch.StartNew();
                    foreach (var id in ids)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // If a cleaning run starts mid-scan the loop stops, but the counts
                        // gathered so far are still published below.
                        if (_commonCacheCleanerListener.InProgress)
                        {
                            break;
                        }

                        // Ids whose file is no longer in storage are not counted.
                        if (!_fileStorage.Exists(id))
                        {
                            continue;
                        }
                        var fileSize = _fileStorage.GetFileSizeOnDisk(id);

                        for (var i = 0; i < optionClearCaches.Count; ++i)
                        {
                            if (optionClearCaches[i].Condition(fileSize))
                            {
                                ++counts[i];
                                sizes[i] += fileSize;
                            }
                        }

                        // E.g. a scan lasting one second pushes totals about five times, plus once
                        // after the loop.
                        if (lastNotifyTime.Elapsed >= NotifyInterval)
                        {
                            PublishSizes(optionClearCaches, counts, sizes);
                            lastNotifyTime.Restart();
                        }
                    }

                    PublishSizes(optionClearCaches, counts, sizes);
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex);
                }
                finally
                {
                    // Runs on completion, cancellation and error alike.
                    IsSearchingForFilesAndCalculatingTotalSize = false;
                }
            });
        }

        /// <summary>
        /// Adds the pending batch to each option and zeroes it, so the next publish does not count
        /// it twice; bands with no new files are skipped.
        /// </summary>
        private void PublishSizes(IReadOnlyList<ConditionalClearCacheOption> options, long[] counts, long[] sizes)
        {
            for (var i = 0; i < options.Count; ++i)
            {
                if (counts[i] == 0)
                    continue;

                options[i].FilesCount += counts[i];
                options[i].FilesSize += sizes[i];

                counts[i] = 0;
                sizes[i] = 0;
            }

            NotifyOfPropertyChange(nameof(TotalBytesPilot));
        }

        #endregion

        #region IProgressListener

        public void IncrementProgress(int count, int total)
        {
            // The total is set before the value, so the maximum is current when the value
            // notification fires.
            ProgressTotal = total;
            ProgressValue = count;
        }

        /// <summary>
        /// End of a cleaning run: leaves progress mode and starts a new scan of what remains.
        /// </summary>
        public void Finish()
        {
            InProgress = false;
            FinishClearProcess();
        }

        /// <summary>
        /// Unlike Finish, this keeps the current ids and counts and does not rescan.
        /// </summary>
        public void Cancel()
        {
            InProgress = false;
        }

        #endregion

        #region ICheckChangeListener

        /// <summary>
        /// True when the option states differ from those loaded when the dialog opened.
        /// </summary>
        public bool IsDataChanged { get; private set; }

        public void CheckedChange(bool isChecked)
        {
            NotifyOfPropertyChange(nameof(TotalBytesPilot));
            NotifyOfPropertyChange(nameof(TotalBytesExtensions));
            _runCleaningCommand.RaiseCanExecuteChanged();
            // Guards against calls made before Options is assigned.
            if (Options != null)
            {
                var currentOptionValues = Options
                    .Where(o => o is ConditionalClearCacheOption)
                    .Select(o => o.IsChecked).ToList();

                // Compared with the states loaded at open rather than the last saved ones, so
                // while any band differs, every toggle writes to the store.
                var optionsDataChanged = !currentOptionValues.SequenceEqual(_initOptionValues);
                if (optionsDataChanged)
                {
                    // Saved at once on each toggle, not on a separate save step.
                    _store.SetClearOptions(currentOptionValues);
                }

                var extensionOptions = new Dictionary<string, bool>();
                foreach (var o in Options.Where(o => o is ExtensionClearCacheOption))
                {
                    extensionOptions[o.Title] = o.IsChecked;
                }
                // Changed when there is no stored map, the title counts differ, or any stored
                // title is missing or has another value; e.g. a newly added extension alone makes
                // the counts differ.
                var extensionsDataChanged = _initExtOptionValues == null ||
                                            _initExtOptionValues.Count != extensionOptions.Count ||
                                            !_initExtOptionValues.All(o =>
                                                extensionOptions.ContainsKey(o.Key) &&
                                                extensionOptions[o.Key].Equals(o.Value));

                if (extensionsDataChanged)
                {
                    _store.SetExtensionsClearOptions(extensionOptions);

                }

                // Non-short-circuit OR; both flags are already computed.
                IsDataChanged = optionsDataChanged | extensionsDataChanged;

                _settingListener.RaiseCanSave();
            }
        }

        #endregion

        /// <summary>
        /// On the UI thread it clears the ids and zeroes the progress, then resets every option
        /// (extensions re-query their own info). It refreshes the totals and commands before
        /// starting a new repository load.
        /// </summary>
        private void FinishClearProcess()
        {
            _dialogService.UiThreadDispatcher.Invoke(() =>
            {
                lock (_files) _files.Clear();
                ProgressValue = 0;
                // Set again because a new load begins below; the new scan task clears it when it
                // ends.
                IsSearchingForFilesAndCalculatingTotalSize = true;

                foreach (var option in Options)
                {
                    option.ResetCounts();
                }

                NotifyOfPropertyChange(nameof(TotalBytesPilot));
                NotifyOfPropertyChange(nameof(TotalBytesExtensions));
                _runCleaningCommand.RaiseCanExecuteChanged();
                _stopCleaningCommand.RaiseCanExecuteChanged();

                _repository.LoadCleanableFileIds(null, this);
            });
        }
    }
}
