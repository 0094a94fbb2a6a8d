using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Caption of a field that must be filled (the workflow dialog's title and description).
    /// </summary>
    public class ObligatoryTextBlock : TextBlock
    {
    }
}
