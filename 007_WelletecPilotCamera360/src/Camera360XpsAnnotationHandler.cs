/*
 * Builds adorners for the plan's capture-point annotations and keeps them by annotation id, so
 * selection can be set across all of them and a redrawn point can take over its previous adorner's
 * state. GetAnnotationAdorner unsubscribes the old point from camera-position updates and creates
 * the new adorner with the old point's parameters. It then applies the heading and state colour of
 * the cached point object. OnSelected marks only the chosen adorner and passes the loaded point to
 * the panorama selector. A selection asked for before the point is drawn waits in
 * _deferredSelectedId until that id is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// Draws the plan's capture points (annotations of the panorama type) and reports their
    /// selection: a selected point's photo goes to the panorama view.
    /// </summary>
    internal class Camera360XpsAnnotationHandler : IXpsAnnotationHandler, IAdornerListener
    {
        private readonly IType _camera360Type;
        private readonly IPanoramaImageSelector _panoramaImageSelector;
        private readonly ICameraPositionObservable _cameraPositionObservable;
        private readonly IObjectModifier _modifier;
        private readonly IObjectsRepository _repository;
        private readonly IObjectCardControlProvider _objectCardControlProvider;
        private readonly double _planDeviationFromNorth;
        /// <summary>
        /// An entry is replaced each time the viewer draws the point again; entries are never
        /// removed here.
        /// </summary>
        private readonly Dictionary<Guid, Camera360Adorner> _adorners = new Dictionary<Guid, Camera360Adorner>();
        /// <summary>
        /// Guid.Empty means no selection is waiting.
        /// </summary>
        private Guid _deferredSelectedId;

        public Camera360XpsAnnotationHandler(IType camera360Type, IPanoramaImageSelector panoramaImageSelector,
            ICameraPositionObservable cameraPositionObservable, IObjectModifier modifier, IObjectsRepository repository,
            IObjectCardControlProvider objectCardControlProvider, double planDeviationFromNorth)
        {
            _camera360Type = camera360Type;
            _panoramaImageSelector = panoramaImageSelector;
            _cameraPositionObservable = cameraPositionObservable;
            _modifier = modifier;
            _repository = repository;
            _objectCardControlProvider = objectCardControlProvider;
            _planDeviationFromNorth = planDeviationFromNorth;
        }

        /// <summary>
        /// Other annotations are left to the viewer (null). A point drawn again keeps the look of its
        /// previous adorner.
        /// </summary>
        public XpsAnnotationAdorner GetAnnotationAdorner(DocumentPageView adornedElement, XpsAnnotation annotation, bool isMine)
        {
            if (annotation.TypeId != _camera360Type.Id)
                return null;

            // The replaced point stops getting camera-position updates before the new adorner
            // subscribes, so the old point is not left listening.
            _adorners.TryGetValue(annotation.AnnotationId, out var previous);
            if (previous != null)
                _cameraPositionObservable.Unsubscribe(previous.Camera360Point);

            var commands = new Photo360Commands(_repository, _objectCardControlProvider, this, new PanoramaOpener(), _modifier);
            var adorner = new Camera360Adorner(adornedElement, annotation, this, _cameraPositionObservable, commands, isMine,
                previous?.Camera360Point.GetPointsParameters());
            // Stored before the deferred selection below, so OnSelected finds and marks this new
            // adorner.
            _adorners[annotation.AnnotationId] = adorner;

            var point = _repository.GetCachedObject(annotation.AnnotationId);
            // For example, an azimuth of 90 on a plan with a deviation of 15 is drawn at 75. A
            // missing or non-double azimuth leaves the angle as the adorner builds it.
            if (point != null)
            {
                // The photo's heading is from true north, the plan is turned by its deviation.
                if (point.Attributes.TryGetValue("azimuth", out var azimuth) && azimuth is double heading)
                    adorner.SetAngleFromOrigin(heading - _planDeviationFromNorth);

                // The point's colour follows its user state. A state id not among the repository's
                // states leaves the default colour.
                if (point.Attributes.TryGetValue("photo360_state", out var stateId) && stateId is Guid id)
                {
                    var state = _repository.GetUserStates().FirstOrDefault(x => x.Id == id);
                    if (state != null)
                        adorner.SetPointColor(state.Color);
                }
            }

            // Selection survives a redraw: the new adorner takes the old one's selected mark.
            if (previous != null && previous.Camera360Point.IsSelected)
                adorner.SetSelected(true);

            if (_deferredSelectedId == annotation.AnnotationId)
            {
                // Cleared before OnSelected, so a deferred selection fires only once.
                _deferredSelectedId = Guid.Empty;
                OnSelected(annotation.AnnotationId);
            }

            return adorner;
        }

        /// <summary>
        /// As async void, callers do not wait. The adorners are marked at once, and the panorama
        /// follows once the object has loaded.
        /// </summary>
        public async void OnSelected(Guid annotationId)
        {
            foreach (var adorner in _adorners)
                adorner.Value.SetSelected(adorner.Key == annotationId);

            var point = await _repository.LoadObjectAsync(annotationId);
            _panoramaImageSelector.OnPanoramaSelected(point);
        }

        /// <summary>
        /// The point is selected once the viewer draws it.
        /// </summary>
        public void OnDeferredSelected(Guid annotationId)
        {
            _deferredSelectedId = annotationId;
        }

        public void OnDeleted()
        {
            // A deleted point clears the panorama view by passing null.
            _panoramaImageSelector.OnPanoramaSelected(null);
        }

        /// <summary>
        /// The point's card was saved: its photo is shown again as it is now.
        /// </summary>
        public void OnChanged(Guid annotationId)
        {
            OnSelected(annotationId);
        }
    }
}
