/*
 * Chat storage access: async loads of chats, messages and members, sending one message, and
 * IObservable streams of chat info and message updates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK.Data
{
    public interface IMessagesRepository
    {
        /// <summary>
        /// Takes a UTC date window and a maxNumber cap on how many messages come back.
        /// </summary>
        Task<IReadOnlyList<IChatMessage>> LoadMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber);
        Task<IReadOnlyList<IChatMember>> LoadChatMembersAsync(Guid chatId, DateTime dateFromUtc);
        Task SendMessageAsync(IChatMessage message);
        Task<IChat> LoadChatAsync(Guid id);
        /// <summary>
        /// skipObjectRelated defaults to true when the caller omits it.
        /// </summary>
        Task<IReadOnlyList<IChatInfo>> LoadChatsAsync(DateTime next, int count, bool skipObjectRelated = true);
        IObservable<IChatInfo> SubscribeChats();
        IObservable<IChatMessage> SubscribeChatMessages();
    }
}
