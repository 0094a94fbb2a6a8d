/*
 * A list entry for an item not yet chosen: it has no position, title or person, and a callback
 * decides its visibility each time IsVisible is read.
 */
using System;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items
{
    public class NewOrgUnitItem : OrgUnitItemBase
    {
        private readonly Func<bool> _isVisibleFunc;

        public NewOrgUnitItem
        (
            IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher,
            IOrgUnitsListManager orgUnitsListManager,
            Func<bool> isVisibleFunc
        )
            : base(repository, orgUnitsListManager, dispatcher)
        {
            _isVisibleFunc = isVisibleFunc;
        }

        public override int PositionId
        {
            // Int32.MinValue keeps it apart from real position ids, and writes through the setter
            // are ignored.
            get { return Int32.MinValue; }
            protected set { }
        }

        public override string Title
        {
            get { return null; }
            protected set { }
        }

        public override string PersonName
        {
            get { return null; }
            protected set { }
        }

        public bool IsVisible
        {
            get { return _isVisibleFunc(); }
        }

        public void Invalidate()
        {
            // IsVisible has no backing field, so bindings re-run the callback only when this
            // raises the change.
            NotifyOfPropertyChange(nameof(IsVisible));
        }
    }
}
