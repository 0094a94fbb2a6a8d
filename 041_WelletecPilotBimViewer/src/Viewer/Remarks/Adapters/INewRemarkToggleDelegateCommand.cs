/*
 * A toggle command tied to one remark type. It lets callers raise CanExecuteChanged on demand.
 */
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    public interface INewRemarkToggleDelegateCommand : IToggleDelegateCommand
    {
        IType RemarkType { get; }

        void RaiseCanExecuteChanged();
    }
}
