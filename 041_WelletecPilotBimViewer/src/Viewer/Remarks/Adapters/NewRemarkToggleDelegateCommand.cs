/*
 * Toggle command bound to one remark type; equality and hashing use only that type's Id, so two
 * commands for the same type compare equal even when their callbacks differ.
 */
using Welletec.Pilot.BimViewer.Controls.Tools.Commands;
using Welletec.Pilot.SDK;
using System;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    public class NewRemarkToggleDelegateCommand : ToggleDelegateCommand, INewRemarkToggleDelegateCommand
    {
        public NewRemarkToggleDelegateCommand(IType remarkType, 
            Action<ToggleDelegateCommand> onStateChanged, Func<bool> canExecute = null) 
            : base(onStateChanged, canExecute)
        {
            RemarkType = remarkType;
        }

        public IType RemarkType { get; }

        public override bool Equals(object obj)
        {
            return obj is NewRemarkToggleDelegateCommand command && command.RemarkType.Id == RemarkType.Id;
        }

        public override int GetHashCode()
        {
            // Matches Equals: equal Ids always give equal hash codes.
            return RemarkType.Id.GetHashCode();
        }
    }
}
