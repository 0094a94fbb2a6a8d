/*
 * Finds the project's child object whose type is the repository type named bim_object, and returns
 * a task that completes once that object arrives through a repository subscription as loaded and
 * alive. The loader is itself the subscription's observer, so OnNext and OnError settle the
 * completion source held in a field shared across calls. When the type or the child is missing,
 * the call returns an already completed task holding null and subscribes to nothing.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.BimViewer.Data
{
    [Export(typeof(IBimObjectLoader))]
    class BimObjectLoader : IBimObjectLoader, IObserver<IDataObject>
    {
        private const string BIM_OBJECT_TYPE_NAME = "bim_object";

        private readonly IObjectsRepository _repository;
        private TaskCompletionSource<IDataObject> _tcs;
        private IDisposable _bimObjectSubscription;
        private readonly IType _bimObjectType;

        [ImportingConstructor]
        public BimObjectLoader(IObjectsRepository repository)
        {
            _repository = repository;
            // The type is looked up once; if it is null, every call returns null before
            // subscribing.
            _bimObjectType = _repository.GetType(BIM_OBJECT_TYPE_NAME);
        }

        public Task<IDataObject> GetBimObjectAsync(IDataObject project)
        {
            // Each call replaces the shared completion source; an earlier call still pending is
            // cancelled and its subscription released.
            _bimObjectSubscription?.Dispose();
            _tcs?.TrySetCanceled();
            _tcs = new TaskCompletionSource<IDataObject>();
            if (_bimObjectType == null)
            {
                return Task.FromResult((IDataObject)null);
            }

            // TypesByChildren pairs child ids with type ids; FirstOrDefault gives Guid.Empty when
            // no child has the BIM type.
            var bimObjectId = project.TypesByChildren.Where(o => o.Value == _bimObjectType.Id).Select(o => o.Key).FirstOrDefault();
            if (bimObjectId == Guid.Empty)
            {
                return Task.FromResult((IDataObject)null);
            }

            _bimObjectSubscription = _repository.SubscribeObjects(new[] { bimObjectId }).Subscribe(this);
            return _tcs.Task;
        }

        public void OnNext(IDataObject value)
        {
            // Notifications that are not loaded, of another type, or not alive are skipped, and
            // the task stays pending.
            if (value.State != DataState.Loaded)
            {
                return;
            }

            if (value.Type.Id != _bimObjectType.Id)
                return;

            if (value.ObjectStateInfo.State != ObjectState.Alive)
                return;

            // The subscription is released before the result is set, so no further notifications
            // arrive for this request.
            _bimObjectSubscription?.Dispose();
            _tcs.TrySetResult(value);
        }

        public void OnError(Exception error)
        {
            // An error faults the current task; OnCompleted leaves it pending.
            _tcs.TrySetException(error);
        }

        public void OnCompleted()
        {
        }
    }

    public interface IBimObjectLoader
    {
        Task<IDataObject> GetBimObjectAsync(IDataObject project);
    }
}
