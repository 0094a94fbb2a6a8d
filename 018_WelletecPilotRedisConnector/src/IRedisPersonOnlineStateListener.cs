/*
 * Callback for a change in a person's online state, receiving a PersonStateChange;
 * IRedisDatabaseManager offers a matching Subscribe overload.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisPersonOnlineStateListener
    {
        void OnPersonStateChanged(PersonStateChange data);
    }
}
