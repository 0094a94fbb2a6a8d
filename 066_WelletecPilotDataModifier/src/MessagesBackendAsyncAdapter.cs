/*
 * Exposes a synchronous IMessagesBackend through the async messages interface. Each method runs
 * the blocking call to completion on the caller's thread and returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    internal class MessagesBackendAsyncAdapter : IMessagesBackendAsync
    {
        private readonly IMessagesBackend _backend;

        public MessagesBackendAsyncAdapter(IMessagesBackend backend)
        {
            _backend = backend;
        }

        public Task SendMessageAsync(INMessage message)
        {
            // Because the method is not async, an exception from the backend reaches the caller
            // directly instead of being stored in the returned task.
            _backend.SendMessage(message);
            return Task.CompletedTask;
        }

        public Task LoadChatMembersAsync(Guid chatId, IResultListener<INChatMember> chatMembersListener)
        {
            _backend.LoadChatMembers(chatId, chatMembersListener);
            return Task.CompletedTask;
        }

        public Task TypingMessageAsync(Guid chatId)
        {
            _backend.TypingMessage(chatId);
            return Task.CompletedTask;
        }

        public Task CheckIsOnlineAsync(int personId)
        {
            _backend.CheckIsOnline(personId);
            return Task.CompletedTask;
        }
    }
}
