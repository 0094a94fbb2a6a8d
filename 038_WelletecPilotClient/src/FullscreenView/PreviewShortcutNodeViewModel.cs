/*
 * Shortcut node for the preview tree, mirroring PreviewObjectNodeViewModel. It has the same icon
 * size properties, a SetPreview that loads the finished file and widens the icon to 370 x 300, and
 * a CreateNode that builds preview variants. It differs in three ways: Icon falls back to the
 * shortcut's normal icon until a preview arrives, setting Icon hides the shortcut overlay image,
 * and both constructors wrap the target node in a PreviewObjectNodeViewModel.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.FullscreenView.PreviewLoader;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.FullscreenView
{
    public class PreviewShortcutNodeViewModel : ShortcutNodeViewModel, IPreviewSetter
    {
        private readonly XpsPreviewLoader _previewLoader;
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

        private ImageSource _documentPreview;

        public override ImageSource Icon
        {
            // Falls back to base.Icon while no preview is set, so the constructors need not copy
            // it.
            get => _documentPreview ?? base.Icon;
            set
            {
                _documentPreview = value;
                IconWidth = 48;
                IconHeight = 48;
                NotifyOfPropertyChange(() => Icon);
                // Any assigned icon, preview or not, turns the shortcut overlay off.
                HideShortcutImage = true;
            }
        }

        private bool _hideShortcutImage;
        public bool HideShortcutImage
        {
            get { return _hideShortcutImage; }
            set
            {
                _hideShortcutImage = value;
                NotifyOfPropertyChange(() => HideShortcutImage);
            }
        }

        public void SetPreview(string previewPath)
        {
            // Skips the loader's null failure path and a repeat of the path already shown.
            if (previewPath == null || _currentPreviewPath != null && _currentPreviewPath.Equals(previewPath))
                return;

            var waiter = new FileWaiter(previewPath);

            waiter.WaitingIsCompleted += (sender, args) =>
            {
                if (!args.Success)
                    return;

                // Because of OnLoad the stream is read fully at EndInit; the bitmap is then frozen
                // so it can be shared across threads, and only then is the stream disposed.
                using (var fileStream = args.Stream)
                {
                    var source = new BitmapImage();
                    source.BeginInit();
                    source.StreamSource = fileStream;
                    source.CacheOption = BitmapCacheOption.OnLoad;
                    source.EndInit();
                    source.Freeze();

                    Icon = source;
                }

                // Must follow the Icon assignment, whose setter resets the size to 48 x 48.
                IconWidth = 370;
                IconHeight = 300;

                _currentPreviewPath = previewPath;
            };
            waiter.WaitForFile(1000);
        }

        public PreviewShortcutNodeViewModel(ShortcutNodeViewModel node, XpsPreviewLoader previewLoader) : base(node)
        {
            VisualParent = node.VisualParent;
            _previewLoader = previewLoader;
            // Replaces the base's real node with a preview-aware wrapper built from it, so the
            // shortcut's target is handled as a preview node.
            _realNodeViewModel =  new PreviewObjectNodeViewModel(_realNodeViewModel, _previewLoader);
            // Set directly because the constructors do not assign Icon, whose setter would
            // otherwise set these values.
            IconWidth = 48;
            IconHeight = 48;
        }

        public PreviewShortcutNodeViewModel(IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            XpsPreviewLoader previewLoader)
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties)
        {
            _previewLoader = previewLoader;
            _realNodeViewModel = new PreviewObjectNodeViewModel(_realNodeViewModel, _previewLoader);
            IconWidth = 48;
            IconHeight = 48;
        }

        protected override NodeViewModel CreateNode(IObject obj)
        {
            if (obj.Type.Name == "Smart_folder_type")
                return new PreviewSmartFolderViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory,
                    _viewProperties, _contextWrapper.SortingService, _previewLoader);
            // Uses the same type-name dispatch as the object node, so nested shortcuts and smart
            // folders also stay preview-aware.
            if (obj.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                return new PreviewShortcutNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory,
                    _viewProperties, _previewLoader);

            return new PreviewObjectNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory, _viewProperties, _previewLoader);
        }
    }
}
