/*
 * Subscribes the current person to every object whose id the selection delegate returns, skipping
 * objects that already list that person as a subscriber. All edits go into one modifier from the
 * context's repository, which is applied at the end only if it holds changes.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Controls.Commands
{
    class SubscribeToChangesCommand : SimpleCommand
    {
        private readonly Func<Guid[]> _selectedIds;
        private readonly IContext _context;

        public SubscribeToChangesCommand(Func<Guid[]> selectedIds, IContext context)
        {
            _selectedIds = selectedIds;
            _context = context;
        }

        public override void Execute()
        {
            var repository = _context.GetRepository();
            var modifier = repository.NewModifier();
            var personId = repository.CurrentPerson().Id;

            // The delegate is called here, so the ids reflect the selection at execution time, not
            // at construction.
            foreach (var id in _selectedIds())
            {
                var selectedItem = repository.GetObject(id);
                if (!selectedItem.Subscribers.Contains(personId))
                {
                    modifier.EditObject(selectedItem.Source).AddSubscriber(personId);
                }
            }

            if (modifier.AnyChanges())
                modifier.Apply();
        }
    }
}
