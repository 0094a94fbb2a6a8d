/*
 * Adapts the log4net logger named "RedisLog" in the executing assembly's repository to
 * IRedisLogger. Because the constructor is private, instances come only from GetLogger, which
 * builds a new wrapper on each call.
 */
using System.Reflection;

using log4net;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisLogger : IRedisLogger
    {
        private readonly ILog _logger;

        private RedisLogger(ILog logger)
        {
            _logger = logger;
        }

        public static IRedisLogger GetLogger()
        {
            return new RedisLogger(LogManager.GetLogger(Assembly.GetExecutingAssembly(), "RedisLog"));
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Error(System.Exception exception)
        {
            _logger.Error(exception);
        }
    }
}
