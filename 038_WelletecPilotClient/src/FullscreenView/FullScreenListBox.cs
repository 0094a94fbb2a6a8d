using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The full-screen window's lists (its toolbar and the strip of the folder's documents): a
    /// list box whose items and selection come from bindings. (Controls/FullScreenListBox.xaml is
    /// an older user control over the tree's list, which this window does not bind.)
    /// </summary>
    public class FullScreenListBox : ListBox
    {
    }
}
