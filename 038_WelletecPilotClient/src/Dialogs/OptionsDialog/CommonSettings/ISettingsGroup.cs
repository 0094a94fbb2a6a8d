/*
 * A group of settings items for the options dialog. It supplies an editor element, key, name and
 * items, applies the settings, edits one item and validates a value string.
 */
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public interface ISettingsGroup
    {
        FrameworkElement Editor { get; }
        
        string Key { get; }
        
        string Name { get; }

        IList<SettingsItem> Items { get; }
        
        void ApplySettings();
        
        void EditSettingsItem(SettingsItem itemToEdit);

        bool IsValid(string valueValue);
    }
}
