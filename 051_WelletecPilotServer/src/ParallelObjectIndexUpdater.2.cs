/*
 * Rebuilds search index entries for a set of object ids by loading each object through the caching
 * layer and passing it to the index. Up to ten ids are handled one after another; larger sets go
 * through the channel pipeline of the class summary. Completion flows forward: the producer
 * completes the id channel, then the method completes the object channel once all read workers
 * end, which stops the index workers. A fault in any worker completes both channels with its
 * exception so the other stages stop instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Утилита для параллельного пересчёта индекса поиска по объектам.
    ///
    /// Архитектура: двухстадийный pipeline через Channel&lt;T&gt;:
    ///   producer → idChannel → [P read worker] → objectChannel → [Q index worker]
    /// Backpressure автоматический: при полном канале writer блокируется на WriteAsync,
    /// поэтому фаза чтения не разгоняется выше, чем индекс успевает обновляться.
    /// Для маленьких батчов (≤ SMALL_BATCH_THRESHOLD) делает fast-path: последовательно.
    /// </summary>
    internal static class ParallelObjectIndexUpdater
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ParallelObjectIndexUpdater));

        private const int SMALL_BATCH_THRESHOLD = 10;
        private const int MAX_READ_WORKERS = 8;
        private const int MAX_INDEX_WORKERS = 4;
        private const int ID_CHANNEL_CAPACITY = 1024;
        private const int OBJECT_CHANNEL_CAPACITY = 256;

        public static Task UpdateAsync(
            IReadOnlyCollection<Guid> ids,
            ICachingLayer cachingLayer,
            IObjectSearchIndex index)
        {
            return ids.Count > SMALL_BATCH_THRESHOLD
                ? CatchUpObjectsPipelineAsync(ids, cachingLayer, index)
                : CatchUpObjectsSequentialAsync(ids, cachingLayer, index);
        }

        private static async Task CatchUpObjectsSequentialAsync(
            IReadOnlyCollection<Guid> ids,
            ICachingLayer cachingLayer,
            IObjectSearchIndex index)
        {
            foreach (var id in ids)
            {
                // Only a DObject result is indexed; null or any other result is skipped.
                if (await cachingLayer.GetObjectAsync(id) is DObject obj)
                {
                    index.Update(DChange.NChange(null, obj));
                }
            }
        }

        private static async Task CatchUpObjectsPipelineAsync(
            IReadOnlyCollection<Guid> ids,
            ICachingLayer cachingLayer,
            IObjectSearchIndex index)
        {
            var total = ids.Count;
            var readDop = Math.Min(MAX_READ_WORKERS, Math.Max(1, total));
            // ids.Count is above 10 here, so readDop is always 8. indexDop adds one worker per ten
            // ids up to four: 11 ids give 1, 25 ids give 25 / 10 = 2, and 40 or more give 4.
            var indexDop = Math.Min(MAX_INDEX_WORKERS, Math.Max(1, total / SMALL_BATCH_THRESHOLD));

            // One producer writes and several read workers take ids; Wait makes WriteAsync pause
            // while 1024 ids are buffered.
            var idChannel = Channel.CreateBounded<Guid>(new BoundedChannelOptions(ID_CHANNEL_CAPACITY)
            {
                SingleWriter = true,
                SingleReader = false,
                FullMode = BoundedChannelFullMode.Wait,
                AllowSynchronousContinuations = false
            });
            // Read workers write and index workers read at the same time, so neither side is
            // single; at most 256 loaded objects wait for indexing.
            var objectChannel = Channel.CreateBounded<INObject>(new BoundedChannelOptions(OBJECT_CHANNEL_CAPACITY)
            {
                SingleWriter = false,
                SingleReader = false,
                FullMode = BoundedChannelFullMode.Wait,
                AllowSynchronousContinuations = false
            });

            var producer = ProduceIdsAsync(ids, idChannel.Writer);
            var readTasks = StartReadWorkers(readDop, idChannel.Reader, objectChannel.Writer, cachingLayer);
            var indexTasks = StartIndexWorkers(indexDop, objectChannel.Reader, index);

            // A failed worker completes both channels, so stages waiting on them stop.
            foreach (var task in readTasks.Concat(indexTasks))
            {
                // TryComplete returns false on a completed channel, so the first fault's exception
                // is the one kept. Waiting readers then get that exception from WaitToReadAsync,
                // and WriteAsync fails for writers.
                _ = task.ContinueWith(t =>
                {
                    idChannel.Writer.TryComplete(t.Exception);
                    objectChannel.Writer.TryComplete(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            try
            {
                // The object channel is completed only after every read worker has stopped writing
                // to it. Without that completion the index workers would wait forever.
                await producer;
                await Task.WhenAll(readTasks);
                objectChannel.Writer.TryComplete();
                await Task.WhenAll(indexTasks);
            }
            catch (Exception ex)
            {
                // Completes both channels so no stage keeps waiting, logs, then rethrows to the
                // caller.
                idChannel.Writer.TryComplete(ex);
                objectChannel.Writer.TryComplete(ex);
                Logger.Error("CatchUpObjectsAsync pipeline failed.", ex);
                throw;
            }
        }

        private static async Task ProduceIdsAsync(IEnumerable<Guid> ids, ChannelWriter<Guid> writer)
        {
            try
            {
                foreach (var id in ids)
                {
                    await writer.WriteAsync(id);
                }
                writer.TryComplete();
            }
            catch (Exception ex)
            {
                writer.TryComplete(ex);
                throw;
            }
        }

        private static Task[] StartReadWorkers(
            int workerCount,
            ChannelReader<Guid> idReader,
            ChannelWriter<INObject> objectWriter,
            ICachingLayer cachingLayer)
        {
            var pool = new Task[workerCount];
            for (var i = 0; i < workerCount; i++)
            {
                pool[i] = Task.Run(async () =>
                {
                    // TryRead drains buffered ids without awaiting. WaitToReadAsync returns false
                    // once the channel is completed and empty, which ends the worker.
                    while (idReader.TryRead(out var id) ||
                           await idReader.WaitToReadAsync())
                    {
                        // WriteAsync waits while the object channel is full, which holds this
                        // stage to the pace of indexing.
                        if (await cachingLayer.GetObjectAsync(id) is not DObject obj) continue;
                        await objectWriter.WriteAsync(obj);
                    }
                });
            }
            return pool;
        }

        private static Task[] StartIndexWorkers(
            int workerCount,
            ChannelReader<INObject> objectReader,
            IObjectSearchIndex index)
        {
            var pool = new Task[workerCount];
            for (var i = 0; i < workerCount; i++)
            {
                pool[i] = Task.Run(async () =>
                {
                    while (objectReader.TryRead(out var obj) ||
                           await objectReader.WaitToReadAsync())
                    {
                        // obj is null on a pass where TryRead found nothing but WaitToReadAsync
                        // reported new data; skipping sends the loop back to TryRead.
                        if (obj == null) continue;
                        index.Update(DChange.NChange(null, obj));
                    }
                });
            }
            return pool;
        }
    }
}
