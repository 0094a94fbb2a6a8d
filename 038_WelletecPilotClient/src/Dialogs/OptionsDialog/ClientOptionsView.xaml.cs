using System.Windows;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    /// <summary>
    /// The client options window that DialogService.ShowClientOptionsDialog opens over
    /// ClientOptionsViewModel: OK saves through the view model's SaveCommand; OK and Cancel close it.
    /// </summary>
    public partial class ClientOptionsView : DialogWindow
    {
        public ClientOptionsView()
        {
            InitializeComponent();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
