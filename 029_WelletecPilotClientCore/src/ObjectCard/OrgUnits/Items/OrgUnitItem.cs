/*
 * A list entry for a real position. The constructor that takes a position id stores it without a
 * change notice and loads the unit, title and person at once; the other constructor leaves the
 * position at 0 with nothing loaded.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items
{
    public class OrgUnitItem : OrgUnitItemBase, IOrgUnitItem
    {
        public OrgUnitItem(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IOrgUnitsListManager orgUnitsListManager)
            : base(repository, orgUnitsListManager, dispatcher)
        {
        }


        public OrgUnitItem(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IOrgUnitsListManager orgUnitsListManager, int positionId)
            :base(repository, orgUnitsListManager, dispatcher)
        {
            _positionId = positionId;
            UpdateExecutor();
        }

    }
}
