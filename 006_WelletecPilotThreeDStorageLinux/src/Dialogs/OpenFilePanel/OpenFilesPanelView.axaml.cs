using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Welletec.Pilot.Common;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel.ViewModels;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.OpenFilePanel
{
    public partial class OpenFilesPanelView : PilotDialog
    {
        public OpenFilesPanelView()
        {
            // Builds the layout from markup. The file list binds to OpenFiles on the DataContext
            // by reflection, so that property name must stay.
            InitializeComponent();
        }

        // The name generator is off for the project: the view loads its XAML itself.
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public string MessageText { get; set; }
    }
}
