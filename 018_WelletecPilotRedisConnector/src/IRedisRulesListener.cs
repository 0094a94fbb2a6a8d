/*
 * Asynchronous callback receiving a newly added DRule; IRedisDatabaseManager pairs it with
 * NotifyRuleAdded and a Subscribe overload for this listener type.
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
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Represents a subscriber for changeset notifications
    /// </summary>
    public interface IRedisRulesListener
    {
        Task OnRuleAddedAsync(DRule rule);
    }
}
