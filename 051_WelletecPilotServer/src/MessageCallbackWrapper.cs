/*
 * Implements the message callback interface by passing every call unchanged to the callback given
 * at construction. There is no filtering, catching or argument change, so exceptions from the
 * inner callback reach the caller as they are.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    public class MessageCallbackWrapper: IMessageCallback
    {
        /// <summary>
        /// Not checked for null; with a null callback, every member throws NullReferenceException
        /// when called.
        /// </summary>
        private readonly IMessageCallback _callback;

        public MessageCallbackWrapper(IMessageCallback callback)
        {
            _callback = callback;
        }

        public void NotifyMessageCreated(NotifiableDMessage message)
        {
            _callback.NotifyMessageCreated(message);
        }

        /// <summary>
        /// The list is passed by reference, not copied.
        /// </summary>
        public void NotifyMessagesCreated(List<NotifiableDMessage> messages)
        {
            _callback.NotifyMessagesCreated(messages);
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
            _callback.NotifyTypingMessage(chatId, personId);
        }

        public void CreateNotification(DNotification notification)
        {
            _callback.CreateNotification(notification);
        }

        public void NotifyOnline(int personId)
        {
            _callback.NotifyOnline(personId);
        }

        public void NotifyOffline(int personId)
        {
            _callback.NotifyOffline(personId);
        }

        public void UpdateLastMessageDate(DateTime maxDate)
        {
            _callback.UpdateLastMessageDate(maxDate);
        }
    }
}
