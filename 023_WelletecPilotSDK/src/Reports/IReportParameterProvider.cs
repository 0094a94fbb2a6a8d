/*
 * Supplies a report's parameters, looks up a parameter's value by id and names the report context
 * type.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportParameterProvider
    {
        IReadOnlyList<IReportParameter> GetReportParameters();
        bool TryGetParameterValue(Guid id, out object value);
        Type ReportContextType { get; }
    }
}
