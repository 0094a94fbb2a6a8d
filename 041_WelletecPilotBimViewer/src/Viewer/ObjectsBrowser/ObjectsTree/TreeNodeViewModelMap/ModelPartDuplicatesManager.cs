using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.TreeNodeViewModelMap
{
    /// <summary>
    /// The model part nodes of one tree by the model part they show; TreeNodeViewModelMap tells it
    /// of each node it adds and removes, so one model part may stand in the tree more than once.
    /// </summary>
    public class ModelPartDuplicatesManager
    {
        private readonly Dictionary<Guid, List<ModelPartNodeViewModel>> _nodesByModelPart = new Dictionary<Guid, List<ModelPartNodeViewModel>>();

        public void OnModelPartAdded(ModelPartNodeViewModel modelPart)
        {
            if (!_nodesByModelPart.TryGetValue(modelPart.ModelPartId, out var nodes))
                _nodesByModelPart[modelPart.ModelPartId] = nodes = new List<ModelPartNodeViewModel>();
            nodes.Add(modelPart);
        }

        public void OnModelPartRemoved(ModelPartNodeViewModel modelPart)
        {
            if (_nodesByModelPart.TryGetValue(modelPart.ModelPartId, out var nodes) && nodes.Remove(modelPart) && nodes.Count == 0)
                _nodesByModelPart.Remove(modelPart.ModelPartId);
        }
    }
}
