/*
 * Contract giving access to an ApplicationSettings object and a SaveSettings call that takes no
 * arguments.
 */
namespace Welletec.Pilot.MyAdmin
{
    public interface IApplicationSettingsProvider
    {
        ApplicationSettings Settings { get; }
        void SaveSettings();
    }
}
