namespace Welletec.Pilot.Server.Notifications
{
    using System;
    using System.Collections.Generic;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Server.Api.Contracts;

    /// <summary>
    /// Pushes chat events to the callbacks registered for each person in a database.
    /// </summary>
    public interface IMessageNotifier
    {
        /// <summary>
        /// Register callback for client-server notifications
        /// </summary>
        void RegisterCallback(string databaseName, int personId, IMessageCallback callback);

        /// <summary>
        /// Unregister callback for client-server notifications
        /// </summary>
        void UnregisterCallback(string databaseName, int personId, IMessageCallback callback);

        /// <summary>
        /// Sends out a notification of a new message to the members and returns the members that are online
        /// </summary>
        List<int> Send(DMessage message, string databaseName, Dictionary<int, bool> membersList, IMessageCallback excludingCallback);

        /// <summary>
        /// Sends out a notification that a person is typing a message
        /// </summary>
        void TypingMessage(string databaseName, Guid chatId, int personId, IEnumerable<int> personIdList);
    }
}
