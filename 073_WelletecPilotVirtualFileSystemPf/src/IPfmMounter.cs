/*
 * Defines how a virtual drive is mounted with a settings provider and a local cache path,
 * unmounted again, and asked for its drive letter, which may be null.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public interface IPfmMounter: IDisposable
    {
        void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider, string localCachePath);
        void Unmount();
        char? DriveLetter { get; }
    }
}
