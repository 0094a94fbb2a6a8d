using System;
using System.Linq;
using System.Windows.Input;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client.Dialogs.CacheManagement;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    using IProgressListener = Welletec.Pilot.LocalStorage.IProgressListener;
    using LocalCacheCleaner = Welletec.Pilot.VirtualFileSystem.LocalCacheCleaner;

    /// <summary>
    /// The options dialog's local cache part: the cache management's CacheSizeCalculator finds the
    /// cached files the repository allows to clean and adds up their size on disk; on CleanCommand
    /// the drive's LocalCacheCleaner deletes them from the file storage and tells the drive which
    /// files went, after which the size is counted again.
    /// </summary>
    public class LocalCacheCleanerViewModel : PropertyChangedBase, IProgressListener, IExceptionListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalCacheCleanerViewModel));

        private readonly IProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        private readonly IPilotStorage _pilotStorage;
        private readonly DelegateCommand _cleanCommand;
        private CacheSizeCalculator _calculator;
        private LocalCacheCleaner _cleaner;
        private LocalCacheCleanerState _state;
        private long _totalBytes;

        public LocalCacheCleanerViewModel(IProjectionsRepository repository, IFileStorage fileStorage, IPilotStorage pilotStorage)
        {
            _repository = repository;
            _fileStorage = fileStorage;
            _pilotStorage = pilotStorage;
            _cleanCommand = new DelegateCommand(Clean, () => State == LocalCacheCleanerState.None && _calculator != null && _calculator.Files.Count > 0);

            Calculate();
        }

        public LocalCacheCleanerState State
        {
            get { return _state; }
            private set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(State));
                _cleanCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The size on disk of the cleanable files found.
        /// </summary>
        public long TotalBytes
        {
            get { return _totalBytes; }
            private set
            {
                _totalBytes = value;
                NotifyOfPropertyChange(nameof(TotalBytes));
            }
        }

        public ICommand CleanCommand => _cleanCommand;

        private void Calculate()
        {
            State = LocalCacheCleanerState.SearchingForFiles;
            // The calculator tells every listener of every calculator; this one is followed
            // until its count ends.
            CacheSizeCalculator.ValueChanged += OnCalculatorValueChanged;
            var calculator = new CacheSizeCalculator(_repository, _fileStorage);
            _calculator = calculator;
            // The count may have finished before the calculator was kept.
            if (calculator.CheckFinish)
                OnCalculatorValueChanged(calculator, new CacheCalcEventArgs { CheckСompleted = true });
        }

        private void OnCalculatorValueChanged(object sender, CacheCalcEventArgs e)
        {
            if (sender != _calculator || !e.CheckСompleted)
                return;

            CacheSizeCalculator.ValueChanged -= OnCalculatorValueChanged;
            TotalBytes = _calculator.TotalBytes;
            State = LocalCacheCleanerState.None;
        }

        private void Clean()
        {
            State = LocalCacheCleanerState.Cleaning;
            _cleaner?.Dispose();
            _cleaner = new LocalCacheCleaner(() => _fileStorage, this, _pilotStorage);
            foreach (var id in _calculator.Files.ToList())
                _cleaner.AddFile(id);
            _cleaner.Subscribe(this);
            _cleaner.Start();
        }

        void IProgressListener.IncrementProgress(int count, int total)
        {
        }

        /// <summary>
        /// Counts again, so the size shows what is left.
        /// </summary>
        void IProgressListener.Finish()
        {
            Calculate();
        }

        /// <summary>
        /// A stopped clean counts nothing again; the size keeps its pre-clean value.
        /// </summary>
        void IProgressListener.Cancel()
        {
            State = LocalCacheCleanerState.None;
        }

        bool IExceptionListener.HandleError(Exception ex)
        {
            Logger.Error(ex);
            return true;
        }
    }
}
