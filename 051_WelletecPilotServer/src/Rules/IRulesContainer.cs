/*
 * Asynchronously gets a database's active rules as an array and invalidates that set.
 */
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Rules
{
    public interface IRulesContainer
    {
        Task<DRule[]> GetActiveRulesAsync(IDatabase database);

        Task InvalidateActiveRulesAsync(IDatabase database);
    }
}
