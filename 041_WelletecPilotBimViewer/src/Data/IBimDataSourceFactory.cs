/*
 * Declares the two creation calls of the data layer: a coordination model built on a dispatcher,
 * and model parts tied to a coordination model by its id. The caller supplies the file, in-use,
 * cache-initialization and rebuild-listener services for each call, so an implementation keeps
 * only the state shared by all of them.
 */
using System;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    /// <summary>
    /// Makes a viewer tab's coordination model and the model parts it loads.
    /// </summary>
    public interface IBimDataSourceFactory
    {
        CoordinationModel CreateCoordinationModel(IUpdateDataService updateDataService, IContextThreadDispatcher dispatcher,
            IFileProvider fileProvider, IFilesInUseContainer filesInUseContainer, IBimCacheInitializationService bimCacheInitializationService,
            IRebuildOperationsListener operationsListener);

        IModelPart CreateModelPart(IDataObject modelPart, Guid coordinationModelId, IUpdateDataService updateDataService,
            IFileProvider fileProvider, IFilesInUseContainer filesInUseContainer, IBimCacheInitializationService bimCacheInitializationService,
            IRebuildOperationsListener operationsListener);
    }
}
