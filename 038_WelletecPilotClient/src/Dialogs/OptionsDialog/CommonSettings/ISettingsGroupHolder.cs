/*
 * Receives the settings group that has changed.
 */
namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public interface ISettingsGroupHolder
    {
        void OnGroupSettingsChanged(ISettingsGroup group);
    }
}
