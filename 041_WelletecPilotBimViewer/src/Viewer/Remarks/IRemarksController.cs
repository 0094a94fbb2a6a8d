/*
 * Controls remarks in the viewer. ApplyScene gives the controller a render interaction and a
 * popups controller. It then selects remarks, returns remark items and shows popups by remark id.
 * Two flags report whether the remark popup should be hidden and whether the touch point should be
 * unselected.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Items;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    public interface IRemarksController
    {
        bool ShouldHideRemarkPopup { get; }

        bool ShouldUnselectRemarkTouchPoint { get; }

        void ApplyScene(IRenderInteraction renderInteraction, IRenderPopupsController popupsController);

        /// <summary>
        /// remarkId is nullable, and the two flags choose whether to restore the viewpoint and
        /// whether to show the remark in the list.
        /// </summary>
        void SelectRemark(Guid? remarkId, bool restoreViewPoint, bool showInList);

        IRemarkItem GetRemarkItem(Guid remarkId);

        void ShowRemarkPopup(Guid remarkId);

        /// <summary>
        /// Takes a placement point, a target node and a remark type, and returns a Guid for the new
        /// remark popup.
        /// </summary>
        Guid ShowNewRemarkPopup(BimUtils.Point3dfm placement, IfcNodeId ifcNode, IType remarkType);
    }
}
