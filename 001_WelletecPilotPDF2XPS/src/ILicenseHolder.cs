using System;

namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// Holds the plug-in's licence key. OnLicenseReceivedEventHandler fires whenever LicenseState
    /// changes.
    /// </summary>
    public interface ILicenseHolder
    {
        LicenseState LicenseState { get; }

        bool IsLicenseCaptured();

        event EventHandler OnLicenseReceivedEventHandler;
    }
}
