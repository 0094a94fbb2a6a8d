using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    /// <summary>
    /// The project export dialog DialogService shows modally over a SaveProjectDialogViewModel; the
    /// export starts when it closes with true.
    /// </summary>
    public partial class SaveProjectDialogView : DialogWindow
    {
        public SaveProjectDialogView()
        {
            InitializeComponent();
        }
    }
}
