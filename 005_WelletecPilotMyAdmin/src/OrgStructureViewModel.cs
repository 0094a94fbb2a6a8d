using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Dialogs.PositionsSelector;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.OrgStructureTab.OrgStructure.NodeViewModel;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The organisation structure of an opened database, as OrgStructureView shows it: the tree
    /// from the root unit, positions titled with the person on them, the groups in a branch of
    /// their own; the units the administrator selected or checked.
    /// </summary>
    public class OrgStructureViewModel : PropertyChangedBase, IAdminOrgStructureNodesManager
    {
        private readonly IDatabaseContext _databaseContext;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly INodeSelectionConfig _config;
        private AdminOrgStructureRootNodeViewModel _rootNode;
        private bool _allowChecking;

        public OrgStructureViewModel(IDatabaseContext databaseContext, IContextThreadDispatcher dispatcher, bool allowChecking)
        {
            _databaseContext = databaseContext ?? throw new ArgumentNullException(nameof(databaseContext));
            _dispatcher = dispatcher;
            _allowChecking = allowChecking;
            _config = new PositionSelectorConfig { IsPositionCheckable = allowChecking, IsDepartmentCheckable = allowChecking };
            SelectedOrgUnits = new List<IOrgStructureNodeViewModel>();
            BuildOrgStructure();
        }

        public AdminOrgStructureRootNodeViewModel RootNode
        {
            get { return _rootNode; }
            private set { _rootNode = value; NotifyOfPropertyChange(nameof(RootNode)); }
        }

        public bool AllowChecking
        {
            get { return _allowChecking; }
            set { _allowChecking = value; NotifyOfPropertyChange(nameof(AllowChecking)); }
        }

        public IList<IOrgStructureNodeViewModel> SelectedOrgUnits { get; set; }

        public INodeSelectionConfig Config => _config;

        public void BuildOrgStructure()
        {
            var rootUnit = _databaseContext.GetOrganisationUnit(DOrganisationUnit.ROOT_ID);
            RootNode = new AdminOrgStructureRootNodeViewModel(rootUnit, null, _databaseContext, this, true, _dispatcher);
        }

        public void OnSelectionChanged()
        {
            // The selection list is changed in place by the view; its readers are told here.
            NotifyOfPropertyChange(nameof(SelectedOrgUnits));
        }

        public void OnNodeUpdated(OrgStructureNodeViewModel node)
        {
            // The selection keeps the updated node in place of the one it replaced.
            var index = SelectedOrgUnits.IndexOf(node);
            if (index >= 0)
                SelectedOrgUnits[index] = node;
        }
    }
}
