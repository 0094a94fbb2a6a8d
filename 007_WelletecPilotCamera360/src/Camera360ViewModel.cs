using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Camera360.Panorama;
using Welletec.Pilot.Camera360.PlanRender;
using Welletec.Pilot.Camera360.Properties;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// The Camera360 tab: an album's plans with their capture points, and the selected point's
    /// photo in the panorama (a second panorama compares it with its previous version). The
    /// panorama's heading and field of view go to the plan's points.
    /// </summary>
    internal class Camera360ViewModel : PropertyChangedBase, IPanoramaImageSelector, ICameraPositionService, ICameraPositionObservable, IAnnotationCreatedListener
    {
        private readonly IObjectsRepository _repository;
        private readonly IPilotDialogService _dialogService;
        private readonly List<ICameraPositionListener> _listeners = new List<ICameraPositionListener>();
        private readonly IRemarksVisibilityService _remarksVisibilityService = new RemarksVisibilityService();
        private readonly ToolbarMenuButtonItem _selectPlanItem;
        private IDataObject _photo;
        private double _theta;
        private bool _isComparing;

        public Camera360ViewModel(Func<ICameraPositionObservable, ICamera360ViewModelsCreator> creator, IObjectsRepository repository,
            IPilotDialogService dialogService, ISearchService searchService)
        {
            _repository = repository;
            _dialogService = dialogService;
            var viewModelsCreator = creator(this);
            var panoramaFactory = viewModelsCreator.GetPanoramaFactory();
            FirstPanorama = panoramaFactory.CreatePanoramaControlViewModel(_remarksVisibilityService, this);
            SecondPanorama = panoramaFactory.CreatePanoramaControlViewModel(_remarksVisibilityService, this);
            PlanRender = viewModelsCreator.CreatePlanRenderViewModel(this, this, searchService);
            PlanSelector = viewModelsCreator.CreateAlbumPlanSelectorViewModel(PlanRender, this);

            _selectPlanItem = new ToolbarMenuButtonItem("miSelectPlan").WithHeader(Resources.SelectPlanCommandCaption);
            _selectPlanItem.Hint = Resources.SelectPlanCommandHint;
            ToolbarItems.Add(Button("miOpenAlbum", Resources.OpenAlbumCommandCaption, Resources.OpenAlbumCommandHint, OpenAlbum));
            ToolbarItems.Add(_selectPlanItem);
            ToolbarItems.Add(Button("miShowRemarks", Resources.ShowRemarksCommandCaption, Resources.ShowRemarksCommandHint,
                () => _remarksVisibilityService.ChangeVisibility(!_remarksVisibilityService.GetVisibility())));
            ToolbarItems.Add(Button("miAddRemark", Resources.AddRemarkCommandCaption, Resources.AddRemarkCommandHint,
                () => FirstPanorama.AddRemark(GeometryHelper.GetPosition(MathUtils.Deg2Rad(_theta), MathUtils.Deg2Rad(90), PanoramaControl.SphereRadius * 0.9))));
            ToolbarItems.Add(Button("miComparePhoto", Resources.ComparePhotoCommandCaption, Resources.ComparePhotoCommandHint, ComparePhoto));
        }

        public ObservableCollection<IToolbarItem> ToolbarItems { get; } = new ObservableCollection<IToolbarItem>();

        public PanoramaControlViewModel FirstPanorama { get; }

        public PanoramaControlViewModel SecondPanorama { get; }

        public PlanRenderViewModel PlanRender { get; }

        public AlbumPlanSelectorViewModel PlanSelector { get; }

        public void OnPanoramaSelected(IDataObject annotationObject)
        {
            _photo = annotationObject;
            FirstPanorama.Show(_photo);
            SecondPanorama.Show(_isComparing ? _photo : null, true);
        }

        public void SetTheta(double theta)
        {
            _theta = theta;
            foreach (var listener in _listeners.ToList())
                listener.OnPositionChanged(theta);
        }

        public void SetFieldOfView(double angle)
        {
            foreach (var listener in _listeners.ToList())
                listener.OnFieldOfViewChanged(angle);
        }

        public void Subscribe(ICameraPositionListener listener)
        {
            _listeners.Add(listener);
        }

        public void Unsubscribe(ICameraPositionListener listener)
        {
            _listeners.Remove(listener);
        }

        /// <summary>
        /// A new point or remark is shown: hidden remarks are shown again.
        /// </summary>
        public void AnnotationCreated()
        {
            if (!_remarksVisibilityService.GetVisibility())
                _remarksVisibilityService.ChangeVisibility(true);
        }

        /// <summary>
        /// The album chosen in the selector dialog: its plans (shortcuts followed) and the deviation
        /// of its plans' north from true north.
        /// </summary>
        private async void OpenAlbum()
        {
            var albumType = _repository.GetType(Camera360SystemTypeNames.PHOTO360_ALBUM);
            var options = _dialogService.NewOptions()
                .WithCaption(Resources.SelectAlbumDialogCaption)
                .WithOkButtonCaption(Resources.SelectAlbumDialogOkButtonCaption);
            var album = _dialogService.ShowDocumentsSelectorByObjectTypeDialog(new[] { albumType.Id }, options)?.FirstOrDefault();
            if (album == null)
                return;

            var plans = (await new AlbumChildrenLoader(_repository).LoadAsync(album)).ToList();
            PlanSelector.DeviationPlanNorthFromOriginNorth =
                album.Attributes.TryGetValue(Camera360SystemAttributeNames.DEVIATION_CONDITIONAL_NORTH_FROM_REAL_NORTH, out var deviation)
                    ? Convert.ToDouble(deviation)
                    : 0;
            PlanSelector.UpdatePlans(plans);

            _selectPlanItem.Items.Clear();
            foreach (var plan in plans)
            {
                _selectPlanItem.Items.Add(new ToolbarButtonItem("miPlan" + plan.Id)
                {
                    Header = plan.DisplayName,
                    Command = PlanSelector.SelectPlanCommand,
                    CommandParameter = plan
                });
            }
        }

        private void ComparePhoto()
        {
            _isComparing = !_isComparing;
            SecondPanorama.Show(_isComparing ? _photo : null, true);
        }

        private static ToolbarButtonItem Button(string name, string caption, string hint, Action action)
        {
            return new ToolbarButtonItem(name) { Header = caption, Hint = hint, Command = new DelegateCommand(action) };
        }
    }
}
