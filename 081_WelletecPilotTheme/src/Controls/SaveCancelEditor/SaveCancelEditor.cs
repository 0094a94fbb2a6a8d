using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls.SaveCancelEditor
{
    /// <summary>
    /// Editor area of a view that is shown and then edited, saved or cancelled; the views name it
    /// and give it its content, and its edit state and commands come from the DataContext.
    /// </summary>
    public class SaveCancelEditor : ContentControl
    {
    }
}
