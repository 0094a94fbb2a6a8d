/*
 * A monitor that reports no opened files: Subscribe drops its listener, and OpenedFileNames
 * returns a fresh empty array on each read.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class NullOpenedFilesMonitor : IOpenedFilesMonitor
    {
        public void Subscribe(IListener<string> listener)
        {
        }

        public string[] OpenedFileNames
        {
            get { return new string[0]; }
        }
    }
}
