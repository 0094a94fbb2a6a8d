using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    /// <summary>
    /// The options dialog's local cache part: finds the cached files the repository allows to clean,
    /// adds up their size on disk, and on CleanCommand deletes them from the file storage and tells
    /// the drive which files went.
    /// </summary>
    public class LocalCacheCleanerViewModel : PropertyChangedBase, ICleanableFileIdsListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalCacheCleanerViewModel));

        private readonly IFileStorage _fileStorage;
        private readonly IPilotStorage _pilotStorage;
        private readonly DelegateCommand _cleanCommand;
        private readonly Dictionary<Guid, long> _files = new Dictionary<Guid, long>();
        private LocalCacheCleanerState _state;
        private long _totalBytes;

        public LocalCacheCleanerViewModel(IProjectionsRepository repository, IFileStorage fileStorage, IPilotStorage pilotStorage)
        {
            _fileStorage = fileStorage;
            _pilotStorage = pilotStorage;
            _cleanCommand = new DelegateCommand(Clean, () => State == LocalCacheCleanerState.None && _files.Count > 0);

            State = LocalCacheCleanerState.SearchingForFiles;
            repository.LoadCleanableFileIds(null, this);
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

        void ICleanableFileIdsListener.UpdateCleanableFileIds(IEnumerable<Guid> fileIds)
        {
            State = LocalCacheCleanerState.CalculatingTotalSize;
            Task.Run(() =>
            {
                try
                {
                    foreach (var id in fileIds)
                    {
                        if (_fileStorage.Exists(id))
                            _files[id] = _fileStorage.GetFileSizeOnDisk(id);
                    }
                    TotalBytes = _files.Values.Sum();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    State = LocalCacheCleanerState.None;
                }
            });
        }

        private void Clean()
        {
            State = LocalCacheCleanerState.Cleaning;
            Task.Run(() =>
            {
                var cleared = new List<Guid>();
                try
                {
                    foreach (var id in _files.Keys)
                    {
                        if (_fileStorage.DeleteFile(id))
                            cleared.Add(id);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    _pilotStorage.NotifyFilesCleared(cleared);
                    foreach (var id in cleared)
                        _files.Remove(id);
                    TotalBytes = _files.Values.Sum();
                    State = LocalCacheCleanerState.None;
                }
            });
        }
    }
}
