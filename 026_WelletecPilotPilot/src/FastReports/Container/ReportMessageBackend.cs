/*
 * Serves chat details and chat messages to reports by passing each request to ReportDataSource
 * together with the data provider captured at construction.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ReportCommon;
using Welletec.Pilot.VisualElements.Dialogs;

namespace Welletec.Pilot.Pilot.FastReports.Container
{
    class ReportMessageBackend: IReportMessageBackend
    {
        IProjectionsRepository _repository;
        ReportDataProvider _dataProvider;
        public ReportMessageBackend(IProjectionsRepository repository, ReportDataProvider dataProvider)
        {
            _repository = repository;
            _dataProvider = dataProvider;
        }


        public INChatInfo LoadChat(Guid chatId)
        {
            return ReportDataSource.LoadChat(chatId, _dataProvider);
        }

        /// <summary>
        /// The UTC date range and maxNumber are forwarded unchanged, and
        /// ReportDataSource.LoadMessages decides how they limit the result.
        /// </summary>
        public List<INMessage> LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            return ReportDataSource.LoadMessages(chatId, dateFromUtc, dateToUtc, maxNumber, _dataProvider);
        }
    }
}
