using System;
using System.Collections.Concurrent;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.ReportsObserving;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Reports.ReportsObserver
{
    /// <summary>
    /// The session's start, which ReportsObserver.Load calls: it watches the reports root for
    /// reports, walking into report folders, as the task template session watches its root.
    /// </summary>
    internal partial class ReportsObserverSession
    {
        private const string ReportTypeName = "Report_6088AF81-061E-456E-9225-CF65B7B25368";
        private const string ReportFolderTypeName = "Report_Folder_F2CC6F1D-70E1-4E9B-B32F-BEB3E991318F";

        public ReportsObserverSession(IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher)
            : base(DObject.ReportRootId, new[] { ReportTypeName }, new[] { ReportFolderTypeName }, repository, connectionListener, dispatcher)
        {
            _reports = new ConcurrentDictionary<Guid, ReportObservingItem>();
            _currentUserId = repository.CurrentPerson().Id;
            // Init runs last: the handlers it may trigger fill _reports.
            Init();
        }
    }
}
