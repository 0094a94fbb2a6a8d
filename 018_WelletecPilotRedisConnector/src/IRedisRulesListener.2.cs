/*
 * Asynchronous callback invoked with a rule that was added.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisRulesListener
    {
        Task OnRuleAddedAsync(DRule rule);
    }
}
