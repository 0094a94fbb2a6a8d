using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK.ObjectCard
{
    /// <summary>
    /// Asked before an object card is submitted; false keeps the card open.
    /// </summary>
    public interface IObjectCardValidationBeforeSubmitHandler
    {
        Task<bool> ValidateObjectCardBeforeSubmitAsync(ObjectCardContext context, CancellationToken token);
    }
}
