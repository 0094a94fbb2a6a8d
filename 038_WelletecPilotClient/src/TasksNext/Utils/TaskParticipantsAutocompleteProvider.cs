/*
 * Supplies task-participant autocomplete items by walking the organisation tree down from one root
 * department and listing each position that has a person. The list is built on the first GetItems
 * call and kept. A person or metadata notification drops it, so the next call walks the tree
 * again.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    /// <summary>
    /// Поставщик автокомплита для TaskParticipantsEditor.
    /// Строит список сотрудников только из подразделений выбора.
    /// </summary>
    public class TaskParticipantsAutocompleteProvider : Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete.IOrgUnitAutocompleteProvider, IListener<INPerson>, IListener<INMetadata>
    {
        private readonly IProjectionsRepository _repository;
        private readonly int _rootDepartmentId;
        /// <summary>
        /// Null means the list is not built yet or was dropped by a notification.
        /// </summary>
        private List<OrgUnitItemAutocompleteItem> _autocompleteItems;

        public TaskParticipantsAutocompleteProvider(IProjectionsRepository repository, int rootDepartmentId)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _rootDepartmentId = rootDepartmentId;
        }

        /// <inheritdoc/>
        public List<OrgUnitItemAutocompleteItem> GetItems(Welletec.Pilot.DataClasses.Configuration.OrgUnitAttributeConfiguration attrConfiguration)
        {
            if (_autocompleteItems == null)
            {
                _autocompleteItems = new List<OrgUnitItemAutocompleteItem>();
                // GetChildren adds straight into the field, so the list must exist before the walk
                // starts.
                GetChildren(_rootDepartmentId);
            }

            return _autocompleteItems;
        }

        public void Notify(IEnumerable<INPerson> e)
        {
            // Only the cache is cleared here; the tree walk is deferred to the next GetItems.
            _autocompleteItems = null;
        }

        public void Notify(IEnumerable<INMetadata> e)
        {
            _autocompleteItems = null;
        }

        private void GetChildren(int itemId)
        {
            var orgUnit = _repository.GetOrganisationUnit(itemId);

            // Отсекаем ветку с корня, если родитель уже удалён или отменён.
            if (orgUnit.IsDeleted || orgUnit.IsCanceled)
            {
                return;
            }

            // Only positions add items; other units count only through their children. A position
            // without a person adds nothing, but its children are still visited.
            if (orgUnit.Kind == OrgUnitKind.Position)
            {
                var person = _repository.GetPersonOnOrganisationUnit(itemId);
                if (person != null)
                {
                    var itemName = PersonDisplayNameFormatter.Format(person, orgUnit);
                    _autocompleteItems.Add(new OrgUnitItemAutocompleteItem(itemName, orgUnit));
                }
            }

            // Recursion goes as deep as the tree below the root.
            foreach (var orgUnitChildId in orgUnit.Children)
            {
                GetChildren(orgUnitChildId);
            }
        }
    }
}
