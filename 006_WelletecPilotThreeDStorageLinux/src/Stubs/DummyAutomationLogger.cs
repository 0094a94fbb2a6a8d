using System;
using log4net;
using Welletec.Pilot.AutomationScripts;

namespace Welletec.Pilot.ThreeDStorageLinux.Stubs
{
    /// <summary>
    /// The automation scripts' log of the Linux client: it has no automation log window, so the
    /// messages go to the client's log.
    /// </summary>
    internal class DummyAutomationLogger : IAutomationLogger
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DummyAutomationLogger));

        public void Info(Func<string> messageFactory)
        {
            if (Logger.IsInfoEnabled)
                Logger.Info(messageFactory());
        }

        public void Error(Func<string> messageFactory)
        {
            Logger.Error(messageFactory());
        }
    }
}
