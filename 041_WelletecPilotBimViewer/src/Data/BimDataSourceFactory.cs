/*
 * Keeps the repository, modifier, exception listener and coordination model updater given once,
 * and combines them with the per-call services each time it creates a coordination model or a
 * model part. Each created object gets a new change watcher of its own. A coordination model's
 * watcher also gets a utils object built on the caller's dispatcher, while a model part's watcher
 * uses only the repository and the listener.
 */
using System;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater;
using Welletec.Pilot.SDK;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data
{
    /// <summary>
    /// The plug-in's one factory of coordination models and model parts, over the client's
    /// repository and modifier.
    /// </summary>
    public class BimDataSourceFactory : IBimDataSourceFactory
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IExceptionListener _exceptionListener;
        private readonly ICoordinationModelUpdater _coordinationModelUpdater;

        public BimDataSourceFactory(IObjectsRepository repository, IObjectModifier modifier, IExceptionListener exceptionListener,
            ICoordinationModelUpdater coordinationModelUpdater)
        {
            _repository = repository;
            _modifier = modifier;
            _exceptionListener = exceptionListener;
            _coordinationModelUpdater = coordinationModelUpdater;
        }

        public CoordinationModel CreateCoordinationModel(IUpdateDataService updateDataService, IContextThreadDispatcher dispatcher,
            IFileProvider fileProvider, IFilesInUseContainer filesInUseContainer, IBimCacheInitializationService bimCacheInitializationService,
            IRebuildOperationsListener operationsListener)
        {
            // The factory passes itself as the first argument, and the modifier is not passed, so
            // this model gets no IObjectModifier from here.
            return new CoordinationModel(this, _repository, _coordinationModelUpdater, updateDataService, dispatcher,
                fileProvider, filesInUseContainer, bimCacheInitializationService, operationsListener,
                new BimCoordinationModelObjectChangeWatcher(_repository, _exceptionListener, new BimCoordinationModelWatcherUtils(_repository, dispatcher, _exceptionListener)));
        }

        public IModelPart CreateModelPart(IDataObject modelPart, Guid coordinationModelId, IUpdateDataService updateDataService,
            IFileProvider fileProvider, IFilesInUseContainer filesInUseContainer, IBimCacheInitializationService bimCacheInitializationService,
            IRebuildOperationsListener operationsListener)
        {
            // Model parts are made through BimModelPart.Create and do get the modifier.
            // coordinationModelId ties each part to its coordination model, and no dispatcher is
            // passed to parts.
            return BimModelPart.Create(modelPart, _repository, _modifier, updateDataService,
                new BimModelPartObjectChangeWatcher(_repository, _exceptionListener), _exceptionListener, fileProvider,
                filesInUseContainer, bimCacheInitializationService, coordinationModelId, operationsListener);
        }
    }
}
