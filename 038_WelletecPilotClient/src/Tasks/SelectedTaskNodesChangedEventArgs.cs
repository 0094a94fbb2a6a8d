/*
 * Event argument that carries a collection of task node view models; the constructor sets it, and
 * the public setter still lets handlers replace it.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Tasks
{
    public class SelectedTaskNodesChangedEventArgs : EventArgs
    {
        public IEnumerable<ITaskNodeViewModel> SelectedNodes { get; set; }

        public SelectedTaskNodesChangedEventArgs(IEnumerable<ITaskNodeViewModel> selectedNodes)
        {
            SelectedNodes = selectedNodes;
        }
    }
}
