/*
 * Async callback contract with two parameterless signals: changeset created and changesets lock
 * expired.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisChangesetsListener
    {
        Task OnChangesetCreatedAsync();

        Task OnChangesetsLockExpiredAsync();
    }
}
