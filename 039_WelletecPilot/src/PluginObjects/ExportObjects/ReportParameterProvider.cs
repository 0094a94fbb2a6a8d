/*
 * Exports the report parameter provider to MEF and forwards the parameter list, per-id value
 * lookups and the report context type to the wrapped provider.
 */
using Welletec.Pilot.SDK.Reports;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IReportParameterProvider))]
  public class ReportParameterProvider : IReportParameterProvider
  {
    private readonly IReportParameterProvider _reportParameterProvider;

    public ReportParameterProvider(IReportParameterProvider reportParameterProvider)
    {
      _reportParameterProvider = reportParameterProvider;
    }

    public IReadOnlyList<IReportParameter> GetReportParameters()
    {
      return _reportParameterProvider.GetReportParameters();
    }

    public bool TryGetParameterValue(Guid id, out object value)
    {
      // The value is whatever the wrapped provider puts in the out parameter, so check the return
      // value before using it.
      return _reportParameterProvider.TryGetParameterValue(id, out value);
    }

    public Type ReportContextType => _reportParameterProvider.ReportContextType;
  }
}
