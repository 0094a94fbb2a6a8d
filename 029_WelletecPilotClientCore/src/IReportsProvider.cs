/*
 * Returns report observing items, either all of them or those for one source type name.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses.ReportsObserving;

namespace Welletec.Pilot.ClientCore
{
    public interface IReportsProvider
    {
        IEnumerable<ReportObservingItem> GetReportsForTypeName(string sourceTypeName);
        IEnumerable<ReportObservingItem> GetAllReports();
    }
}
