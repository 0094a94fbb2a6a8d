/*
 * Code-behind for the screenshot size dialog. After loading the XAML content, it attaches one
 * digit filter to the preview text input of both the width and the height box.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Controls.Tools;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView.ScreenShots
{
    /// <summary>
    /// Interaction logic for ScreenShotOptionsView.xaml
    /// </summary>
    public partial class ScreenShotOptionsView : UserControl
    {
        public ScreenShotOptionsView()
        {
            InitializeComponent();
            height.PreviewTextInput += textBox_PreviewTextInput;
            width.PreviewTextInput += textBox_PreviewTextInput;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Tests only the first character of the typed text; marking a non-digit as handled stops
        /// the TextBox from inserting it.
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void Width_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
