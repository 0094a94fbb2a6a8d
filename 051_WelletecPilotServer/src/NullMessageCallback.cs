/*
 * A do-nothing IMessageCallback: every method returns without acting, so it can be held in place
 * of a real message callback without null checks. One shared instance is exposed through Instance,
 * and the private constructor keeps anyone from creating more.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    public class NullMessageCallback : IMessageCallback
    {
        public static NullMessageCallback Instance { get; } = new NullMessageCallback();

        private NullMessageCallback()
        {
        }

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
