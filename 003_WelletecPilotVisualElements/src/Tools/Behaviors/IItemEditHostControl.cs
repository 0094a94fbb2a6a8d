using System;
using System.Collections;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    /// <summary>
    /// An interface for host control.
    /// </summary>
    public interface IItemEditHostControl
    {
        /// <summary>
        /// Gets currently selected nodes in host control.
        /// </summary>
        IList SelectedNodes { get; }

        /// <summary>
        /// Occurs with the <see cref="IItemEditHostControl.SelectedNodes"/> property changes.
        /// </summary>
        event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;
    }
}
