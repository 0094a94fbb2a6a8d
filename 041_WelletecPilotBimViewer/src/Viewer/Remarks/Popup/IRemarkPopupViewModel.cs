/*
 * Describes an open remark popup: its remark id, node and type, its edit mode, the object card it
 * hosts, a refresh from a new remark data object, a hook for closing and an event raised on
 * cancel.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Popup
{
    public interface IRemarkPopupViewModel
    {
        event EventHandler OnCanceling;

        Guid Id { get; }
        IfcNodeId NodeId { get; }
        IType Type { get; }
        bool IsInEditMode { get; set; }
        bool IsNewRemarkPopup { get; }
        ObjectCardControl ObjectCard { get; }

        void Invalidate(IDataObject newRemark);

        void OnClosing();
    }
}
