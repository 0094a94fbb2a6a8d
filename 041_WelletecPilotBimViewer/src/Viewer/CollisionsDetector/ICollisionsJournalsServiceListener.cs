/*
 * Callbacks through which a collisions journals service reports loaded, changed and deleted
 * journals and changes to journal folders.
 */
namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface ICollisionsJournalsServiceListener
    {
        void OnJournalLoaded(JournalServiceItem newJournals);
        void OnJournalChanged(JournalServiceItem changedJournals);
        void OnJournalDeleted(JournalServiceItem deletedJournal);
        void OnJournalFoldersChanged();
    }
}
