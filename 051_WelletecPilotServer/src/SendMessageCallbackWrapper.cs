/*
 * Three wrappers around IMessageCallback. MessageCallback forwards a created message only when the
 * database name matches the one it holds, and it can be switched to another database or detached.
 * MessageCallbackSafeWrapper turns a ClosedCallbackException into a false result, so a closed
 * client is told apart from a delivered call. Its equality follows the callback, so two wrappers
 * of the same callback are equal and hash alike. MessageCallbackWrapper forwards each call
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    public class MessageCallback
    {
        private IMessageCallback _callback;
        private string _database;

        public MessageCallback(IMessageCallback callback, string database)
        {
            _callback = callback;
            _database = database;
        }

        public void NotifyMessageCreated(string databaseName, NotifiableDMessage message, IMessageCallback sender)
        {
            // Names are compared ignoring case under the invariant culture, so "Main" and "MAIN"
            // match. The sender argument plays no part in the result.
            if(!string.Equals(_database,databaseName, StringComparison.InvariantCultureIgnoreCase))
                return;

            // After SetNullCallback, the null-conditional call makes this a no-op instead of
            // throwing.
            _callback?.NotifyMessageCreated(message);
        }

        public void SetDatabase(string database)
        {
            _database = database;
        }

        public void SetNullCallback()
        {
            _callback = null;
        }
    }

    public class MessageCallbackSafeWrapper
    {
        public IMessageCallback Callback { get; }

        public MessageCallbackSafeWrapper(IMessageCallback callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Only ClosedCallbackException is caught, and any other exception reaches the caller. The
        /// same pattern repeats in each notify method below, where true means the callback ran
        /// without closing.
        /// </summary>
        public bool NotifyMessageCreated(NotifiableDMessage message)
        {
            try
            {
                Callback.NotifyMessageCreated(message);
            }
            catch (ClosedCallbackException)
            {
                return false;
            }

            return true;
        }

        public bool NotifyOnline(int personId)
        {
            try
            {
                Callback.NotifyOnline(personId);
            }
            catch (ClosedCallbackException)
            {
                return false;
            }

            return true;
        }

        public bool NotifyOffline(int personId)
        {
            try
            {
                Callback.NotifyOffline(personId);
            }
            catch (ClosedCallbackException)
            {
                return false;
            }

            return true;
        }

        public bool NotifyTypingMessage(Guid chatId, int personId)
        {
            try
            {
                Callback.NotifyTypingMessage(chatId, personId);
            }
            catch (ClosedCallbackException)
            {
                return false;
            }

            return true;
        }

        public bool CreateNotification(DNotification notification)
        {
            try
            {
                Callback.CreateNotification(notification);
            }
            catch (ClosedCallbackException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Equality and hash code both follow Callback, so wrappers of one callback count as the
        /// same entry in hash sets and dictionaries. A null Callback hashes to 0.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            return obj is MessageCallbackSafeWrapper wrapper && wrapper.Callback.Equals(Callback);
        }

        protected bool Equals(MessageCallbackSafeWrapper other)
        {
            return Equals(Callback, other.Callback);
        }

        public override int GetHashCode()
        {
            return Callback?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Implements IMessageCallback by passing each call straight to the wrapped callback, with no
    /// filtering and no exception handling.
    /// </summary>
    public class MessageCallbackWrapper : IMessageCallback
    {
        private readonly IMessageCallback _callback;

        public MessageCallbackWrapper(IMessageCallback callback)
        {
            _callback = callback;
        }
        public void NotifyMessageCreated(NotifiableDMessage message)
        {
            _callback.NotifyMessageCreated(message);
        }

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
