/*
 * Listener for chat message events: an asynchronous callback when a message is sent and a
 * synchronous one when someone is typing, both taking the Redis DTOs.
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
    public interface IRedisMessagesListener
    {
        /// <summary>
        /// Receives RedisMessageSentData, whose Members map separates recipients who confirmed from
        /// those still pending.
        /// </summary>
        Task OnMessageSentAsync(RedisMessageSentData data);

        void OnMessageTyping(RedisMessageTypingData data);
    }
}
