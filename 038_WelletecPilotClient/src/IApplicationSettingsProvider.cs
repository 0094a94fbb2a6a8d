/*
 * Gives access to the settings object, a call to save it, and two read-only strings.
 */
using System;

namespace Welletec.Pilot.Client
{
    public interface IApplicationSettingsProvider
    {
        IApplicationSettings Settings { get; }

        void SaveSettings();

        String DriveLabel { get; }

        String ProductName { get; }
    }
}
