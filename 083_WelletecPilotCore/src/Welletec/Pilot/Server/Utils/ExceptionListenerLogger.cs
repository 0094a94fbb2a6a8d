/*
 * Logs every exception it receives as an error through the given log4net logger, and always
 * returns true.
 */
using Welletec.Pilot.Common;
using log4net;

namespace Welletec.Pilot.Server.Utils
{
    class ExceptionListenerLogger : IExceptionListener
    {
        private ILog _logger;

        public ExceptionListenerLogger(ILog logger)
        {
            _logger = logger;
        }

        public bool HandleError(System.Exception ex)
        {
            _logger.Error(ex);
            return true;
        }
    }
}
