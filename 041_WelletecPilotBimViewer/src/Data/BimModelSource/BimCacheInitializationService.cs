using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /** Выполняет запуск потока инициализации кэша изображения в модели Bim
     *  Предотвращает запуск второго потока инициализации кэша для одного BimModel
     */
    class BimCacheInitializationService : IBimCacheInitializationService, IDisposable
    {
        private readonly Action<Exception> _handleError;
        private ConcurrentDictionary<Guid, Task> _initializationQueue = new ConcurrentDictionary<Guid, Task>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private Object _lock = new Object();
        public BimCacheInitializationService(Action<Exception> handleError)
        {
            _handleError = handleError;
        }

        /** Запускает поток инициализации кэша изображения для указанного Id,
         *  только если поток еще не запущен
         */
        public Task RunSingle(Guid id, Action method)
        {
            // The lock makes the lookup and the insert a single step, so two callers never start a
            // build for the same id.
            lock (_lock)
            {
                // A build already running for this id is handed back instead of starting a second
                // one.
                if (_initializationQueue.TryGetValue(id, out var task))
                    return task;

                // The chain removes the id once the method ends, even after a fault, so a later
                // call can start again. The final continuation reports only faults of the removal
                // step itself.
                task = Task.Run(method, _cts.Token)
                           .ContinueWith(t =>
                           {
                               if (t.IsFaulted)
                                   _handleError(t.Exception);
                               lock (_lock)
                                   return _initializationQueue.TryRemove(id, out var ts);
                           })
                           .ContinueWith(t => { if (t.IsFaulted) _handleError(t.Exception); },
                               _cts.Token, TaskContinuationOptions.None, TaskScheduler.Current);
                //и добавляем Id модели, на случай очистки кэша
                _initializationQueue.TryAdd(id, task); 

                return task;
            }
        }

        /// <summary>
        /// Only forgets tracked builds; tasks already running are neither cancelled nor awaited.
        /// </summary>
        public void Dispose()
        {
            _initializationQueue.Clear();
        }
    }
}
