using System;
using Welletec.Pilot.Bim.SDK.ModelStorage;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.SDK.Storage
{
    /// <summary>
    /// Storage of one model; loads once the repository first reports the model object, and keeps
    /// the object each later report brings.
    /// </summary>
    public class ModelStorage : IModelStorage, IDisposable
    {
        private readonly IObjectsRepository _repository;
        private readonly IDisposable _modelSubscription;
        private IDataObject _model;

        public ModelStorage(IObjectsRepository repository, IFileProvider fileProvider, Guid modelId)
        {
            _repository = repository;
            ModelId = modelId;
            _modelSubscription = _repository.SubscribeObjects(new[] { ModelId }).Subscribe(OnModelUpdated);
        }

        public Guid ModelId { get; }

        public bool IsLoaded { get; private set; }

        public event EventHandler Loaded;

        private void OnModelUpdated(IDataObject model)
        {
            _model = model;
            // Loaded is raised on the first report only.
            if (IsLoaded)
                return;
            IsLoaded = true;
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _modelSubscription.Dispose();
        }
    }
}
