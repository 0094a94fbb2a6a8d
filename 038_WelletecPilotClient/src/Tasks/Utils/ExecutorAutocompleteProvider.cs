/*
 * Builds and caches the autocomplete list of org units that have a person assigned. Notifications
 * about people or metadata clear the cache, so the next GetItems call rebuilds the list from the
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.Utils
{
    public class ExecutorAutocompleteProvider : IListener<INPerson>, IListener<INMetadata>
    {
        private readonly IProjectionsRepository _repository;
        private List<ExecutorAutocompleteItem> _autocompleteItems;

        public ExecutorAutocompleteProvider(IProjectionsRepository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            _repository = repository;
        }

        public List<ExecutorAutocompleteItem> GetItems()
        {
            // The same list instance is returned until a notification clears it, so all callers
            // share it.
            if (_autocompleteItems == null)
            {
                // Skips deleted or canceled units and units with no person on them; each label
                // comes from PersonDisplayNameFormatter, and the order follows the repository's
                // enumeration of its units.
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
            // Any change to people clears the cache; the changed items themselves are not read.
            _autocompleteItems = null;
        }

        public void Notify(IEnumerable<INMetadata> e)
        {
            // A metadata change also clears the cache, because it can change which units are shown
            // or how they are labeled.
            _autocompleteItems = null;
        }
    }
}
