/*
 * Synchronous callback that receives a change in a person's online state.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisPersonOnlineStateListener
    {
        void OnPersonStateChanged(PersonStateChange data);
    }
}
