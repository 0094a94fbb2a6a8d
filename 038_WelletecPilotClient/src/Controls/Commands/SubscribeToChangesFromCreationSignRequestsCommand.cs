/*
 * Subscribes the current person to each selected object and also subscribes the people who hold
 * the given organisation-unit positions. For every selected id, the current person is added if
 * absent. Then, when position ids were supplied, each position is resolved to a person, and that
 * person is added if not already listed. All edits collect in one modifier, which is applied only
 * if it has changes.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Controls.Commands
{
    class SubscribeToChangesFromCreationSignRequestsCommand : SimpleCommand
    {
        private readonly Func<Guid[]> _selectedIds;
        private readonly IContext _context;
        /// <summary>
        /// May be null. In that case only the current person is subscribed.
        /// </summary>
        readonly System.Collections.Generic.IEnumerable<int> _positionIds;

        public SubscribeToChangesFromCreationSignRequestsCommand(Func<Guid[]> selectedIds, IContext context, System.Collections.Generic.IEnumerable<int> positionIds)
        {
            _selectedIds = selectedIds;
            _positionIds = positionIds;
            _context = context;
        }

        public override void Execute()
        {
            var repository = _context.GetRepository();
            var modifier = repository.NewModifier();
            var personId = repository.CurrentPerson().Id;

            foreach (var id in _selectedIds())
            {
                var selectedItem = repository.GetObject(id);
                if (!selectedItem.Subscribers.Contains(personId))
                {
                    modifier.EditObject(selectedItem.Source).AddSubscriber(personId);
                }

                // The position list is walked again for every selected object, so each position is
                // resolved once per object.
                if (_positionIds != null)
                {
                    foreach (var positionId in _positionIds)
                    {
                        INPerson person = repository.GetPersonOnOrganisationUnit(positionId);
                        // Positions that resolve to no person are skipped. Presence is checked
                        // against the subscriber list read from the repository for this object.
                        if (person != null && !selectedItem.Subscribers.Contains(person.Id))
                        {
                            modifier.EditObject(selectedItem.Source).AddSubscriber(person.Id);
                        }
                    }
                }                
            }

            if (modifier.AnyChanges())
                modifier.Apply();
        }
    }
}
