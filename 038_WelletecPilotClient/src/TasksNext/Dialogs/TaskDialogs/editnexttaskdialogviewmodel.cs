/*
 * Reuses the task details view model as an edit dialog. The constructor switches straight into
 * edit mode, and a successful save closes the view with a true result.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TaskDetails;


namespace Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs
{
    class EditNextTaskDialogViewModel : NextTaskDetailsViewModel, ITitleProvider
    {
        public EditNextTaskDialogViewModel(IViewModelContext viewModelContext, IObject selectedTaskObject, bool isReadonly)
            : base(viewModelContext, selectedTaskObject, isReadonly, null)
        {
            GoToEditMode();
        }

        public override bool SaveChanges()
        {
            var result = base.SaveChanges();
            // A failed save leaves the dialog open and returns false.
            if (result)
            {
                CloseView(true);
            }
            return result;
        }

        public virtual string Title => Welletec.Pilot.Client.Properties.Resources.TaskEditCaption + " - " + _selectedTaskObject.Title;
    }
}
