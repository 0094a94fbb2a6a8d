/*
 * Code-behind for the message box view. Each button handler finds the hosting Window through
 * LayoutHelper and closes it: Yes/OK gives the result true and Cancel gives false. The No handler,
 * unlike the other two, closes the window without setting any result.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Dialogs.Messagebox
{
    public partial class YesNoCancelMessageBoxView : UserControl
    {
        public YesNoCancelMessageBoxView()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            LayoutHelper.FindParent<Window>(this).CloseWithResult(true);
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            LayoutHelper.FindParent<Window>(this).Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            LayoutHelper.FindParent<Window>(this).CloseWithResult(false);
        }
    }
}
