using System.Windows.Controls;
using System.Windows.Data;

namespace Welletec.Pilot.Client.SettingsEditors
{
    /// <summary>
    /// The annotation statuses editor of the settings dialog: a text box bound to the Value of its
    /// DataContext, an AnnotationsStatusesEditorViewModel.
    /// </summary>
    public class AnnotationStatusesEditor : UserControl
    {
        public AnnotationStatusesEditor()
        {
            var textBox = new TextBox { AcceptsReturn = true, TextWrapping = System.Windows.TextWrapping.Wrap };
            textBox.SetBinding(TextBox.TextProperty, new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            Content = textBox;
        }
    }
}
