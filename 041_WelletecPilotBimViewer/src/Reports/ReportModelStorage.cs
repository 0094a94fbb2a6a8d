/*
 * Creates the model storage for one model and blocks the caller until that storage reports it has
 * loaded, then hands it back.
 */
using System;
using System.Threading;
using Welletec.Pilot.Bim.SDK.ModelStorage;
using Welletec.Pilot.BimViewer.SDK.Storage;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Reports
{
    public class ReportModelStorage
    {
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider _fileProvider;
        private readonly Guid _modelId;
        private IModelStorage _modelStorage;
        /// <summary>
        /// Single-use: once set by the first load it stays set, so the wait in InitStorage does not
        /// block again afterwards.
        /// </summary>
        private readonly ManualResetEventSlim _loadedEvent = new ManualResetEventSlim(false);

        public ReportModelStorage(IObjectsRepository repository, IFileProvider fileProvider, Guid id)
        {
            _repository = repository;
            _fileProvider = fileProvider;
            _modelId = id;
        }

        public IModelStorage InitStorage()
        {
            _modelStorage = new ModelStorage(_repository, _fileProvider, _modelId);
            // The handler is attached before IsLoaded is checked, so a load that ends between
            // the subscription and the check still sets the event.
            _modelStorage.Loaded += OnLoaded;
            if (!_modelStorage.IsLoaded)
            {
                // Waits with no timeout, so the caller stays blocked until the storage raises
                // Loaded.
                _loadedEvent.Wait();
            }
            else
            {
                // Already loaded, so the handler is detached at once and no wait is needed.
                _modelStorage.Loaded -= OnLoaded;
            }

            return _modelStorage;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            _loadedEvent.Set();
            // The handler detaches itself after the first Loaded, so a later raise does not call
            // it again.
            _modelStorage.Loaded -= OnLoaded;
        }
    }
}
