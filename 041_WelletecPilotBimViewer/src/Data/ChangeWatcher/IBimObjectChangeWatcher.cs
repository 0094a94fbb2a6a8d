/*
 * Declares a disposable watcher, generic over its listener class, that subscribes listeners to
 * objects by id and serves as both type providers.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    public interface IBimObjectChangeWatcherListener
    {
        /// <summary>
        /// Reports asynchronously that a watched object is no longer available.
        /// </summary>
        Task OnBimObjectIsUnavailable(IDataObject dataObject);
    }

    public interface
        IBimObjectChangeWatcher<TListener> : IBimCoordinationModelTypeProvider, IBimModelPartTypeProvider, IDisposable
        where TListener : class, IBimObjectChangeWatcherListener
    {
        void Subscribe(Guid objectId, TListener listener);

        /// <summary>
        /// Takes only an id and no listener, unlike Subscribe.
        /// </summary>
        void TrySubscribe(Guid objectId);

        void Unsubscribe();

        void Unsubscribe(Guid objectId);

        bool IsDeletedOrForbidden(IDataObject dataObject);
    }
}
