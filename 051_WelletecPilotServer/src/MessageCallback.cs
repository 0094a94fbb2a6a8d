/*
 * Forwards message-created notifications to a single callback only for the database it is bound
 * to, comparing names case-insensitively. SetDatabase rebinds it, and SetNullCallback silences it,
 * because the forwarding call skips a null callback.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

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
            if (!string.Equals(_database, databaseName, StringComparison.InvariantCultureIgnoreCase))
                return;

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
}
