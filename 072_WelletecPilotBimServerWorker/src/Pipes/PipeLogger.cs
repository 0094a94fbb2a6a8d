/*
 * Adapts a log4net logger to the pipe library's ILogger, forwarding errors and formatted info
 * messages unchanged, so the admin pipe server writes to the worker's log.
 */
using Welletec.Pilot.Pipes;
using log4net;

namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    class PipeLogger : ILogger
    {
        private readonly ILog _log4Net;
        public PipeLogger(ILog log4Net)
        {
            _log4Net = log4Net;
        }
        public void Error(System.Exception ex)
        {
            _log4Net.Error(ex);
        }

        public void InfoFormat(string format, params object[] args)
        {
            _log4Net.InfoFormat(format, args);
        }
    }
}
