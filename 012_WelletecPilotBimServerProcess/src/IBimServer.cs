/*
 * Top-level server control: connect with stored or given credentials, disconnect, and report
 * status and connection messages. Thread counts for general processing and for collision detection
 * are tuned separately.
 */
using System;
using System.Security;

namespace Welletec.Pilot.BimServer.Process
{
    public interface IBimServer : IDisposable
    {
        event EventHandler<string> ConnectionStateMessage;

        void Connect();
        /// <summary>
        /// The password arrives as a SecureString here, while UpdateRabbitMqParams takes a plain
        /// string.
        /// </summary>
        void Connect(string url, string login, SecureString pass);

        void Disconnect();

        string GetStatus();

        void SetThreadsCount(int count);

        int GetThreadsCount();

        int GetCollisionDetectorThreadsCount();

        void SetCollisionDetectorThreadsCount(int count);

        void UpdateRabbitMqParams(string hostName, int port, string username, string pass);
    }
}
