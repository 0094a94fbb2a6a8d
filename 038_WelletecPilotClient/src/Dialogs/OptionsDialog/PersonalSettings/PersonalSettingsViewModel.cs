/*
 * Dialog view model for editing a personal filters group. Submitting applies the group's editor
 * settings and then closes with a true result, which the group takes as confirmation to send the
 * value.
 */
using System.Windows.Input;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings
{
    class PersonalSettingsViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly DelegateCommand _submitCommand;
        private ISettingsGroup _group;
        public PersonalSettingsViewModel(ISettingsGroup group)
        {
            _group = group;
            _submitCommand = new DelegateCommand(Submit);
        }

        public ICommand SubmitCommand => _submitCommand;

        public ISettingsGroup Group => _group;

        public string Title => Resources.EditPersonalFiltersDialogTitle;

        public override string ToString()
        {
            return @"AUIDPersonalSettingsView";
        }

        void Submit()
        {
            // Settings are applied before CloseView so the editor has saved its changes before the
            // group acts on the dialog result.
            Group.ApplySettings();
            CloseView(true);
        }
    }
}
