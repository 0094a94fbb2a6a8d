/*
 * An object identified by a validator id that can be told to invalidate.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.DateTimeView
{
    public interface IDateTimeInvalidator
    {
        string ValidatorId { get; }
        void Invalidate();
    }    
}
