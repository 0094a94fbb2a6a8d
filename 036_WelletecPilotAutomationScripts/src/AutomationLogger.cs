/*
 * Wraps a log4net ILog behind IAutomationLogger. Messages are passed as factories, so a string is
 * built only when its level is enabled.
 */
using System;
using log4net;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationLogger : IAutomationLogger
    {
        private readonly ILog _logger;

        public AutomationLogger(ILog logger)
        {
            _logger = logger;
        }
        
        /// <summary>
        /// The factory is not invoked at all when Info is disabled, so costly formatting such as
        /// ObjectToString over long lists is skipped.
        /// </summary>
        public void Info(Func<string> messageFactory)
        {
            if (_logger.IsInfoEnabled)
            {
                _logger.Info(messageFactory());
            }
        }

        public void Error(Func<string> messageFactory)
        {
            if (_logger.IsErrorEnabled)
            {
                _logger.Error(messageFactory());
            }
        }
    }
}
