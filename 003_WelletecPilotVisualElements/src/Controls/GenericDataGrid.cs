using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// The data grid of the journals (005's AdminJournalView): a DataGrid under the name they use.
    /// </summary>
    public class GenericDataGrid : DataGrid
    {
    }
}
