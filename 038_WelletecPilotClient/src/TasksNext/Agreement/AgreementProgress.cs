/*
 * Agreement progress steps; DoNotShow, not None, is the zero default value.
 */
namespace Welletec.Pilot.Client.TasksNext.Agreement
{
    public enum AgreementProgress
    {
        DoNotShow,
        None,
        Third,
        TwoThird,
        Complete
    }
}
