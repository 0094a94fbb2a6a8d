/*
 * Exposes an ApplicationSettings object and a parameterless SaveSettings call returning nothing.
 */
namespace Welletec.Pilot.XpsViewer
{
    public interface IApplicationSettingsProvider
    {
        ApplicationSettings Settings { get; }
        void SaveSettings();
    }
}
