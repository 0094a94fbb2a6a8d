/*
 * Defines the shared state of one clearing choice in the cache dialog: a title, a checked flag,
 * and the count and total size of the files it covers, each raising property-change notifications.
 * Toggling IsChecked also forwards the new value to a listener so the owner can recompute totals
 * and save choices. Also declares the event data that carries the completion flag of a cache-size
 * calculation.
 */
using System;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    public abstract class ClearCacheOption : PropertyChangedBase
    {
        readonly ICheckChangeListener _checkChangeListener;

        long _filesCount;
        long _filesSize;
        bool _isChecked;

        protected ClearCacheOption(string title, bool isChecked, ICheckChangeListener checkChangeListener)
        {
            Title = title;
            // Assigned before the listener field is set, so the initial value is not reported to
            // the listener.
            IsChecked = isChecked;
            _checkChangeListener = checkChangeListener;
        }

        public string Title { get; }

        public long FilesCount
        {
            get { return _filesCount; }
            set
            {
                _filesCount = value;
                NotifyOfPropertyChange(nameof(FilesCount));
            }
        }

        public long FilesSize
        {
            get { return _filesSize; }
            set
            {
                _filesSize = value;
                NotifyOfPropertyChange(nameof(FilesSize));
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
                _checkChangeListener?.CheckedChange(value);
            }
        }


        /// <summary>
        /// Zeroes both counters; a subclass can override this to reload its counts instead.
        /// </summary>
        public virtual void ResetCounts()
        {
            FilesCount = 0;
            FilesSize = 0;
        }
    }

    public class CacheCalcEventArgs : EventArgs
    {
        public bool CheckСompleted { get; set; }

        public CacheCalcEventArgs()
        {
        }
    }
}
