using System.Collections.ObjectModel;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// The collection of list rows that 005's IdP import fills and hands to its view: an
    /// ObservableCollection under the name it uses.
    /// </summary>
    public class WpfObservableRangeCollection<T> : ObservableCollection<T>
    {
    }
}
