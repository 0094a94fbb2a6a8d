/*
 * Adapts a log4net logger to the pipe library's ILogger by passing errors and formatted info
 * messages straight to the wrapped instance.
 */
using System;
using Welletec.Pilot.Pipes;
using log4net;

namespace Welletec.Pilot.Service.Pipes
{
    internal class PipeLogger : ILogger
    {
        private readonly ILog _log4NetLogger;

        public PipeLogger(ILog log4NetLogger)
        {
            _log4NetLogger = log4NetLogger;
        }

        public void Error(Exception ex)
        {
            _log4NetLogger.Error(ex);
        }

        public void InfoFormat(string format, params object[] args)
        {
            _log4NetLogger.InfoFormat(format, args);
        }
    }
}
