/*
 * Read-only information: client name, mount status, nullable virtual drive letter, and
 * opened-files monitor.
 */
using System;
using Welletec.Pilot.Client.Tools;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IPilotStorageInfo
    {
        string ClientName { get; }
        bool IsMounted { get; }
        Char? VirtualDriveLetter { get; }
        IOpenedFilesMonitor OpenedFilesMonitor { get; }
    }
}
