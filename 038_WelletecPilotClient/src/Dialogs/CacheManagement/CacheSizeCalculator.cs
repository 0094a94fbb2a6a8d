/*
 * Totals the on-disk size of the files that the projections repository reports as cleanable.
 * Construction asks the repository to load cleanable ids, with this instance as the listener. Each
 * UpdateCleanableFileIds callback appends the ids on a background task and adds each file's disk
 * size to TotalBytes. It then sets CheckFinish, which raises the static ValueChanged event with
 * the completion flag. An error during the pass is logged and CheckFinish is left unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using log4net;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    class CacheSizeCalculator: PropertyChangedBase, ICleanableFileIdsListener, ICheckChangeListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        public long _totalBytes;
        public bool _checkFinish;
        private readonly List<Guid> _files = new List<Guid>();

        /// <summary>
        /// Static, so subscribers hear from every instance; the empty delegate lets Invoke run
        /// without a null check.
        /// </summary>
        public static EventHandler<CacheCalcEventArgs> ValueChanged = delegate { };

        public CacheSizeCalculator(IProjectionsRepository repository, IFileStorage fileStorage)
        {
            _repository = repository;
            _fileStorage = fileStorage;
            _checkFinish = false;
            // Starts the load at once; a null repository skips it, leaving TotalBytes at zero and
            // CheckFinish false.
            InitializeCacheSizeCalculator(_repository);

        }

        public long TotalBytes
        {
            get { return _totalBytes; }
            
        }

        /// <summary>
        /// The cleanable files found.
        /// </summary>
        public IReadOnlyList<Guid> Files
        {
            get { return _files; }
        }

        public bool CheckFinish
        {
            get { return _checkFinish; }
            set 
            { 
                _checkFinish = value;
                // Raised on every assignment, not only on change, and on the background task's
                // thread when set from UpdateCleanableFileIds.
                ValueChanged.Invoke(this, new CacheCalcEventArgs() { CheckСompleted = _checkFinish });
            }
        }

        void InitializeCacheSizeCalculator(IProjectionsRepository repository)
        {
            repository?.LoadCleanableFileIds(null, this);
        }


        public void UpdateCleanableFileIds(IEnumerable<Guid> fileIds)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Materializes the sequence once so it is not enumerated twice.
                    var ids = fileIds as Guid[] ?? fileIds.ToArray();
                    _files.AddRange(ids);
                    foreach (var id in ids)
                    {
                        var fileSize = _fileStorage.GetFileSizeOnDisk(id);
                        _totalBytes += fileSize;
                    }

                    // Reached only if every size lookup succeeded.
                    CheckFinish = true;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex);
                }
            });
        }

        public void CheckedChange(bool isChecked)
        {
        }
    }
}
