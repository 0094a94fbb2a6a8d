/*
 * Serves as the org-unit autocomplete provider. It lazily builds a list of entries for org units
 * that have a person assigned and caches it. Any notification about people or metadata drops the
 * cache, so the following GetItems call rebuilds the list from the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    public class OrgUnitItemsAutocompleteProvider : IOrgUnitAutocompleteProvider, IListener<INPerson>, IListener<INMetadata>
    {
        private readonly IProjectionsRepository _repository;
        private List<ExecutorAutocompleteItem> _autocompleteItems;

        public OrgUnitItemsAutocompleteProvider(IProjectionsRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public List<ExecutorAutocompleteItem> GetItems()
        {
            // Until the cache is cleared, every caller gets the same list instance.
            if (_autocompleteItems == null)
            {
                // Leaves out deleted or canceled units and units with no person on them; labels
                // come from PersonDisplayNameFormatter, in the repository's enumeration order.
                _autocompleteItems = _repository.GetOrganisationUnits()
                    .Select(x => x.Value)
                    .Select(orgUnit => new
                    {
                        orgUnit,
                        person = _repository.GetPersonOnOrganisationUnit(orgUnit.Id)
                    })
                    .Where(a => !a.orgUnit.IsDeleted && !a.orgUnit.IsCanceled && a.person != null)
                    .Select(a => new
                    {
                        a.orgUnit,
                        detailedTitle = PersonDisplayNameFormatter.Format(a.person, a.orgUnit)
                    })
                    .Select(a => new ExecutorAutocompleteItem(a.detailedTitle, a.orgUnit))
                    .ToList();
            }

            return _autocompleteItems;
        }

        public void Notify(IEnumerable<INPerson> e)
        {
            // Clears the cache on any people change without looking at which people changed.
            _autocompleteItems = null;
        }

        public void Notify(IEnumerable<INMetadata> e)
        {
            // Metadata changes clear the cache too, so the next call rebuilds the list.
            _autocompleteItems = null;
        }
    }
}
