/*
 * Clears extension caches one at a time on a serial task queue and reports progress through
 * ProgressSubject. AddExtension collects extensions in a blocking collection. Start enqueues a job
 * that drains it, running each extension's ExecuteClearCache while forwarding its progress events.
 * Stop calls the base Stop and asks the running extension to halt. The job ends with NotifyFinish
 * when the queue was drained, and otherwise with NotifyCanceled.
 */
using System;
using System.Collections.Concurrent;
using Welletec.Pilot.Common;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK.ClearCache;

namespace Welletec.Pilot.Client.LocalCacheCleaner
{
    public class ExtensionsCacheCleaner : ProgressSubject , Welletec.Pilot.ClientCore.IExtensionsCacheCleaner
    {
        private readonly IExceptionListener _exceptionListener;

        /// <summary>
        /// Volatile so that Stop and CurrentClearingExtension read the latest value written by the
        /// clearing job.
        /// </summary>
        private volatile IClearCache _clearingExtension = null;
        public IClearCache CurrentClearingExtension => _clearingExtension;

        private readonly BlockingCollection<IClearCache> _queue = new BlockingCollection<IClearCache>();
        private readonly TaskQueue _taskQueue = new TaskQueue();


        public ExtensionsCacheCleaner(IExceptionListener exceptionListener)
        {
            _exceptionListener = exceptionListener;
        }

        public void AddExtension(IClearCache extension)
        {
            if (_isDisposed)
                return;

            _queue.TryAdd(extension);
        }

        public override void Start()
        {
            _taskQueue.EnqueueAsync(()=>
            { 
                // A disposed cleaner returns here before the try block, so neither finish nor
                // cancel is notified.
                if (_isDisposed)
                    return;

                _inProgress = true;

                bool finished = false;

                try
                {
                    while (_queue.TryTake(out IClearCache extension))
                    {
                        // Checked before each extension. When progress is no longer active, the
                        // remaining extensions are discarded, so a later Start begins with an
                        // empty queue, and the job ends as canceled.
                        if (!_inProgress)
                        {
                            while (_queue.TryTake(out _)) { }

                            return;
                        }

                        _clearingExtension = extension;

                        extension.ClearCacheProgressChanged += Extension_ClearCacheProgressChanged;

                        try
                        {
                            extension.ExecuteClearCache();
                        }
                        finally
                        {
                            // The handler is detached even when ExecuteClearCache throws. The
                            // exception then ends the whole loop through the outer catch.
                            extension.ClearCacheProgressChanged -= Extension_ClearCacheProgressChanged;
                        }
                    }

                    finished = true;
                }
                catch (Exception e)
                {
                    _exceptionListener.HandleError(e);
                }
                finally
                {
                    _clearingExtension = null;

                    _inProgress = false;
                    if (finished)
                        NotifyFinish();
                    else
                        NotifyCanceled();
                }
            });
        }

        private void Extension_ClearCacheProgressChanged(object sender, ClearCacheProgressChangedEventArgs e)
        {
            // Progress mirrors only the current extension's own value and total, for example 3 of
            // 10, not a sum across extensions.
            _processed = e.ProgressValue;
            _total = e.ProgressTotal;
            NotifyProgress();
        }

        public override void Stop()
        {
            base.Stop();
            _clearingExtension?.StopClearCache();
        }
    }
}
