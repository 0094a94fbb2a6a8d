/*
 * Closes notification streams for one session and returns a result, or for a whole database, or
 * for one login within it.
 */
using Welletec.Pilot.Server.Core.Controllers;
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
