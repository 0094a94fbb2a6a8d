/*
 * Contract for mounting an IVirtualDrive with settings and a local cache path, exposing the
 * assigned drive letter as nullable.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal interface IPfmMounter : IDisposable
    {
        char? DriveLetter { get; }
        void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider, string localCachePath);

        void Unmount();
    }
}
