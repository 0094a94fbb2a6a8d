/*
 * Minimal logging sink for informational text and exceptions.
 */
using System;
using System.Net.Sockets;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisLogger
    {
        void Info(string message);
        void Error(Exception exception);
    }
}
