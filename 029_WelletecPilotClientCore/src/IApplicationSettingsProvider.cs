/*
 * Exposes application settings, a call to save them, and two labels.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IApplicationSettingsProvider
    {
        IApplicationSettings Settings { get; }

        void SaveSettings();

        string DriveLabel { get; }

        string ProductName { get; }
    }
}
