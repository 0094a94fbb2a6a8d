/*
 * Code-behind for the task groupings personal settings view; it only loads its XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings.TaskGroupingsPersonalSettings
{
    /// <summary>
    /// Interaction logic for TaskGroupingsPersonalSettingsView.xaml
    /// </summary>
    public partial class TaskGroupingsPersonalSettingsView : UserControl
    {
        public TaskGroupingsPersonalSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
