/*
 * View model for one unit in the organisation tree, plus the comparer that orders sibling nodes.
 * Each node subscribes to the manager's CheckedListChanged in its constructor, and on each
 * broadcast it sets its own tick from whether CheckedList holds its Id. A tick change goes back to
 * the manager through IsCheckedChanged. Child nodes inherit the repository, manager and
 * show-only-assigned flag from their parent, and group units are left to the groups branch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.Client.Dialogs.SharingSettings.OrgStructure;
using Welletec.Pilot.Theme;
using System.Windows;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;

namespace Welletec.Pilot.Client.SharingSettings
{
    public class OrgStructureNodeViewModel : OrgStructureNodeViewModelBase
    {
        protected readonly IProjectionsRepository _repository;
        private readonly bool _showOnlyAssigned;
        private string _title;
        private readonly int _positionId;
        protected readonly ICheckPositionManager _checkPositionManager;
        public OrgStructureNodeViewModel(INOrganisationUnit organisationUnit,
            OrgStructureNodeViewModelBase parent,
            IOrgUnitNodeSelectionManager nodeSelectionManager,
            IProjectionsRepository repository,
            ICheckPositionManager checkPositionManager,
            bool showOnlyAssigned)
            : base(organisationUnit, parent, nodeSelectionManager, OrgStructureNodeViewModelComparer.Instance)
        {
            _repository = repository;
            _showOnlyAssigned = showOnlyAssigned;
            // A null manager is allowed; the node then neither follows the broadcast nor reports
            // its tick changes.
            if (checkPositionManager != null)
            {
                _checkPositionManager = checkPositionManager;
                _checkPositionManager.CheckedListChanged += OnCheckedListChanged;
            }
            _positionId = organisationUnit.Id;
            // Runs only after every field is stored; the overrides below read _repository and
            // _showOnlyAssigned.
            Initialize();
        }

        public int PositionId
        {
            get { return _positionId; }
        }

        public override string Title
        {
            // Computed on first read from the unit and the person on it, then cached, so later
            // repository changes do not alter it.
            get { return _title ?? (_title = OrganisationUtils.GetTitle(OrganisationUnit, _repository.GetPersonOnOrganisationUnit(OrganisationUnit.Id))); }
        }

        protected override IEnumerable<OrgStructureNodeViewModelBase> CreateChildNodes(IEnumerable<INOrganisationUnit> orgUnits)
        {
            // Group units are skipped here, and every child receives this node's filter flag.
            return orgUnits.Where(ou => ou.Kind != OrgUnitKind.Group).Select(ou => new OrgStructureNodeViewModel(ou, this, _nodeSelectionManager, _repository, _checkPositionManager, _showOnlyAssigned));
        }

        protected override IEnumerable<INOrganisationUnit> LoadOrgUnits(IEnumerable<int> orgUnitsIds)
        {
            // Example: ids 5, 6 and 7, where 6 is deleted and 7 is a position with Person 0, give
            // only unit 5; without the flag, units 5 and 7 are kept. Units of other kinds stay
            // regardless of Person.
            if (_showOnlyAssigned)
            {
                return orgUnitsIds.Select(id => _repository.GetOrganisationUnit(id))
                                  .Where(ou => !ou.IsDeleted && (ou.Kind != OrgUnitKind.Position || ou.Person > 0)).ToList();
            }
            return orgUnitsIds.Select(id => _repository.GetOrganisationUnit(id)).Where(ou => !ou.IsDeleted).ToList();
        }

        private void OnCheckedListChanged(object sender, EventArgs e)
        {
            // Uses Id, which subclasses may override, so a member node is matched by its combined
            // id; a null list unticks the node.
            IsChecked = _checkPositionManager.CheckedList != null && _checkPositionManager.CheckedList.Contains(Id);
        }

        protected override void IsCheckedChanged()
        {
            if (_checkPositionManager != null)
            {
                _checkPositionManager.OnPositionIsCheckedChanged(this);
            }
        }
    }

    /// <summary>
    /// Orders nodes by kind first, then by their units. Both overloads cast to
    /// OrgStructureNodeViewModel, so any other node type throws InvalidCastException.
    /// </summary>
    internal class OrgStructureNodeViewModelComparer : IComparer<INodeViewModel>, IComparer
    {
        /// <summary>
        /// Single shared instance; the constructor is private.
        /// </summary>
        public static readonly OrgStructureNodeViewModelComparer Instance = new OrgStructureNodeViewModelComparer();

        private OrgStructureNodeViewModelComparer()
        {
        }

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
            int kindComparisonResult = OrgUnitKindComparer.Compare(x.Kind, y.Kind);
            if (kindComparisonResult != 0)
            {
                return kindComparisonResult;
            }
            return Compare(x.OrganisationUnit, y.OrganisationUnit);
        }

        public static int Compare(INOrganisationUnit x, INOrganisationUnit y)
        {
            return OrgUnitComparer.Compare(x, y);
        }
    }
}
