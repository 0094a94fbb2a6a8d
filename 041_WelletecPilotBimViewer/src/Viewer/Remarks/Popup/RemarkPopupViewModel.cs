using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Popup
{
    /// <summary>
    /// The remark popup's view model: the remark's object card from the client, for a remark not
    /// yet created the card of a new object of the remark's type.
    /// </summary>
    public class RemarkPopupViewModel : PropertyChangedBase, IRemarkPopupViewModel
    {
        public RemarkPopupViewModel(Guid id, IfcNodeId nodeId, IType type, bool isNewRemarkPopup, ObjectCardControl objectCard)
        {
            Id = id;
            NodeId = nodeId;
            Type = type;
            IsNewRemarkPopup = isNewRemarkPopup;
            ObjectCard = objectCard;
        }

        public event EventHandler OnCanceling;

        public Guid Id { get; }

        public IfcNodeId NodeId { get; }

        public IType Type { get; }

        public bool IsInEditMode { get; set; }

        public bool IsNewRemarkPopup { get; }

        public ObjectCardControl ObjectCard { get; }

        /// <summary>
        /// The object card reads the remark's object itself; the popup holds nothing else of it.
        /// </summary>
        public void Invalidate(IDataObject newRemark)
        {
        }

        /// <summary>
        /// A new remark's popup closed before the remark was created cancels the remark.
        /// </summary>
        public void OnClosing()
        {
            if (IsNewRemarkPopup)
                OnCanceling?.Invoke(this, EventArgs.Empty);
        }
    }
}
