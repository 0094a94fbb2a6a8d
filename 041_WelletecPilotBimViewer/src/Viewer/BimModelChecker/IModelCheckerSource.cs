/*
 * Callbacks from model checker items to their host. They cover invalidating, opening into or
 * closing journal details, and reporting when journals are loaded or created. They also switch run
 * and cancel buttons per item id and expose the edit-journal and build-report commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public interface IModelCheckerSource
    {
        void Invalidate();
        void FallIntoJournal(BimModelCheckerJournal journal);
        void CloseDetails();
        List<IReportItem> GetAvailableReports();
        void SetLoaded(BimModelCheckerJournal journal);
        ICommand EditJournalCommand { get; }
        ICommand BuildReportCommand { get; }
        List<IDataObject> OpenSearchSet();
        void JournalCreated(BimModelCheckerJournal journal);
        void SetRunButton(Guid selectedItemId);
        void SetCancelButton(Guid selectedItemId);
        HashSet<Guid> GetUnloadedParts();
    }
}
