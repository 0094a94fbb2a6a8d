/*
 * Hosts the XPS plan viewer, filtered to 360-photo points, and supplies its click-point context
 * menu for adding those points. UpdateView must run before the menu or the creator can work. It
 * builds the annotation handler, obtains the viewer control and its interaction, and creates a
 * Photo360Creator tied to that handler. It also records the shown plan. Menu clicks create a
 * point, reload the plan, and notify the created-listener.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using Welletec.Pilot.Camera360.Properties;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Controls;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.Camera360.PlanRender
{
    class PlanRenderViewModel : PropertyChangedBase, IPlanViewUpdater, IMenu<XpsRenderClickPointContext>
    {
        private readonly IXpsViewerFactory _viewerFactory;
        private readonly IObjectModifier _modifier;
        private readonly IPanoramaImageSelector _panoramaImageSelector;
        private readonly ICameraPositionObservable _cameraPositionObservable;
        private readonly IObjectsRepository _repository;
        private readonly IAnnotationCreatedListener _createdListener;
        private readonly IObjectCardControlProvider _objectCardControlProvider;
        private bool _isDocumentShown;
        private FrameworkElement _xpsViewerControl;
        private IDataObject _document;
        private ISearchService _searchService;
        private Photo360Creator _photo360Creator;
        private Camera360XpsAnnotationHandler _xpsAnnotationHandler;
        /// <summary>
        /// This value is only read when UpdateView builds the annotation handler, so a change takes
        /// effect at the next UpdateView.
        /// </summary>
        private double _planDeviationFromNorth;

        public const string ADD_EMPTY_PHOTO360_POINT = "mniAddEmptyPhoto360Point";
        public const string ADD_PHOTO360_POINT = "mniAddPhoto360Point";

        private readonly DelegateCommand _zoomInCommand;
        private readonly DelegateCommand _zoomOutCommand;
        private readonly DelegateCommand _zoomToFitCommand;
        private readonly PanoramaOpener _panoramaOpener;

        public PlanRenderViewModel(IXpsViewerFactory viewerFactory,
            IObjectModifier modifier,
            IPanoramaImageSelector panoramaImageSelector,
            ICameraPositionObservable cameraPositionObservable,
            IObjectsRepository repository,
            IObjectCardControlProvider objectCardControlProvider,
            IAnnotationCreatedListener createdListener,
            ISearchService searchService)
        {
            _viewerFactory = viewerFactory;
            _modifier = modifier;
            _panoramaImageSelector = panoramaImageSelector;
            _cameraPositionObservable = cameraPositionObservable;
            _repository = repository;
            _objectCardControlProvider = objectCardControlProvider;
            _createdListener = createdListener;
            _searchService = searchService;
            _panoramaOpener = new PanoramaOpener();

            // The null-conditional calls make these commands no-ops until UpdateView has supplied
            // a viewer.
            _zoomInCommand = new DelegateCommand(() => XpsInteraction?.ZoomIn());
            _zoomOutCommand = new DelegateCommand(() => XpsInteraction?.ZoomOut());
            _zoomToFitCommand = new DelegateCommand(() => XpsInteraction?.ZoomToFit(1));
        }

        public FrameworkElement XpsViewerControl
        {
            get { return _xpsViewerControl; }
            private set
            {
                _xpsViewerControl = value;
                NotifyOfPropertyChange("XpsViewerControl");
            }
        }

        public bool IsDocumentShown
        {
            get { return _isDocumentShown; }
            set
            {
                _isDocumentShown = value;
                NotifyOfPropertyChange("IsDocumentShown");
            }
        }

        public void UpdatePlanDeviationFromNorth(double deviationFromNorth)
        {
            _planDeviationFromNorth = deviationFromNorth;
        }

        public void UpdateView(IDataObject plan)
        {
            var camera360Type = _repository.GetType("doc_photo360");
            // A new handler and creator are built on every call, so points created afterwards use
            // the current plan deviation and the freshly obtained viewer.
            _xpsAnnotationHandler = new Camera360XpsAnnotationHandler(camera360Type, _panoramaImageSelector, _cameraPositionObservable, _modifier, _repository, _objectCardControlProvider, _planDeviationFromNorth);
            var viewer = _viewerFactory.GetViewer(plan.Id, this, _xpsAnnotationHandler);
            XpsViewerControl = viewer.Item1;
            XpsInteraction = viewer.Item2;
            var remarkModifier = new CameraRemarksModifier(_modifier, _repository);
            // The handler is passed as the creator's adorner listener, which is how a newly
            // created point gets selected in this viewer.
            _photo360Creator = new Photo360Creator(_repository, remarkModifier, _xpsAnnotationHandler, _panoramaOpener);

            _document = plan;
            IsDocumentShown = true;
            
            var type = _repository.GetType("doc_photo360").Id;
            // The filter limits the displayed annotations to the current version of the photo360
            // type. It is set before ShowDocument so that the first render is already filtered.
            var queryBuilder = _searchService.GetAnnotationQueryBuilder().WithCurrentVersion().WithType(type);
            XpsInteraction.SetAnnotationsFilter(string.Empty, queryBuilder.ToString());
            XpsInteraction.ShowDocument(plan.Id);
        }


        public IXpsViewer XpsInteraction { get; private set; }
        public ICommand ZoomInCommand => _zoomInCommand;
        public ICommand ZoomOutCommand => _zoomOutCommand;
        public ICommand ZoomToFitCommand => _zoomToFitCommand;

        /// <summary>
        /// Only the visibility flag changes; the document, viewer and creator remain, so menu
        /// clicks still reach the last plan.
        /// </summary>
        public void ClearView()
        {
            IsDocumentShown = false;
        }

        public void Build(IMenuBuilder builder, XpsRenderClickPointContext context)
        {
            // Every item the builder already holds is removed, so this menu shows only the two
            // items added below.
            foreach (var item in builder.ItemNames)
            {
                builder.RemoveItem(item);
            }

            var currentPerson = _repository.GetCurrentPerson();
            // This relies on UpdateView having set _document. Both items are enabled only when the
            // current person's access to the plan includes the Agreement flag.
            var acc = _repository.GetCurrentAccess(_document.Id, currentPerson.Id);
            builder.AddItem(ADD_EMPTY_PHOTO360_POINT, 0)
                .WithHeader(Resources.AddEmptyPhoto360PointCommandCaption)
                .WithIsEnabled(acc.HasFlag(AccessLevel.Agreement));
            builder.AddItem(ADD_PHOTO360_POINT, 1)
                .WithHeader(Resources.AddPhoto360PointCommandCaption)
                .WithIsEnabled(acc.HasFlag(AccessLevel.Agreement));
        }

        /// <summary>
        /// Unknown item names fall through the switch and do nothing. The method also returns
        /// quietly before any plan is shown or a creator exists.
        /// </summary>
        public async void OnMenuItemClick(string name, XpsRenderClickPointContext context)
        {
            if (_document != null)
            {
                if (_photo360Creator == null)
                {
                    return;
                }

                switch (name)
                {
                    case ADD_PHOTO360_POINT:
                        await _photo360Creator.CreateAnnotation(_document, context);
                        // The plan is reloaded so that the next point takes its version from the
                        // updated file snapshot rather than from a stale one.
                        _document = await _repository.LoadObjectAsync(_document.Id);
                        _createdListener.AnnotationCreated();
                        break;
                    case ADD_EMPTY_PHOTO360_POINT:
                        await _photo360Creator.CreateAnnotation(_document, context, true);
                        _document = await _repository.LoadObjectAsync(_document.Id);
                        _createdListener.AnnotationCreated();
                        break;
                }
            }
        }
    }
}
