/*
 * Callback contract for receiving changes in database state data.
 */
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisDatabaseStateListener
    {
        void OnDatabaseStateChanged(RedisDatabaseStateData data);
    }
}
