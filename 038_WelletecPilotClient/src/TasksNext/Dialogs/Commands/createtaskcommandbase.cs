/*
 * Shared base for task-creation commands. It holds the context and dialog model and allows
 * execution only when the model's CanCreate allows it. Its CreateTask gathers the card's attribute
 * values, the attachment source ids and the deadline settings, and passes them all to
 * NextTaskCommandOperations.CreateTask.
 */
using System;
using System.Linq;
using Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataModifier.NextTasks;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.Commands
{
    abstract class CreateTaskCommandBase : NextTaskCommand
    {
        protected readonly IContextWrapper _context;
        protected readonly ICreateTaskModelInteraction _model;

        protected CreateTaskCommandBase(IContextWrapper context, ICreateTaskModelInteraction model)
        {
            _context = context;
            _model = model;
        }

        protected INextTaskChangeBuilder CreateTask(Guid parentId, INPerson currentPerson, INextTaskModifier modifier, bool isTemplate)
        {
            // Only the first extended date-time control on the card is used. If the card has none,
            // the deadline days passed on are null.
            var dateTimeControlViewModel = _model.ObjectCardViewModel
                                 .ViewModelCollection
                                 .FirstOrDefault(x => x is ExtendedDateTimeCardControlViewModel)
                             as ExtendedDateTimeCardControlViewModel;

            return NextTaskCommandOperations.CreateTask(parentId, _model.Type, _model.CurrentTaskId,
                currentPerson, modifier, _model.GetAttrValues(!isTemplate),
                _model.Attachments.Select(a => a.StorageItem.Source.Id).ToList(), 
                isTemplate,
                dateTimeControlViewModel?.DateTimeViewModel.DeadlineDays,
                dateTimeControlViewModel?.DateTimeViewModel.HasCalendarSource == true);
        }

        public override bool CanExecute()
        {
            return _model.CanCreate();
        }
    }
}
