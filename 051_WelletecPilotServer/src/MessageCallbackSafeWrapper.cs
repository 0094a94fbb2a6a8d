/*
 * Wraps a message callback so that each notification reports whether the client is still reachable
 * instead of throwing when its channel is closed. Each notify method returns false when the call
 * throws ClosedCallbackException and true when it completes; any other exception still reaches the
 * caller. Equality and hash code follow the wrapped callback, so two wrappers around the same
 * callback compare equal and collapse into one entry in hash-based collections.
 */
using System;

namespace Welletec.Pilot.Server
{
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.Api.Contracts;
    using Welletec.Pilot.Transport;

    public class MessageCallbackSafeWrapper
    {
        public IMessageCallback Callback { get; }

        public MessageCallbackSafeWrapper(IMessageCallback callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// A false result means this callback's channel is closed, while true only means the call
        /// returned without throwing.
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

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (obj is MessageCallbackSafeWrapper wrapper)
                return wrapper.Callback.Equals(Callback);

            return false;
        }

        protected bool Equals(MessageCallbackSafeWrapper other)
        {
            return Equals(Callback, other.Callback);
        }

        /// <summary>
        /// A null callback hashes to 0, which is consistent with the protected Equals, since that
        /// treats two null callbacks as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Callback != null ? Callback.GetHashCode() : 0;
        }
    }
}
