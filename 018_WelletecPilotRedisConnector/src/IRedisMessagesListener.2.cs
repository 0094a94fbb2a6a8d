/*
 * Message callbacks: sent messages are handled asynchronously, and typing indications are handled
 * synchronously.
 */
using System.Threading.Tasks;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisMessagesListener
    {
        Task OnMessageSentAsync(RedisMessageSentData data);

        void OnMessageTyping(RedisMessageTypingData data);
    }
}
