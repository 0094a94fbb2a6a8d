/*
 * Contract for the collisions detector view model. It covers journal commands, the list of
 * available reports, a per-journal server liveness check, per-item run and cancel buttons, the
 * coordination model's version and the set of unloaded parts.
 */
using Welletec.Pilot.SDK.Data;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface ICollisionsDetectorViewModel
    {    
        ICommand CloseJournalDetailsCommand { get; }
        ICommand BuildReportForJournalCommand { get; }
        ICommand EditJournalCommand { get; }
        ICommand RunValidationCommand { get; }
        ICommand CancelValidationCommand { get; }

        void EditJournal(JournalItem journal);

        void InvalidateCommands();

        List<IReportItem> GetAvailableReports();

        Task<bool> CheckServerIsAlive(JournalItem journal);

        void SetCancelButton(Guid selectedItemId);

        void SetRunButton(Guid selectedItemId);

        DateTime? GetCoordinationModelActualVersion();

        /// <summary>
        /// Mirrors IModelCheckerSource.GetUnloadedParts and returns a HashSet of part Guids.
        /// </summary>
        HashSet<Guid> GetUnloadedParts();
    }
}
