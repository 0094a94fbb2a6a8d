/*
 * Two modes for the task filter dialog: Create and Modify.
 */
namespace Welletec.Pilot.Client.TasksNext.Dialogs.TaskDialogs
{
    public enum TaskFilterDialogMode
    {
        Create,
        Modify
    }
}
