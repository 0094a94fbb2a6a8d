/*
 * Runs an action and, on any exception, logs it, records it as a fatal error in the shared file
 * report, saves the report and ends the process with the error exit code; nothing is rethrown.
 */
using System;

using Welletec.Pilot.BimServer.Process;

using IOPath = System.IO.Path;
using log4net;

namespace Welletec.Pilot.BimServer.Worker.ExceptionHandler
{
    class LinuxSoExceptionHandler : ISoExceptionHandler
    {
        private readonly ILog _logger;

        public LinuxSoExceptionHandler()
        {
            _logger = LogManager.GetLogger(typeof(SoExceptionHandler));
        }

        public void HandleSo(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat($"BimService (linux): Handled error. [{ex.GetType().Name}]{ex.Message}");

                var specificFileReport = SpecificFileReport.Open().Value;

                specificFileReport.Errors.Add(new ErrorModel(ex));

                specificFileReport.ResultCode = ResultCode.FatalError;
                specificFileReport.ErrorResultCode = BimAdminResultCode.FatalError;
                specificFileReport.Save();

                // Exit ends the whole process, so the report has to be saved before this call.
                Environment.Exit(BimExitCode.Error);
            }
        }
    }
}
