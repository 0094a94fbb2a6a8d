/*
 * Event data for version dialogs. One type carries the file, the chosen version's file id and a
 * target path for saving a version under a new path. The other carries a file name and the chosen
 * version's file id. All values are set only through the constructors.
 */
using System;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.DialogService
{
	public class VersionSaveAsEventArgs : EventArgs
	{
		public ProjectFile File { get; private set; }
		public Guid SelectedVerionFileId { get; private set; }
		public string NewPath { get; private set; }

		public VersionSaveAsEventArgs(ProjectFile file, Guid selectedVersionFileId, string newPath)
		{
			File = file;
			SelectedVerionFileId = selectedVersionFileId;
			NewPath = newPath;
		}
	}

    public class VersionSelectedEventArgs : EventArgs
    {
        public string FileName { get; private set; } 
        public Guid SelectedVerionFileId { get; private set; } 
        
        public VersionSelectedEventArgs(string fileName, Guid selectedVersionFileId)
        {
            FileName = fileName;
            SelectedVerionFileId = selectedVersionFileId;
        }
    }
}
