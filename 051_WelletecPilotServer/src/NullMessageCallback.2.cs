/*
 * Implements the message callback with methods that do nothing. Every call is accepted and
 * ignored, for code that needs a callback but has no client to notify.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class NullMessageCallback : IMessageCallback
    {
        private NullMessageCallback() { }
        /// <summary>
        /// The constructor is private, so this shared instance is the only way to get the type.
        /// </summary>
        public static NullMessageCallback Instance { get; } = new NullMessageCallback();

        public void NotifyMessageCreated(NotifiableDMessage message)
        {
        }

        public void NotifyMessagesCreated(List<NotifiableDMessage> messages)
        {
        }

        public void NotifyTypingMessage(Guid chatId, int personId)
        {
        }

        public void CreateNotification(DNotification notification)
        {
        }

        public void NotifyOnline(int personId)
        {
        }

        public void NotifyOffline(int personId)
        {
        }

        public void UpdateLastMessageDate(DateTime maxDate)
        {
        }
    }
}
