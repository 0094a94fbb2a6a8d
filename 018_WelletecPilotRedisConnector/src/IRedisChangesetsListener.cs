/*
 * Asynchronous callbacks for changeset events that carry no payload: one for a created changeset
 * and one for an expired changesets lock; IRedisDatabaseManager has a Subscribe overload for this
 * type.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisChangesetsListener
    {
        Task OnChangesetCreatedAsync();
        Task OnChangesetsLockExpiredAsync();
    }
}
