/*
 * Extension helpers that find a point cloud file on a data object, read its ancestor ids, and turn
 * a repository subscription into a Task. The Task completes once each requested object has settled
 * as Loaded or NonExistent, with notifications observed on a dispatcher at Background priority.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.BimViewer.Data
{
    internal static class ObjectsExtensions
    {
        /// <summary>
        /// Picks the last matching file in the actual snapshot, or null if none ends with either
        /// extension; the match is case-sensitive.
        /// </summary>
        public static IFile GetPointCloudFile(this IDataObject obj)
        {
            return obj.ActualFileSnapshot.Files.LastOrDefault(x => x.Name.EndsWith(".cloudbm2") || x.Name.EndsWith(".cloudbm"));
        }

        /// <summary>
        /// The ids of the object's ancestors, which the plug-in loader's data objects carry; null
        /// for an object without them.
        /// </summary>
        public static IReadOnlyCollection<Guid> Context(this IDataObject obj)
        {
            return (obj as Welletec.Pilot.PluginLoader.CrossDomainObjects.PluginDataObject)?.Context;
        }

        /// <summary>
        /// Получить объекты с указанного репозитория объектов.
        /// </summary>
        /// <remarks>Если объект не был получен, он будут отсутствовать в возвращаемом массиве</remarks>
        public static Task<IList<IDataObject>> GetObjectsAsync(this IObjectsRepository repository, Guid[] ids, IContextThreadDispatcher dispatcher, CancellationToken ct = default(CancellationToken))
        {
            // Returning the CancellationTokenRegistration as the subscription's disposable removes
            // the callback when the subscription ends.
            var cancelled = Observable.Create<IDataObject>(o => ct.Register(o.OnCompleted));
            var scheduler = new DispatcherScheduler(dispatcher, DispatcherPriority.Background);

            // Duplicates are removed so that Take counts each id once. For ids {a, a, b}, keys has
            // 2 entries; if the stream emits a Loading, a Loaded, then b NonExistent, the filter
            // keeps the last two, Take(2) completes, and only a is returned.
            var keys = ids.Distinct().ToList();
            return repository.SubscribeObjects(keys)
                .TakeUntil(cancelled)
                .ObserveOn(scheduler)
                .Where(o => o.State == DataState.Loaded || o.State == DataState.NonExistent)
                .Distinct(o => o.Id)
                .Take(keys.Count)
                .Where(o => o.State == DataState.Loaded)
                .ToList()
                .ToTask(ct);
        }

        /// <summary>
        /// Получить объект с указанного репозитория объектов.
        /// </summary>
        public static Task<IDataObject> GetObjectAsync(this IObjectsRepository repository, Guid id, IContextThreadDispatcher dispatcher, CancellationToken ct = default(CancellationToken))
        {
            var cancelled = Observable.Create<IDataObject>(o => ct.Register(o.OnCompleted));
            var scheduler = new DispatcherScheduler(dispatcher, DispatcherPriority.Background);

            // Unlike the list version, this returns the first settled object even when its state
            // is NonExistent; FirstOrDefaultAsync gives null if the stream completes first.
            return repository.SubscribeObjects(new[] { id })
                .TakeUntil(cancelled)
                .ObserveOn(scheduler)
                .Where(o => o.State == DataState.Loaded || o.State == DataState.NonExistent)
                .FirstOrDefaultAsync().ToTask(ct);
        }
    }
}
