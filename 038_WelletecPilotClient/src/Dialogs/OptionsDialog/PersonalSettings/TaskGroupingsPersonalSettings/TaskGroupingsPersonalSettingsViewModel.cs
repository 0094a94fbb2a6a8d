/*
 * Dialog view model for editing personal task groupings, mirroring the personal filters one with
 * its own title and identifier. Submitting applies the group's settings, which saves the groupings
 * editor, then closes with a true result so the group goes on to send the value.
 */
using System.Windows.Input;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings.TaskGroupingsPersonalSettings
{
    class TaskGroupingsPersonalSettingsViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly DelegateCommand _submitCommand;
        private ISettingsGroup _group;
        public TaskGroupingsPersonalSettingsViewModel(ISettingsGroup group)
        {
            _group = group;
            _submitCommand = new DelegateCommand(Submit);
        }

        public ICommand SubmitCommand => _submitCommand;

        public ISettingsGroup Group => _group;

        public string Title => Resources.EditPersonalGroupingsDialogTitle;

        public override string ToString()
        {
            return @"AUIDTaskGroupingsPersonalSettingsView";
        }

        void Submit()
        {
            // ApplySettings runs before CloseView so the editor's changes are saved before the
            // dialog result reaches the group.
            Group.ApplySettings();
            CloseView(true);
        }
    }
}
