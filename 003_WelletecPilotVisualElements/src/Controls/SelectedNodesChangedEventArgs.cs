using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// The nodes selected after a selection change (null when none is told).
    /// </summary>
    public class SelectedNodesChangedEventArgs : EventArgs
    {
        public SelectedNodesChangedEventArgs(IEnumerable<INodeViewModel> selectedNodes)
        {
            SelectedNodes = selectedNodes;
        }

        public IEnumerable<INodeViewModel> SelectedNodes { get; }
    }
}
