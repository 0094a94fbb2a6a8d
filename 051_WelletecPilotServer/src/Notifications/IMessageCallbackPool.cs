/*
 * Registers message callbacks per database and person, sends messages and typing signals, checks
 * online state, lets listeners subscribe to person connection state, and has calls to mark a
 * person offline or online.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Notifications
{
    public interface IMessageCallbackPool
    {
        /// <summary>
        /// Unregister takes the same database, person and callback triple as register.
        /// </summary>
        void RegisterCallback(string databaseName, int personId, IMessageCallback callback);

        void UnregisterCallback(string databaseName, int personId, IMessageCallback callback);

        /// <summary>
        /// membersList is keyed by person id, with a bool for each member.
        /// </summary>
        Task<List<int>> SendMessageAsync(DMessage message, string databaseName, Dictionary<int, bool> membersList);

        void TypingMessage(string databaseName, Guid chatId, int personId, IEnumerable<int> personIdList);

        bool CheckIsOnline(string databaseName, int person);

        void SubscribePersonState(IPersonConnectionStateListener personConnectionStateListener);
        void UnSubscribePersonState(IPersonConnectionStateListener personConnectionStateListener);

        /// <summary>
        /// Uses the same database name and person id pair as the register calls and the
        /// IPersonConnectionStateListener methods.
        /// </summary>
        void NotifyOffline(string databaseName, int personId);
        void NotifyOnline(string databaseName, int personId);
    }
}
