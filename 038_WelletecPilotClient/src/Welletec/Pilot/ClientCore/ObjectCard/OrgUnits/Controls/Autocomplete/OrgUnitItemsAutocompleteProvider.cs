using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete
{
    /// <summary>
    /// Suggestions for an org-unit field: the staffed positions, departments and groups under the
    /// root department (0: the whole organisation), as the field's configuration allows them. The
    /// list is built on first use and dropped when people or org units change.
    /// </summary>
    public class OrgUnitItemsAutocompleteProvider : IOrgUnitAutocompleteProvider, IListener<INPerson>, IListener<INOrganisationUnit>, IDispatchingListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly int _rootDepartmentId;
        private List<OrgUnitItemAutocompleteItem> _autocompleteItems;

        public OrgUnitItemsAutocompleteProvider(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, int rootDepartmentId = 0)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            Dispatcher = dispatcher;
            _rootDepartmentId = rootDepartmentId;
            _repository.Subscribe((IListener<INPerson>)this);
            _repository.Subscribe((IListener<INOrganisationUnit>)this);
        }

        public IContextThreadDispatcher Dispatcher { get; }

        public List<OrgUnitItemAutocompleteItem> GetItems(OrgUnitAttributeConfiguration attrConfiguration)
        {
            if (_autocompleteItems == null)
            {
                _autocompleteItems = new List<OrgUnitItemAutocompleteItem>();
                AddChildren(_rootDepartmentId);
            }

            if (attrConfiguration == null)
                return _autocompleteItems.ToList();

            return _autocompleteItems.Where(x =>
                    x.OrgUnit.Kind == OrgUnitKind.Position ? attrConfiguration.AllowPersons :
                    x.OrgUnit.Kind == OrgUnitKind.Department ? attrConfiguration.AllowDepartments :
                    attrConfiguration.AllowGroups)
                .ToList();
        }

        /// <summary>
        /// The unit's title with its parent's, e.g. "Design (Engineering)"; a unit right under the
        /// root, or whose parent is unknown, gives its own title.
        /// </summary>
        public static string GetOrgUnitTitleWithParent(IProjectionsRepository repository, INOrganisationUnit orgUnit)
        {
            if (orgUnit.ParentId == 0 || orgUnit.ParentId == orgUnit.Id)
                return orgUnit.Title;
            var parent = repository.GetOrganisationUnit(orgUnit.ParentId);
            if (parent == null || parent.Id != orgUnit.ParentId || string.IsNullOrEmpty(parent.Title))
                return orgUnit.Title;
            return $"{orgUnit.Title} ({parent.Title})";
        }

        public void Notify(IEnumerable<INPerson> e)
        {
            _autocompleteItems = null;
        }

        public void Notify(IEnumerable<INOrganisationUnit> e)
        {
            _autocompleteItems = null;
        }

        /// <summary>
        /// Depth first; a deleted or cancelled unit hides its whole branch. Positions count only
        /// with a person on them; the root itself is never offered.
        /// </summary>
        private void AddChildren(int itemId)
        {
            var orgUnit = _repository.GetOrganisationUnit(itemId);
            if (orgUnit == null || orgUnit.IsDeleted || orgUnit.IsCanceled)
                return;

            switch (orgUnit.Kind)
            {
                case OrgUnitKind.Position:
                    var person = _repository.GetPersonOnOrganisationUnit(itemId, PersonOnPositionKind.Main);
                    if (person != null)
                        _autocompleteItems.Add(new OrgUnitItemAutocompleteItem(PersonDisplayNameFormatter.Format(person, orgUnit), orgUnit, person));
                    break;
                case OrgUnitKind.Department:
                case OrgUnitKind.Group:
                    if (itemId != _rootDepartmentId)
                        _autocompleteItems.Add(new OrgUnitItemAutocompleteItem(GetOrgUnitTitleWithParent(_repository, orgUnit), orgUnit));
                    break;
            }

            foreach (var childId in orgUnit.Children)
                AddChildren(childId);
        }
    }
}
