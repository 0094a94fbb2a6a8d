/*
 * Stands in for a report parameter source that has none: no context type, an empty parameter list,
 * and every value lookup fails with a null value.
 */
using Welletec.Pilot.SDK.Reports;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Reports
{
    public class DummyReportParameterProvider : IReportParameterProvider
    {
        public Type ReportContextType => null;
        public IReadOnlyList<IReportParameter> GetReportParameters() => new IReportParameter[0];
        public bool TryGetParameterValue(Guid id, out object value)
        {
            value = null;
            return false;
        }
    }
}
