using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Controls
{
    /// <summary>
    /// Interaction logic for AboutDialogView.xaml
    /// </summary>
    public partial class AboutDialogView : DialogWindow
    {
        public AboutDialogView()
        {
            // Loads the XAML layout; btnClose stays null until this call returns.
            InitializeComponent();
        }
    }
}
