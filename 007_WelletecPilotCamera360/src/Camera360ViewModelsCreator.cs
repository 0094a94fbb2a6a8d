using System;
using System.Windows.Media.Media3D;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.Camera360.PlanRender;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// Creates the view models of one Camera360 tab over the services the tab was given.
    /// </summary>
    internal class Camera360ViewModelsCreator : ICamera360ViewModelsCreator, IPanoramaFactory
    {
        private readonly IXpsViewerFactory _xpsViewerFactory;
        private readonly IObjectModifier _modifier;
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider _fileProvider;
        private readonly IObjectCardControlProvider _cardProvider;
        private readonly ITypeConfigurationParser _typeConfigurationParser;
        private readonly SDK.ITransitionManager _transitionManager;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ICameraPositionObservable _cameraPositionObservable;

        public Camera360ViewModelsCreator(IXpsViewerFactory xpsViewerFactory, IObjectModifier modifier, IObjectsRepository repository,
            IFileProvider fileProvider, IObjectCardControlProvider cardProvider, ITypeConfigurationParser typeConfigurationParser,
            SDK.ITransitionManager transitionManager, IContextThreadDispatcher dispatcher, ICameraPositionObservable cameraPositionObservable)
        {
            _xpsViewerFactory = xpsViewerFactory;
            _modifier = modifier;
            _repository = repository;
            _fileProvider = fileProvider;
            _cardProvider = cardProvider;
            _typeConfigurationParser = typeConfigurationParser;
            _transitionManager = transitionManager;
            _dispatcher = dispatcher;
            _cameraPositionObservable = cameraPositionObservable;
        }

        public IPanoramaFactory GetPanoramaFactory()
        {
            return this;
        }

        public PlanRenderViewModel CreatePlanRenderViewModel(IPanoramaImageSelector panoramaImageSelector,
            IAnnotationCreatedListener annotationCreatedListener, ISearchService searchService)
        {
            return new PlanRenderViewModel(_xpsViewerFactory, _modifier, panoramaImageSelector, _cameraPositionObservable, _repository,
                _cardProvider, annotationCreatedListener, searchService);
        }

        public AlbumPlanSelectorViewModel CreateAlbumPlanSelectorViewModel(IPlanViewUpdater planViewUpdater, IPanoramaImageSelector panoramaImageSelector)
        {
            return new AlbumPlanSelectorViewModel(planViewUpdater, panoramaImageSelector);
        }

        public PanoramaRemarkViewModel PanoramaRemarkViewModel(IDataObject remark, IRemarksListUpdater remarksListUpdater, DateTime version)
        {
            return new PanoramaRemarkViewModel(remark, new CameraRemarksModifier(_modifier, _repository), _repository, remarksListUpdater,
                _cardProvider, _typeConfigurationParser, _transitionManager, version);
        }

        public PanoramaControlViewModel CreatePanoramaControlViewModel(IRemarksVisibilityService remarksVisibilityService,
            IAnnotationCreatedListener annotationCreatedListener)
        {
            return new PanoramaControlViewModel(this, new PanoramaPanoramaRemarksLoaderFactory(_repository), _repository, _dispatcher,
                remarksVisibilityService, annotationCreatedListener);
        }

        public NewPanoramaRemarkViewModel NewPanoramaRemarkViewModel(IType type, Point3D point, IDataObject parent, IRemarksListUpdater remarksListUpdater)
        {
            return new NewPanoramaRemarkViewModel(type, point, parent, new CameraRemarksModifier(_modifier, _repository), _repository,
                remarksListUpdater, _cardProvider, _typeConfigurationParser, _transitionManager);
        }

        public VersionsViewModel CreateVersionsViewModel()
        {
            return new VersionsViewModel(_fileProvider);
        }
    }
}
