/*
 * Declares closing notification streams by session id, by database, or by database and login; only
 * the session-id form returns a result.
 */
using System;

namespace Welletec.Pilot.Server.Core.gRPC
{
    public interface INotificationController
    {
        NotificationCloseResult CloseSessionStreams(Guid sessionId);

        void CloseSessionStreams(string database);

        void CloseSessionStreams(string databaseName, string login);
    }
}
