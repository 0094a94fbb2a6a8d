using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using ReactiveUI;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.TaskDialog
{
    public partial class TaskDialogView : PilotDialog
    {
        /// <summary>
        /// Loads TaskDialogView.axaml. The named buttons, subtitle and checkbox exist only after
        /// InitializeComponent runs.
        /// </summary>
        public TaskDialogView()
        {
            InitializeComponent();
        }

        // The name generator is off for the project: the view loads its XAML itself.
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
