/*
 * Minimal logging sink that takes informational text messages and reports exceptions.
 */
using System;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisLogger
    {
        void Info(string message);

        void Error(Exception exception);
    }
}
