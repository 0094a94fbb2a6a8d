/*
 * Exposes currently opened file names and lets string listeners subscribe.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IOpenedFilesMonitor
    {
        void Subscribe(IListener<string> listener);

        string[] OpenedFileNames { get; }
    }
}
