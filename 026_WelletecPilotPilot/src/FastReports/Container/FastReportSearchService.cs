/*
 * Adapts ISearchService onto ReportDataSource.Search, passing the search string, null as the
 * second argument, and the provider and context captured at construction, and returning only the
 * Found ids.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ReportCommon;

namespace Welletec.Pilot.Pilot.FastReports.Container
{
    class FastReportSearchService : ISearchService
    {
        ReportDataProvider _dataProvider;
        IContextWrapper _context;
        public FastReportSearchService(ReportDataProvider dataProvider, IContextWrapper context)
        {
            _dataProvider = dataProvider;
            _context = context;
        }

        public IEnumerable<Guid> Search(string searchString)
        {
            return ReportDataSource.Search(searchString, null, _dataProvider, _context).Found;
        }
    }
}
