/*
 * Runs cache cleaning in two stages, local files through the local cache cleaner and then the
 * chosen extensions through the extensions cleaner. It forwards progress, finish and cancel to
 * weakly referenced subscribers. It subscribes itself to whichever cleaner is active, held in
 * _isListeningTo. When the local stage finishes, Finish starts the extension stage if there is
 * one; otherwise it clears the active cleaner and notifies listeners. A non-null _isListeningTo
 * means a run is in progress, and RunCleaning ignores calls during that time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK.ClearCache;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    using IProgressListener = Welletec.Pilot.LocalStorage.IProgressListener;
    public class CommonCacheCleanerListener : IProgressListener
    {
        private readonly ILocalCacheCleaner _localCacheCleaner;
        private readonly IExtensionsCacheCleaner _extensionsCacheCleaner;
        
        private int _processed;
        private int _processTotal;
        private List<IClearCache> _extensionsToClear;
        
        /// <summary>
        /// The current progress source, null when idle; only ChangeListening writes it.
        /// </summary>
        private volatile IProgressSubject _isListeningTo;
        private void ChangeListening(IProgressSubject listenTo)
        {
            // Unsubscribes from the previous source before subscribing to the new one, so at most
            // one cleaner reports here.
            _isListeningTo?.Unsubscribe(this);
            _isListeningTo = listenTo;
            _isListeningTo?.Subscribe(this);
        }

        public bool InProgress => _isListeningTo != null;
        /// <summary>
        /// Example: listening to the local cleaner gives Pilot, to the extensions cleaner
        /// Extensions, and idle gives None.
        /// </summary>
        public ClearingCacheFor ActionInProgress =>
            _isListeningTo != null
                ? (_isListeningTo is ILocalCacheCleaner
                    ? ClearingCacheFor.Pilot
                    : ClearingCacheFor.Extensions)
                : ClearingCacheFor.None;

        public IClearCache CurrentClearingExtension => _extensionsCacheCleaner?.CurrentClearingExtension;

        public CommonCacheCleanerListener(ILocalCacheCleaner localCacheCleaner, IExtensionsCacheCleaner extensionsCacheCleaner)
        {
            _localCacheCleaner = localCacheCleaner;
            _extensionsCacheCleaner = extensionsCacheCleaner;
        }
        
        public void RunCleaning(List<Guid> files, List<IClearCache> extensions)
        {
            if (_isListeningTo != null)
            {
                return;
            }
            
            ChangeListening(_localCacheCleaner);
            // Extensions are only stored here; they start after the local stage reports Finish.
            _extensionsToClear = extensions;
            
            foreach (var file in files)
            {
                _localCacheCleaner.AddFile(file);
            }
            
            _localCacheCleaner.Start();
        }
        
        private bool StartClearExtensions()
        {
            // A null cleaner or a null or empty list returns false, so Finish ends the run.
            if (_extensionsCacheCleaner != null && _extensionsToClear != null && _extensionsToClear.Any())
            {
                ChangeListening(_extensionsCacheCleaner);

                foreach (var extension in _extensionsToClear)
                {
                    _extensionsCacheCleaner.AddExtension(extension);
                }
                _extensionsCacheCleaner.Start();
                // Clearing the list makes the extension stage run at most once per RunCleaning.
                _extensionsToClear = null;
                
                return true;
            }
            
            return false;
        }
        public void StopCleaning()
        {
            // Listener state is left as is; it changes only on a later Finish or Cancel callback.
            _isListeningTo?.Stop();
        }

        #region IProgressListener

        public void IncrementProgress(int count, int total)
        {
            _processed = count;
            _processTotal = total;
            NotifyProgress();
        }

        public void Finish()
        {
            // Example: the local stage finishes with two extensions pending, so
            // StartClearExtensions switches to the extensions cleaner and listeners get no Finish
            // yet; when that cleaner finishes, the source is no longer the local cleaner and the
            // run ends.
            if (!(_isListeningTo is ILocalCacheCleaner) || !StartClearExtensions())
            {
                ChangeListening(null);

                NotifyFinish();
            }
        }

        public void Cancel()
        {
            ChangeListening(null);
            NotifyCanceled();
        }

        private void NotifyProgress()
        {
            // Iterates a snapshot; entries whose target has been collected are skipped.
            foreach (var listener in _listeners.ToList())
            {
                if (listener.TryGetTarget(out var target))
                {
                    target.IncrementProgress(_processed, _processTotal);
                }
            }
        }

        private void NotifyFinish()
        {
            foreach (var listener in _listeners.ToList())
            {
                if (listener.TryGetTarget(out var target))
                {
                    target.Finish();
                }
            }
        }

        private void NotifyCanceled()
        {
            foreach (var listener in _listeners.ToList())
            {
                if (listener.TryGetTarget(out var target))
                {
                    target.Cancel();
                }
            }
        }

        private readonly SynchronizedCollection<WeakReference<IProgressListener>> _listeners = new SynchronizedCollection<WeakReference<IProgressListener>>();
        
        public void Subscribe(IProgressListener progressListener)
        {
            // Weak references mean this listener does not keep subscribers alive.
            _listeners.Add(new WeakReference<IProgressListener>(progressListener));
            
            if (_isListeningTo != null)
            {
                // A subscriber joining mid-run immediately gets the last reported counts.
                progressListener.IncrementProgress(_processed, _processTotal);
            }
        }
        #endregion
    }
}
