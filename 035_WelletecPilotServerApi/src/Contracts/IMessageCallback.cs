/*
 * Declares the messaging events a client handles. Every member returns void, so the side raising
 * them gets no answer back, and created messages arrive either one at a time or as a list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Client side of IMessagesAsyncApi: new messages, typing, presence and notifications.
    /// </summary>
    public interface IMessageCallback
    {
        void NotifyMessageCreated(NotifiableDMessage message);
        void NotifyMessagesCreated(List<NotifiableDMessage> messages);
        void NotifyTypingMessage(Guid chatId, int personId);
        void CreateNotification(DNotification notification);
        void NotifyOnline(int personId);
        void NotifyOffline(int personId);
        void UpdateLastMessageDate(DateTime maxDate);
    }
}
