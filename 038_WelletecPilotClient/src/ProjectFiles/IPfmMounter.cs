/*
 * Mounts a virtual drive with given settings, unmounts it, and exposes its nullable drive letter.
 */
using System;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.ProjectFiles
{
    interface IPfmMounter
    {
        void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider);
        void Unmount();
        Char? DriveLetter { get; }
    }
}
