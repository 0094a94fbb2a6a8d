/*
 * Declares a tracker of checked position ids held in a HashSet, so duplicates collapse. It raises
 * a change event and takes a callback when a node's checked state changes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector
{
    public interface ICheckPositionManager
    {
        HashSet<int> CheckedList { get; }
        event EventHandler<EventArgs> CheckedListChanged;
        void OnPositionIsCheckedChanged(OrgStructureNodeViewModelBase position);
    }
}
