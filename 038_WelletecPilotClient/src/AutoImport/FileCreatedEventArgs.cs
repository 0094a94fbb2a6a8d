/*
 * Event data carrying the path of a newly created file.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    public class FileCreatedEventArgs : EventArgs
    {
        public string FilePath { get; private set; }

        public FileCreatedEventArgs(string filePath)
        {
            FilePath = filePath;
        }
    }
}
