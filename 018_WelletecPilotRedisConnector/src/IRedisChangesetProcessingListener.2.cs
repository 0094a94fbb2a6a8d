/*
 * Callback contract whose one async method receives DChangesetData.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisChangesetProcessingListener
    {
        Task OnChangesetProcessingCompletedAsync(DChangesetData data);
    }
}
