using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.ViewModel;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalService
    {
        void CreateJournalData(JournalItem item, int? journalTypeId);
        Task EditJournalData(JournalItem item);
    }
}
