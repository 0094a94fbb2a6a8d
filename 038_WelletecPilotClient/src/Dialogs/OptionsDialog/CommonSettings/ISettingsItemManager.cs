/*
 * Contract exposing three commands, for adding, editing and deleting settings items, that views
 * can bind to.
 */
using System.Windows.Input;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public interface ISettingsItemManager
    {
        ICommand AddNewSettingsItemCommand { get; }
        ICommand EditSettingsItemCommand { get; }
        ICommand DeleteSettingsItemCommand { get; }
    }
}
