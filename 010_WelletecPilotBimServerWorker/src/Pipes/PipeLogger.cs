/*
 * Adapts the pipe library's logger interface to log4net, sending each entry to two loggers, one
 * named for that interface and one for the worker.
 */
using System;
using log4net;
using ILogger = Welletec.Pilot.Pipes.ILogger;

namespace Welletec.Pilot.BimServer.Worker.Pipes
{
    class PipeLogger : ILogger
    {
        public void Error(Exception ex)
        {
            LogManager.GetLogger(typeof(ILogger)).Error(ex);
            LogManager.GetLogger(typeof(BimServerWorker)).Error(ex);
        }

        public void InfoFormat(string format, params object[] args)
        {
            LogManager.GetLogger(typeof(ILogger)).InfoFormat(format, args);
            LogManager.GetLogger(typeof(BimServerWorker)).InfoFormat(format, args);
        }
    }
}
