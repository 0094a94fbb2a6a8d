/*
 * Smart folder node for the preview tree. It keeps the loader only to pass it to the children that
 * CreateNode builds, so items inside a smart folder also get preview variants. It has no
 * SetPreview, so its own icon stays the base icon at 48 x 48.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.FullscreenView.PreviewLoader;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ProjectionsRepository;
using INodeSortingService = Welletec.Pilot.ProjectionsRepository.INodeSortingService;

namespace Welletec.Pilot.Client.FullscreenView
{
    public class PreviewSmartFolderViewModel : SmartFolderViewModel
    {
        private readonly XpsPreviewLoader _previewLoader;

        private ImageSource _documentPreview;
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

        public PreviewSmartFolderViewModel(IObject storageItem,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties,
            INodeSortingService nodeSortingService,
            XpsPreviewLoader previewLoader)
            : base(storageItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties, nodeSortingService, null)
        {
            _previewLoader = previewLoader;
            // The overridden getter returns only the local field, so the base icon is copied in.
            // Unlike the other preview nodes, the Icon setter here leaves the size alone, so the
            // size is set explicitly.
            Icon = base.Icon;
            IconWidth = 48;
            IconHeight = 48;
        }

        /// <summary>
        /// Copy constructor that takes the visual parent from the existing node and keeps its base
        /// icon.
        /// </summary>
        public PreviewSmartFolderViewModel(SmartFolderViewModel node, XpsPreviewLoader previewLoader) : base(node)
        {
            VisualParent = node.VisualParent;
            _previewLoader = previewLoader;
            Icon = base.Icon;
            IconWidth = 48;
            IconHeight = 48;
        }

        protected override NodeViewModel CreateNode(IObject obj)
        {
            // Uses the sorting service this folder was built with, whereas the other preview nodes
            // take it from their context wrapper.
            if (obj.Type.Name == "Smart_folder_type")
                return new PreviewSmartFolderViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory,
                    _viewProperties, _nodeSortingService, _previewLoader);
            if (obj.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
                return new PreviewShortcutNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory,
                    _viewProperties, _previewLoader);

            return new PreviewObjectNodeViewModel(obj, _viewModelContext, _nodeFactory, _behaviorFactory, _viewProperties, _previewLoader);
        }

        public override ImageSource Icon
        {
            // Has no fallback to base.Icon, unlike the shortcut node.
            get => _documentPreview;
            set
            {
                _documentPreview = value;
                NotifyOfPropertyChange(() => Icon);
            }
        }
    }
}
