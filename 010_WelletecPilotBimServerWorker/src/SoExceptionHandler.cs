/*
 * Wraps an action, with or without a result, so that any exception is logged, written as a fatal
 * error into the specific file report and turned into a process exit with the error code. Both
 * overloads share two helpers that keep report failures from stopping this path: opening falls
 * back to a new report, and a failed save is only logged, so Exit is still reached.
 */
using System;
using System.IO;

using Welletec.Pilot.BimServer.Process;
using log4net;

using IOPath = System.IO.Path;

namespace Welletec.Pilot.BimServer.Worker
{
    public class SoExceptionHandler : ISoExceptionHandler
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(SoExceptionHandler));

        public void HandleSo(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat($"BimService: Handled error. [{ex.GetType().Name}]{ex.Message}");

                var specificFileReport = OpenSpecificFileReport();

                specificFileReport.Errors.Add(new ErrorModel(ex));

                specificFileReport.ResultCode = ResultCode.FatalError;
                specificFileReport.ErrorResultCode = BimAdminResultCode.FatalError;

                SaveSpecificFileReport(specificFileReport);

                Environment.Exit(BimExitCode.Error);
            }
        }

        public T HandleSo<T>(Func<T> action)
        {
            try
            {
                T result = action();

                return result;
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat($"BimService: Handled error. [{ex.GetType().Name}]{ex.Message}");

                var specificFileReport = OpenSpecificFileReport();

                specificFileReport.Errors.Add(new ErrorModel(ex));

                specificFileReport.ResultCode = ResultCode.FatalError;
                specificFileReport.ErrorResultCode = BimAdminResultCode.FatalError;

                SaveSpecificFileReport(specificFileReport);

                Environment.Exit(BimExitCode.Error);

                // The language needs a return on every path; Exit ends the process, so the caller
                // never gets this default.
                return default;
            }
        }

        private SpecificFileReport OpenSpecificFileReport()
        {
            var openResult = SpecificFileReport.Open();

            if (openResult.IsSuccess)
                return openResult.Value;

            _logger.Error("Failed to open the specific file report", openResult.Exception);

            // When opening fails, a new empty report is used so the error can still be recorded
            // and saved.
            return new SpecificFileReport();
        }

        private void SaveSpecificFileReport(SpecificFileReport specificFileReport)
        {
            try
            {
                // Catching here matters because this runs inside a catch block; a throw would skip
                // the Exit call.
                specificFileReport.Save();
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to save the specific file report", exception);
            }
        }
    }
}
