/*
 * Creates journal data for an item with an optional type id, and edits it asynchronously.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalService
    {
        void CreateJournalData(JournalItem item, int? journalTypeId);
        Task EditJournalData(JournalItem item);
    }
}
