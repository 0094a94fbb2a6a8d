/*
 * Keeps the remarks of one panorama photo in step with the selected version of that photo. Show
 * loads the photo's versions and selects one. Selecting a version, or a direct call when there is
 * none, runs LoadRemarks: it disposes the previous loader, clears Remarks and starts a loader for
 * the photo at the version's creation time. Changes then arrive through OnRemarkChanged,
 * OnRemarkDeleted and OnRemarkCancel, which update, add or remove entries by id. The visibility
 * service's state is copied onto each remark when it is added, and onto all shown remarks when the
 * visibility changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;
using Welletec.Pilot.Camera360.Extensions;
using Welletec.Pilot.Camera360.PlanRender;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Camera360.Panorama
{
    /// <summary>
    /// One panorama: the photo's versions (the selected one is shown) and the remarks pinned on that
    /// version, kept up to date by a remarks loader.
    /// </summary>
    internal class PanoramaControlViewModel : PropertyChangedBase, IPanoramaRemarkChangeListener, IRemarksListUpdater
    {
        private readonly IPanoramaFactory _factory;
        private readonly IPanoramaRemarksLoaderFactory _loaderFactory;
        private readonly IObjectsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IRemarksVisibilityService _remarksVisibilityService;
        private readonly IAnnotationCreatedListener _annotationCreatedListener;
        /// <summary>
        /// Ids of new remarks that have already raised AnnotationCreated, so each new remark
        /// notifies the listener once.
        /// </summary>
        private readonly HashSet<Guid> _createdRemarks = new HashSet<Guid>();
        private IDataObject _photo;
        /// <summary>
        /// The loader for the current photo and version; LoadRemarks replaces and disposes it.
        /// </summary>
        private PanoramaRemarksLoader _loader;

        public PanoramaControlViewModel(IPanoramaFactory factory, IPanoramaRemarksLoaderFactory loaderFactory, IObjectsRepository repository,
            IContextThreadDispatcher dispatcher, IRemarksVisibilityService remarksVisibilityService, IAnnotationCreatedListener annotationCreatedListener)
        {
            _factory = factory;
            _loaderFactory = loaderFactory;
            _repository = repository;
            _dispatcher = dispatcher;
            _remarksVisibilityService = remarksVisibilityService;
            _annotationCreatedListener = annotationCreatedListener;
            Versions = factory.CreateVersionsViewModel();
            // Show relies on this handler to load the remarks, so it only calls LoadRemarks itself
            // when no version is found.
            Versions.VersionSelected += (sender, args) => LoadRemarks();
            _remarksVisibilityService.VisibilityChanged += (sender, args) =>
            {
                foreach (var remark in Remarks)
                    remark.IsVisible = args.IsVisible;
            };
        }

        public VersionsViewModel Versions { get; }

        public ObservableCollection<PanoramaRemarkViewModelBase> Remarks { get; } = new ObservableCollection<PanoramaRemarkViewModelBase>();

        /// <summary>
        /// Shows the photo's actual version, or with previous set the one before it (when there is
        /// one); null clears the panorama.
        /// </summary>
        public void Show(IDataObject photo, bool previous = false)
        {
            _photo = photo;
            Versions.LoadVersion(photo);
            // Index 0 is the actual version. Example: with versions [v3, v2, v1] and previous set,
            // v2 is chosen; with only [v3], v3 is chosen; with none, the result is null.
            var version = previous && Versions.Versions.Count > 1 ? Versions.Versions[1] : Versions.Versions.FirstOrDefault();
            Versions.SelectedVersion = version;
            // With no version, LoadRemarks still runs to drop the old loader and clear the old
            // photo's remarks.
            if (version == null)
                LoadRemarks();
        }

        /// <summary>
        /// A new remark of the photo's first remark type, pinned at the point; remarks go on the
        /// actual version only.
        /// </summary>
        public void AddRemark(Point3D point)
        {
            // After Show(photo, previous: true) the selected index is 1, so points are ignored
            // until the actual version is selected again.
            if (_photo == null || Versions.SelectedVersion == null || Versions.Versions.IndexOf(Versions.SelectedVersion) != 0)
                return;

            var type = _repository.GetAvailableRemarkTypes(_photo.Type).FirstOrDefault();
            if (type == null)
                return;

            var remark = _factory.NewPanoramaRemarkViewModel(type, point, _photo, this);
            remark.IsVisible = _remarksVisibilityService.GetVisibility();
            Remarks.Add(remark);
        }

        public void OnRemarkChanged(IDataObject remark)
        {
            // Matching by Id updates a remark that is already shown instead of adding a duplicate.
            var shown = Remarks.FirstOrDefault(r => r.Id == remark.Id);
            if (shown != null)
            {
                shown.Update(remark);
                // HashSet.Add returns false for an id it already holds, so repeated saves of the
                // same new remark raise AnnotationCreated only once.
                if (shown is NewPanoramaRemarkViewModel && _createdRemarks.Add(remark.Id))
                    _annotationCreatedListener.AnnotationCreated();
                return;
            }

            // A remark not yet shown is built for the selected version's creation time, which
            // needs a selected version.
            var viewModel = _factory.PanoramaRemarkViewModel(remark, this, Versions.SelectedVersion.Created);
            viewModel.IsVisible = _remarksVisibilityService.GetVisibility();
            Remarks.Add(viewModel);
        }

        public void OnRemarkDeleted(Guid id)
        {
            RemoveRemark(id);
        }

        public void OnRemarkCancel(Guid remarkId)
        {
            RemoveRemark(remarkId);
        }

        /// <summary>
        /// An unknown id is ignored.
        /// </summary>
        private void RemoveRemark(Guid id)
        {
            var remark = Remarks.FirstOrDefault(r => r.Id == id);
            if (remark != null)
                Remarks.Remove(remark);
        }

        private async void LoadRemarks()
        {
            // The old loader is disposed and the list cleared before the new photo or version is
            // checked, so a null photo or version leaves no remarks shown.
            _loader?.Dispose();
            _loader = null;
            Remarks.Clear();
            if (_photo == null || Versions.SelectedVersion == null)
                return;

            _loader = _loaderFactory.CreateLoader(_photo, _dispatcher, this, Versions.SelectedVersion.Created);
            await _loader.Process();
        }
    }
}
