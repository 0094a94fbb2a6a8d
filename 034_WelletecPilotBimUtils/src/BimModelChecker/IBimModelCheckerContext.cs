using System;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    /// <summary>
    /// Cancellation surfaces as an exception from the ThrowIf methods, so callers must let it
    /// propagate and release resources in finally blocks.
    /// </summary>
    public interface IBimModelCheckerContext
    {
        /// <summary>
        /// Проверка на отмену
        /// </summary>
        void ThrowIfCanceled();

        /// <summary>
        /// Отчет о прогрессе и проверка на отмену операции
        /// </summary>
        void ReportProgressAndThrowIfCanceled(int totalCount, int progressCount, int successes, int failed, int state);
        void ReportResult(AnalyticSchemaCheckResult checkResult);
        void ReportCounters(int successed, int failed);
        void ReportError(Exception ex);
    }
}
