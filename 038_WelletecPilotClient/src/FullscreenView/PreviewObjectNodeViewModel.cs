/*
 * Object tree node that shows a rendered document thumbnail in place of its icon. When its
 * children load, it asks XpsPreviewLoader to render each one. SetPreview later loads a finished
 * preview file into Icon and enlarges the icon area from 48 x 48 to 370 x 300. CreateNode keeps
 * the whole subtree preview-aware by building preview variants of smart folders, shortcuts and
 * plain objects.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.FullscreenView.PreviewLoader;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.FullscreenView
{
    public class PreviewObjectNodeViewModel : ObjectNodeViewModel, IPreviewSetter
    {
        private readonly XpsPreviewLoader _previewLoader;

        private ImageSource _documentPreview;
        private string _currentPreviewPath;
        private double _width;
        private double _height;

        public double IconWidth
        {
            get { return _width; }
            set
            {
                _width = value;
                NotifyOfPropertyChange(() => IconWidth);
            }
        }

        public double IconHeight
        {
            get { return _height; }
            set
            {
                _height = value;
                NotifyOfPropertyChange(() => IconHeight);
            }
        }

        /// <summary>
        /// The getter returns only the local field, so the constructors copy base.Icon into it.
        /// Every assignment resets the size to 48 x 48.
        /// </summary>
        public override ImageSource Icon
        {
            get => _documentPreview;
            set
            {
                _documentPreview = value;
                IconWidth = 48;
                IconHeight = 48;
                NotifyOfPropertyChange(() => Icon);
            }
        }

        public override void ChildrenLoaded(System.Collections.Generic.IEnumerable<IObject> childObjects, bool allLoaded)
        {
            base.ChildrenLoaded(childObjects, allLoaded);

            // Nodes built without a loader skip preview requests entirely.
            if (_previewLoader == null)
                return;

            foreach (var objectNodeViewModel in Children.OfType<IObjectNodeViewModel>())
            {
                _previewLoader.EnqueueRender(objectNodeViewModel);
            }
        }

        public void SetPreview(string previewPath)
        {
            // A null path is the loader's failure signal, and repeating the current path would
            // only reload the same image, so both are ignored.
            if (previewPath == null || _currentPreviewPath != null && _currentPreviewPath.Equals(previewPath))
                return;

            // FileWaiter is given the path and a wait limit of 1000. The handler acts only when it
            // reports success and hands over an open stream.
            var waiter = new FileWaiter(previewPath);
            
            waiter.WaitingIsCompleted += (sender, args) =>
            {
                if (!args.Success)
                    return;

                using (var fileStream = args.Stream)
                {
                    var source = new BitmapImage();
                    source.BeginInit();
                    source.StreamSource = fileStream;
                    // OnLoad reads the whole image during EndInit, so the stream can be disposed
                    // right afterwards; Freeze makes the bitmap usable from any thread.
                    source.CacheOption = BitmapCacheOption.OnLoad;
                    source.EndInit();
                    source.Freeze();

                    Icon = source;
                }

                // Set after Icon, because the Icon setter resets the size to 48 x 48.
                IconWidth = 370;
                IconHeight = 300;

                // Recorded only after a successful load, so a failed wait lets the same path be
                // tried again.
                _currentPreviewPath = previewPath;
            };
            waiter.WaitForFile(1000);
        }

        public PreviewObjectNodeViewModel(IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            XpsPreviewLoader previewLoader,
            NodeViewModel realNode = null)
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, realNode)
        {
            _previewLoader = previewLoader;
            // Copies the base icon into the override's backing field, which the overridden getter
            // would otherwise leave null.
            Icon = base.Icon;
        }

        public PreviewObjectNodeViewModel(ObjectNodeViewModel node, XpsPreviewLoader previewLoader, NodeViewModel realNode = null) : base(
            node, realNode)
        {
            VisualParent = node.VisualParent;
            _previewLoader = previewLoader;
            Icon = base.Icon;
        }

        protected override NodeViewModel CreateNode(IObject obj)
        {
            // The child type is chosen by type name. Smart folders also need the sorting service
            // from the context wrapper.
            if (obj.Type.Name == "Smart_folder_type")
                return new PreviewSmartFolderViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory,
                    _viewProperties, _contextWrapper.SortingService, _previewLoader);
            if (obj.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                return new PreviewShortcutNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory,
                    _viewProperties, _previewLoader);

            return new PreviewObjectNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory, _viewProperties, _previewLoader);
        }
    }
}
