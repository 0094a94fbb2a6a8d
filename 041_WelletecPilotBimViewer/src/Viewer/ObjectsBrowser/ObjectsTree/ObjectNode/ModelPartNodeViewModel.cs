/*
 * Wraps a model part's IfcNode as a tree node whose title, parent and loaded flag come from the
 * IModelPartInfo rather than from the node. Update swaps in fresh info and re-raises the
 * properties derived from it.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Data.BimModelSource;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode
{
    /// <summary>
    /// The tree node of a model part, with its type's icon and its loading state.
    /// </summary>
    public class ModelPartNodeViewModel : ObjectNodeViewModel
    {
        private readonly ImageSource _icon;
        private IModelPartInfo _modelPartInfo;

        public ModelPartNodeViewModel(IModelPartInfo modelPartInfo, IfcNode node, IObjectNodesOwner objectNodesOwner, ITypeImagesStorage imageStorage)
            : base(node, objectNodesOwner, false)
        {
            _modelPartInfo = modelPartInfo;
            // Overrides the parent id that the base took from the IfcNode with the model part's
            // own parent.
            ParentId = modelPartInfo.ParentId;
            // Looked up once. Without a type id, a storage or a stored image, the icon stays null,
            // and Update never changes it.
            if (modelPartInfo.TypeId.HasValue && imageStorage != null && imageStorage.TryGetImage(modelPartInfo.TypeId.Value, out var icon))
                _icon = icon;
        }

        public override ImageSource Icon => _icon;

        public override string Title => _modelPartInfo.ModelPartName;

        public override bool IsModelPart => true;

        public IModelPartInfo ModelPartInfo => _modelPartInfo;

        /// <summary>
        /// Id of the part's IFC project node.
        /// </summary>
        public Guid IfcProjectNodeId => _modelPartInfo.IfcProjectId;

        public bool IsLoaded => _modelPartInfo.ModelPartState.state == ModelPartLoadingState.Loaded;

        public void Update(IModelPartInfo modelPartInfo)
        {
            _modelPartInfo = modelPartInfo;
            ParentId = modelPartInfo.ParentId;
            // The base Update raises Title, which this class reads from the new info.
            Update();
            NotifyOfPropertyChange(nameof(IsLoaded));
        }
    }
}
