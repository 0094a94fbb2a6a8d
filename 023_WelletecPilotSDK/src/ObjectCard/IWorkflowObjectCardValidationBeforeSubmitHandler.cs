using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK.ObjectCard
{
    /// <summary>
    /// Asked before a workflow card is submitted, with the workflow's card and, per stage, the
    /// cards of its tasks; false keeps the card open.
    /// </summary>
    public interface IWorkflowObjectCardValidationBeforeSubmitHandler
    {
        Task<bool> ValidateWorkflowObjectCardBeforeSubmitAsync(ObjectCardContext workflowContext, ObjectCardContext[][] taskContexts, CancellationToken token);
    }
}
