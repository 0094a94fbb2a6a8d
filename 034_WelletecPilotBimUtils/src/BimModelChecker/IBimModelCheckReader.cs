/*
 * Disposable reader that returns whole model-check results, or the analytic schema check results
 * for one Guid.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public interface IBimModelCheckReader : IDisposable
    {
        BimModelCheckResults GetResults();
        IEnumerable<AnalyticSchemaCheckResult> GetAnalyticSchemaResult(Guid id);
    }
}
