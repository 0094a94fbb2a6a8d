using System.Windows.Controls;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// Shows how many items the collection view in its data context holds (the task list's
    /// ShowCounter window).
    /// </summary>
    internal class Counter : TextBlock
    {
        public Counter()
        {
            SetBinding(TextProperty, new Binding("Count"));
        }
    }
}
