/*
 * Contract for a view model hosting journal details: a close command, a zoom-to-intersection
 * toggle, and editing a journal through a given service.
 */
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalDetailsHostViewModel
    {
        ICommand CloseJournalDetailsCommand { get; }

        bool ZoomToFitIntersection { get; set; }

        void EditJournal(ICollisionsJournalsService service, JournalItem journal);
    }
}
