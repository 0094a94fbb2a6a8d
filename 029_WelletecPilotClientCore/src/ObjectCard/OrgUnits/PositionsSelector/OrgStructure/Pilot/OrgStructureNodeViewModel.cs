/*
 * A tree node for one organisation unit in a position selector, built from the projections
 * repository. Each node creates its children from the repository's units, skipping groups and
 * deleted units, and optionally positions with no person, then orders them. Of the two comparers,
 * one sorts nodes bosses first, then by kind, then by title; the other sorts by kind and then by
 * the units themselves. A shared check manager, when given, keeps each node's checked state in
 * step with its checked list in both directions.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.VisualElements.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot
{
    public class OrgStructureNodeViewModel : OrgStructureNodeViewModelBase
    {
        protected readonly IProjectionsRepository _repository;
        /// <summary>
        /// When true, LoadOrgUnits drops positions with no person assigned.
        /// </summary>
        private readonly bool _showOnlyAssigned;
        /// <summary>
        /// Filled on the first read of Title; later reads return this text even if the active
        /// person changes.
        /// </summary>
        private string _title;

        private readonly int _positionId;
        protected readonly ICheckPositionManager _checkPositionManager;

        public OrgStructureNodeViewModel(INOrganisationUnit organisationUnit, OrgStructureNodeViewModelBase parent, 
            IOrgUnitNodeSelectionManager nodeSelectionManager, IProjectionsRepository repository, ICheckPositionManager checkPositionManager, bool showOnlyAssigned, bool allowGroups = true) 
            : base(organisationUnit, parent, nodeSelectionManager, OrgStructureTitleNodeViewModelComparer.Instance, allowGroups)
        {
            _repository = repository;
            _showOnlyAssigned = showOnlyAssigned;
            // With a null manager, _checkPositionManager stays null: no checked-list events
            // arrive, and IsCheckedChanged notifies nobody.
            if (checkPositionManager != null)
            {
                _checkPositionManager = checkPositionManager;
                _checkPositionManager.CheckedListChanged += OnCheckedListChanged;
            }
            _positionId = organisationUnit.Id;

            Initialize();
        }

        public int PositionId
        {
            get { return _positionId; }
        }

        public override string Title
        {
            get
            {
                if (_title != null)
                {
                    return _title;
                }
                var person = _repository.GetPersonOnOrganisationUnit(OrganisationUnit.Id, PersonOnPositionKind.Active);
                _title = OrganisationUtils.GetTitle(OrganisationUnit, person);
                return _title;
            }
        }

        public bool ContainsText(string text)
        {
            // First tries a case-insensitive, culture-invariant match on the title; only if that
            // fails does it ask the active person's own text search, and no active person gives
            // false.
            if (Title.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                return true;
            }
            var person = _repository.GetPersonOnOrganisationUnit(OrganisationUnit.Id, PersonOnPositionKind.Active);
            return person != null && person.ContainsText(text);
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Groups never become children; each child shares this node's managers and filter but
            // gets allowGroups at its default of true. OrderBy on IsBoss puts false before true,
            // so non-boss units come first, then they are sorted by title.
            return orgUnits.Where(ou => ou.Kind != OrgUnitKind.Group)
                .Select(ou => new OrgStructureNodeViewModel(ou, this, _nodeSelectionManager, _repository, _checkPositionManager, _showOnlyAssigned))
                .OrderBy(x => x.OrganisationUnit.IsBoss)
                .ThenBy(x => x.Title)
                .ToList();
        }

        protected override IEnumerable<INOrganisationUnit> LoadOrgUnits(IEnumerable<int> orgUnitsIds)
        {
            if (_showOnlyAssigned)
            {
                // For example, a position with Person 0 is dropped, while a unit of any other kind
                // is kept whatever its Person value.
                return orgUnitsIds
                    .Select(id => _repository.GetOrganisationUnit(id))
                    .Where(ou => !ou.IsDeleted && (ou.Kind != OrgUnitKind.Position || ou.Person > 0))
                    .ToList();
            }

            return orgUnitsIds
                .Select(id => _repository.GetOrganisationUnit(id))
                .Where(ou => !ou.IsDeleted)
                .ToList();
        }

        void OnCheckedListChanged(object sender, EventArgs e)
        {
            // A null checked list counts as unchecked; the lookup uses Id, not PositionId.
            IsChecked = _checkPositionManager.CheckedList != null && _checkPositionManager.CheckedList.Contains(this.Id);
        }

        protected override void IsCheckedChanged()
        {
            if (_checkPositionManager != null)
            {
                // Reports the new checked state back to the shared manager.
                _checkPositionManager.OnPositionIsCheckedChanged(this);
            }
        }
    }

    public class OrgStructureTitleNodeViewModelComparer : IComparer<INodeViewModel>, IComparer
    {
        public static readonly OrgStructureTitleNodeViewModelComparer Instance = new OrgStructureTitleNodeViewModelComparer();

        private OrgStructureTitleNodeViewModelComparer() { }

        public int Compare(object x, object y)
        {
            // Both arguments must be OrgStructureNodeViewModel; any other type throws
            // InvalidCastException.
            return Compare((OrgStructureNodeViewModel)x, (OrgStructureNodeViewModel)y);
        }

        public int Compare(INodeViewModel left, INodeViewModel right)
        {
            var x = (OrgStructureNodeViewModel)left;
            var y = (OrgStructureNodeViewModel)right;

            return Compare(x, y);
        }

        private int Compare(OrgStructureNodeViewModel x, OrgStructureNodeViewModel y)
        {
            // Bosses sort before non-bosses, regardless of kind or title.
            if (x.OrganisationUnit.IsBoss != y.OrganisationUnit.IsBoss)
            {
                return x.OrganisationUnit.IsBoss ? -1 : 1;
            }

            var kindComparison = OrgUnitKindComparer.Compare(x.Kind, y.Kind); 
            if (kindComparison != 0)
            {
                return kindComparison;
            }

            // Ordinal, so case matters: "B" (66) sorts before "a" (97).
            return string.Compare(x.Title, y.Title, StringComparison.Ordinal);
        }
    }

    public class OrgStructureNodeViewModelComparer : IComparer<INodeViewModel>, IComparer
    {
        public static readonly OrgStructureNodeViewModelComparer Instance = new OrgStructureNodeViewModelComparer();


        private OrgStructureNodeViewModelComparer() { }

        public int Compare(object x, object y)
        {
            return Compare((OrgStructureNodeViewModel)x, (OrgStructureNodeViewModel)y);
        }

        public int Compare(INodeViewModel left, INodeViewModel right)
        {
            var x = (OrgStructureNodeViewModel)left;
            var y = (OrgStructureNodeViewModel)right;

            return Compare(x, y);
        }

        private int Compare(OrgStructureNodeViewModel x, OrgStructureNodeViewModel y)
        {
            // Unlike the title comparer, this one does not consider boss status or titles.
            var kindComparison = OrgUnitKindComparer.Compare(x.Kind, y.Kind);
            if (kindComparison != 0)
            {
                return kindComparison;
            }

            return Compare(x.OrganisationUnit, y.OrganisationUnit);
        }

        public static int Compare(INOrganisationUnit x, INOrganisationUnit y)
        {
            // Static, so pairs of units can be compared without node view models.
            return OrgUnitComparer.Compare(x, y);
        }
    }
}
