/*
 * Reports an empty set of opened files, and its change event is never raised.
 */
using System;

namespace Welletec.Pilot.VirtualFileSystem
{
    internal class NullOpenedFilesMonitor : IOpenedFilesMonitor
    {
        public event EventHandler OpenedFileNamesChanged;

        public string[] GetOpenedFileNames()
        {
            return Array.Empty<string>();
        }
    }
}
