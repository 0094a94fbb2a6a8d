using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Items;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Popup;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    /// <summary>
    /// The model tab's remarks controller: selects a remark's touch point through the scene
    /// interaction and opens the remark's popup through the render view's popups controller. It
    /// knows the remarks the remarks list shows in the scene and those placed since the tab opened
    /// (their object node and type), and the remarks list's remark items.
    /// </summary>
    public class RemarksController : IRemarksController
    {
        private readonly ICoordinationModel _coordinationModel;
        private readonly IObjectCardControlProvider _cardProvider;
        private readonly Dictionary<Guid, (IfcNodeId NodeId, IType Type)> _remarks = new Dictionary<Guid, (IfcNodeId, IType)>();
        private IRenderInteraction _renderInteraction;
        private IRenderPopupsController _popupsController;
        private Guid? _selectedRemarkId;

        public RemarksController(ICoordinationModel coordinationModel, IObjectCardControlProvider cardProvider)
        {
            _coordinationModel = coordinationModel;
            _cardProvider = cardProvider;
        }

        /// <summary>
        /// A popup being edited, or that of a remark not yet created, stays open and keeps its
        /// touch point selected while the selection changes, so what is typed is not lost.
        /// </summary>
        public bool ShouldHideRemarkPopup => !IsRemarkPopupEditing;

        public bool ShouldUnselectRemarkTouchPoint => !IsRemarkPopupEditing;

        private bool IsRemarkPopupEditing
        {
            get
            {
                var popup = _popupsController?.GetOpenedRemarkPopup();
                return popup != null && (popup.IsInEditMode || popup.IsNewRemarkPopup);
            }
        }

        /// <summary>
        /// A remark of a loaded model part, shown in the scene by the remarks list.
        /// </summary>
        public void AddRemark(Guid remarkId, IfcNodeId nodeId, IType remarkType)
        {
            _remarks[remarkId] = (nodeId, remarkType);
        }

        public void RemoveRemark(Guid remarkId)
        {
            _remarks.Remove(remarkId);
            if (_selectedRemarkId == remarkId)
                _selectedRemarkId = null;
        }

        /// <summary>
        /// The remarks list's remark items, by id (set by the remarks list).
        /// </summary>
        public IReadOnlyDictionary<Guid, IRemarkItem> RemarkItems { get; set; }

        public void ApplyScene(IRenderInteraction renderInteraction, IRenderPopupsController popupsController)
        {
            _renderInteraction = renderInteraction;
            _popupsController = popupsController;
        }

        /// <summary>
        /// Unselects the selected remark's touch point and selects the given remark's; a null id
        /// also closes the remark popup. The remarks list shows no items to show the remark in.
        /// </summary>
        public void SelectRemark(Guid? remarkId, bool restoreViewPoint, bool showInList)
        {
            if (_selectedRemarkId.HasValue && _remarks.TryGetValue(_selectedRemarkId.Value, out var selected))
                _renderInteraction?.UnselectTouchPoint(selected.NodeId);
            _selectedRemarkId = remarkId;
            if (!remarkId.HasValue)
            {
                _popupsController?.HideRemarkPopup();
                return;
            }

            if (_remarks.TryGetValue(remarkId.Value, out var remark))
                _renderInteraction?.SelectTouchPoint(remarkId.Value, remark.NodeId);
            if (restoreViewPoint)
                GetRemarkItem(remarkId.Value)?.ViewPoint?.Restore();
        }

        /// <summary>
        /// The remarks list's item of the remark; null for a remark not (yet) received, which the
        /// render view shows as new.
        /// </summary>
        public IRemarkItem GetRemarkItem(Guid remarkId)
        {
            if (RemarkItems != null && RemarkItems.TryGetValue(remarkId, out var item))
                return item;
            return null;
        }

        public void ShowRemarkPopup(Guid remarkId)
        {
            if (_popupsController == null || !_remarks.TryGetValue(remarkId, out var remark))
                return;
            _popupsController.ShowRemarkPopup(new RemarkPopupViewModel(remarkId, remark.NodeId, remark.Type, false,
                _cardProvider.GetObjectCardControl(remarkId, true)), false);
        }

        /// <summary>
        /// The new remark is a child of the coordination model; its popup opens in edit mode with
        /// the card of a new object of the remark's type, and a cancelled one is forgotten. The
        /// caller keeps its touch point.
        /// </summary>
        public Guid ShowNewRemarkPopup(Point3dfm placement, IfcNodeId ifcNode, IType remarkType)
        {
            var remarkId = Guid.NewGuid();
            _remarks[remarkId] = (ifcNode, remarkType);
            _selectedRemarkId = remarkId;
            var card = _cardProvider.GetObjectCardControl(remarkId, remarkType,
                _coordinationModel.CoordinationModelId ?? Guid.Empty, new Dictionary<string, object>());
            var popupViewModel = new RemarkPopupViewModel(remarkId, ifcNode, remarkType, true, card);
            popupViewModel.OnCanceling += (s, e) => _remarks.Remove(remarkId);
            _popupsController?.ShowRemarkPopup(popupViewModel, true);
            return remarkId;
        }
    }
}
