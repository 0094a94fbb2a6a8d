/*
 * Manages temporary files per parent folder: create, delete, enumerate and hidden flag. Move and
 * Rename return a string, presumably the resulting name.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public interface ITempFileStorage
    {
        TempFile Create(string name, IFolderItem parent);
        void Delete(TempFile tempFile, IFolderItem parent);
        IEnumerable<TempFile> GetTempFiles(IFolderItem parent);
        string Move(TempFile tempFile, string newTitle, IFolderItem oldParent, IFolderItem newParent);
        string Rename(TempFile tempFile, string newTitle);
        bool GetIsHidden(TempFile tempFile);
        void SetIsHidden(TempFile tempFile, bool isHidden);
    }
}
