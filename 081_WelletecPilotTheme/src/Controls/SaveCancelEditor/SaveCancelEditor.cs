using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls.SaveCancelEditor
{
    /// <summary>
    /// Editor area of a view that is shown and then edited, saved or cancelled (the chat description,
    /// the annotations tab); the view that holds it gives it its content.
    /// </summary>
    public class SaveCancelEditor : ContentControl
    {
    }
}
