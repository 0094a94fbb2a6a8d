namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// Saves the open document to its file or to another one, and asks to save pending changes.
    /// </summary>
    public interface IFileSaverManager
    {
        void SaveFile();
        void SaveFileAs();

        /// <summary>
        /// True when there was nothing to save or the changes were saved, false when the user
        /// cancelled, null when the changes were discarded.
        /// </summary>
        bool? CheckToSaveChanges();
    }
}
