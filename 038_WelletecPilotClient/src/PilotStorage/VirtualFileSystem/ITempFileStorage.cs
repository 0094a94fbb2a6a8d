/*
 * Contract for keeping TempFile objects per parent folder: create, delete, list, move between
 * folders, rename, and read or set the hidden flag.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public interface ITempFileStorage
    {
        TempFile Create(string name, IFolderItem parent);

        void Delete(TempFile tempFile, IFolderItem parent);

        IEnumerable<TempFile> GetTempFiles(IFolderItem parent);

        /// <summary>
        /// Takes both the old and the new parent, so an implementation can move a TempFile from one
        /// folder's set to the other's.
        /// </summary>
        string Move(TempFile tempFile, string newTitle, IFolderItem oldParent, IFolderItem newParent);

        string Rename(TempFile tempFile, string newTitle);

        bool GetIsHidden(TempFile tempFile);

        void SetIsHidden(TempFile tempFile, bool isHidden);
    }
}
