/*
 * Exposes a shortcut file kept in the local storage directory as a file item. The constructor
 * rebuilds that shortcut, and size, timestamps and content are then read from it on disk. Rename,
 * move, delete and attribute setters do nothing, while replace and version operations throw
 * NotSupportedException.
 */
using System;
using System.IO;
using Welletec.Pilot.Client.Dialogs.RecycleBin;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public class RecycleBinFile: ProjectItem, IFileItem
    {
        private readonly string _recycleBinFile;

        public RecycleBinFile(IShellHelper shellHelper) : base(shellHelper)
        {
            var localStorageDirectory = SpecialDirectoryProvider.LocalStorageDirectory;
            // The path depends only on the local storage directory, so every instance points at
            // the same file on disk.
            _recycleBinFile = Path.Combine(localStorageDirectory, "RecycleBin.lnk");
            if (!Directory.Exists(localStorageDirectory))
                Directory.CreateDirectory(localStorageDirectory);
            // Deleting an existing file first means a leftover from an earlier run is gone before
            // RecycleBinLink.Create is called.
            if (File.Exists(_recycleBinFile))
                File.Delete(_recycleBinFile);
            RecycleBinLink.Create(_recycleBinFile);
        }

        public long Size
        {
            get
            {
                // Size is read from disk on each access; FileInfo.Length throws
                // FileNotFoundException if the shortcut is missing.
                var file = new FileInfo(_recycleBinFile);
                return file.Length;
            }
        }

        public override string GetDesiredName()
        {
            // The visible name is the localized recycle bin text with its extension set to lnk,
            // e.g. "Recycle Bin" becomes "Recycle Bin.lnk".
            return Path.ChangeExtension(LocalizationResources.RecycleBin, "lnk");
        }

        public override bool IsDirectory
        {
            get { return false; }
        }

        public override bool IsHidden
        {
            get { return false; }
            
        }

        public override DateTime LastAccessTime
        {
            // Times come straight from the file in UTC; the setters below are empty, so timestamps
            // passed in are dropped.
            get { return File.GetLastAccessTimeUtc(_recycleBinFile); }
           
        }

        public override DateTime LastWriteTime
        {
            get { return File.GetLastWriteTimeUtc(_recycleBinFile); }
         
        }

        public override DateTime CreationTime
        {
            get { return File.GetCreationTimeUtc(_recycleBinFile); }
            
        }

        protected override ProjectFileState CalculateState()
        {
            return ProjectFileState.PermanentUploaded;
        }

        /// <summary>
        /// Move, Rename and Delete return without error, yet the item keeps its name and place.
        /// </summary>
        public override void Move(string newName, IFolderItem oldParent, IFolderItem newParent)
        {  
        }

        public override void Rename(string newTitle)
        {

            
        }

        public Stream GetStream()
        {
             // Opened read-only with FileShare.Read, so writes through this stream fail; the
             // caller must dispose it to release the file.
             return File.Open(_recycleBinFile, FileMode.Open, FileAccess.Read, FileShare.Read); 
        }

        public override void Delete()
        {

        }

        public override void ReplaceWith(ProjectItem item)
        {
            throw new NotSupportedException();
        }

        public override Tools.GroupOperationResult.FileOperationResult Revert(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override void Download()
        {   
            throw new NotSupportedException();
        }

        public override void SetIsHidden(bool value)
        {
        }

        public override void SetCreationTime(DateTime creation)
        {
        }

        public override void SetLastAccessTime(DateTime accessed)
        {
        }

        public override void SetLastWriteTime(DateTime modifed)
        {
        }

        public override Tools.GroupOperationResult.FileOperationResult Discard(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override Tools.GroupOperationResult.FileOperationResult GetLatestVersion(bool forcibly)
        {
            throw new NotSupportedException();
        }

        public override Tools.GroupOperationResult.FileOperationResult GetVersionByFileId(Guid fileId, bool forcibly)
        {
            throw new NotSupportedException();
        }
    }
}
