using System.Windows.Input;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.ViewModel;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalDetailsHostViewModel
    {
        ICommand CloseJournalDetailsCommand { get; }

        bool ZoomToFitIntersection { get; set; }

        void EditJournal(ICollisionsJournalsService service, JournalItem journal);
    }
}
