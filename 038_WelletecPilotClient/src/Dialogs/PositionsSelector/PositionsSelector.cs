/*
 * Declares the contracts a position selector uses: one tracks the set of checked position ids and
 * reports changes, the other exposes unchecking, refresh and whether the selection is new.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.Client.SharingSettings;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector
{
    #region Interfaces

    public interface ICheckPositionManager
    {
        HashSet<int> CheckedList { get; }
        event EventHandler<EventArgs> CheckedListChanged;
        void OnPositionIsCheckedChanged(OrgStructureNodeViewModel position);
    }

    public interface ISelectedPositionsManager
    {
        ICommand UncheckPositionCommand { get; }
        void Invalidate();
        bool IsNew { get; }
    }

    #endregion
}
