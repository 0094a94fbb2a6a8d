/*
 * Loads objects by id through the caching layer and sends each one found to the search index as an
 * update built from null and the object. Batches of up to SMALL_BATCH_THRESHOLD ids are handled
 * one at a time. Larger batches go through a three-stage pipeline: one producer writes ids into a
 * bounded channel, read workers fetch the objects into a second bounded channel, and index workers
 * apply them. Ids whose object comes back null are skipped in both paths. A fault in any stage
 * completes both channels with the error and is rethrown through the returned task.
 */
using System.Linq;
using System.Threading.Channels;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using log4net;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server;

internal static class ParallelObjectIndexUpdater
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ParallelObjectIndexUpdater));

    private const int SMALL_BATCH_THRESHOLD = 10;
    private const int MAX_READ_WORKERS = 8;
    private const int MAX_INDEX_WORKERS = 4;
    private const int ID_CHANNEL_CAPACITY = 1024;
    private const int OBJECT_CHANNEL_CAPACITY = 256;

    public static Task UpdateAsync(IReadOnlyCollection<Guid> ids, ICachingLayer cachingLayer, IObjectSearchIndex index)
    {
        // A batch of exactly 10 ids still takes the sequential path; 11 or more use the pipeline.
        return ids.Count <= SMALL_BATCH_THRESHOLD
            ? CatchUpObjectsSequentialAsync(ids, cachingLayer, index)
            : CatchUpObjectsPipelineAsync(ids, cachingLayer, index);
    }

    private static async Task CatchUpObjectsSequentialAsync(IReadOnlyCollection<Guid> ids, ICachingLayer cachingLayer,
        IObjectSearchIndex index)
    {
        foreach (var id in ids)
        {
            var obj = await cachingLayer.GetObjectAsync(id);
            if (obj is null)
                continue;
            // Updates here run one after another, in the order the collection yields the ids.
            index.Update(DChange.NChange(null, obj));
        }
    }

    private static async Task CatchUpObjectsPipelineAsync(IReadOnlyCollection<Guid> ids, ICachingLayer cachingLayer,
        IObjectSearchIndex index)
    {
        var totalCount = ids.Count;

        // With 25 ids this gives min(8, 25) = 8 read workers; the floor of 1 only matters for an
        // empty collection.
        var readWorkers = Math.Min(MAX_READ_WORKERS, Math.Max(1, totalCount));
        // One index worker per ten ids, at least one and at most four: 11 ids give 1, 25 ids give
        // 25 / 10 = 2, and 40 or more give 4.
        var indexWorkers = Math.Min(MAX_INDEX_WORKERS, Math.Max(1, totalCount / SMALL_BATCH_THRESHOLD));

        // Only ProduceIdsAsync writes ids, hence SingleWriter; with FullMode Wait the producer
        // pauses once ID_CHANNEL_CAPACITY ids are buffered, until read workers catch up.
        var idChannel = Channel.CreateBounded<Guid>(new BoundedChannelOptions(ID_CHANNEL_CAPACITY)
        {
            SingleWriter = true,
            SingleReader = false,
            FullMode = BoundedChannelFullMode.Wait,
            AllowSynchronousContinuations = false,
        });

        // Many read workers write and many index workers read; once OBJECT_CHANNEL_CAPACITY
        // objects are waiting, read workers block in WriteAsync, which bounds how many loaded
        // objects are held at once.
        var objectChannel = Channel.CreateBounded<INObject>(new BoundedChannelOptions(OBJECT_CHANNEL_CAPACITY)
        {
            SingleWriter = false,
            SingleReader = false,
            FullMode = BoundedChannelFullMode.Wait,
            AllowSynchronousContinuations = false,
        });

        var produceIdsTask = ProduceIdsAsync(ids, idChannel.Writer);
        var readTasks = StartReadWorkers(readWorkers, idChannel.Reader, objectChannel.Writer, cachingLayer);
        var indexTasks = StartIndexWorkers(indexWorkers, objectChannel.Reader, index);

        // A failed worker completes both channels so that stages waiting on them stop.
        foreach (var task in readTasks.Concat(indexTasks))
        {
            _ = task.ContinueWith(t =>
            {
                // If a channel is already complete, TryComplete just returns false, so several
                // faulting workers and the catch block below can all call it.
                idChannel.Writer.TryComplete(t.Exception);
                objectChannel.Writer.TryComplete(t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        try
        {
            // The producer completes the id channel itself, which lets the read workers' loops end
            // once they have drained it.
            await produceIdsTask;
            await Task.WhenAll(readTasks);

            // This must wait until every read worker has finished, because a WriteAsync on an
            // already completed channel throws.
            objectChannel.Writer.TryComplete();

            // Index workers stop after draining whatever objects are still buffered in the
            // completed channel.
            await Task.WhenAll(indexTasks);
        }
        catch (Exception ex)
        {
            idChannel.Writer.TryComplete(ex);
            objectChannel.Writer.TryComplete(ex);
            // The error is logged and rethrown, so callers of UpdateAsync still see it.
            Logger.Error($"CatchUpObjectsAsync pipeline failed.", ex);
            throw;
        }
    }

    private static async Task ProduceIdsAsync(IEnumerable<Guid> ids, ChannelWriter<Guid> writer)
    {
        try
        {
            foreach (var id in ids)
            {
                // Waits here while the id channel is full.
                await writer.WriteAsync(id);
            }

            writer.TryComplete();
        }
        catch (Exception ex)
        {
            // Completing with the exception ends the read workers' waits with that error instead
            // of leaving them blocked; the rethrow then faults produceIdsTask.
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
        var tasks = new Task[workerCount];
        for (var i = 0; i < workerCount; i++)
        {
            tasks[i] = Task.Run(async () =>
            {
                // WaitToReadAsync returns false once the channel is completed and empty, which
                // ends this worker; the inner TryRead loop drains every id already buffered before
                // waiting again.
                while (await idReader.WaitToReadAsync())
                {
                    while (idReader.TryRead(out var id))
                    {
                        var obj = await cachingLayer.GetObjectAsync(id);
                        if (obj is null)
                        {
                            continue;
                        }

                        // Blocks while the object channel is full, so reading slows down to the
                        // pace of indexing.
                        await objectWriter.WriteAsync(obj);
                    }
                }
            });
        }

        return tasks;
    }

    private static Task[] StartIndexWorkers(
        int workerCount,
        ChannelReader<INObject> objectReader,
        IObjectSearchIndex index)
    {
        var tasks = new Task[workerCount];
        for (var i = 0; i < workerCount; i++)
        {
            tasks[i] = Task.Run(async () =>
            {
                while (await objectReader.WaitToReadAsync())
                {
                    while (objectReader.TryRead(out var obj))
                    {
                        // When more than one index worker runs, Update is called from several
                        // threads at the same time.
                        index.Update(DChange.NChange(null, obj));
                    }
                }
            });
        }

        return tasks;
    }
}
