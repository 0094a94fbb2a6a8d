using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// A node of a view-model tree: its parent (set by the collection that holds it), its children
    /// and its title.
    /// </summary>
    public interface INodeViewModel
    {
        INodeViewModel Parent { get; set; }

        IEnumerable<INodeViewModel> Children { get; }

        string Title { get; }
    }
}
