/*
 * Stages of agreement task progress, in thirds up to Complete.
 */
namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask
{
    public enum AgreementProgress
    {
        DoNotShow,
        None,
        Third,
        TwoThird,
        Complete,
    }
}
