/*
 * Offers two report parameter kinds, organisation unit and object. A parameter value is resolved
 * by id to an object from the shared report context instance.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Pilot.Reports
{
    public class ReportParameterProvider : IReportParameterProvider
    {
        public IReadOnlyList<IReportParameter> GetReportParameters()
        {
            return _parameters;
        }
        public Type ReportContextType { get { return typeof(IReportContext); } }

        /// <summary>
        /// Returns true for every id. The value is whatever the context's GetObject returns for
        /// that id.
        /// </summary>
        public bool TryGetParameterValue(Guid id, out object value)
        {
            var context = ReportContextImplHolder.GetInstance();
            value = context.GetObject(id);
            return true;
        }

        /// <summary>
        /// Fixed per instance. GetReportParameters hands out this same array as a read-only list.
        /// </summary>
        private readonly IReportParameter[] _parameters = new IReportParameter[]
        {
            new OrganizationUnitReportParameter(), new ObjectReportParameter()
        };
    }
}
