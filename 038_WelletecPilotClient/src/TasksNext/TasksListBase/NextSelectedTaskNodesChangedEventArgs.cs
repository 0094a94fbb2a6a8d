/*
 * Event data carrying the task tree nodes selected at the time of the change; the sequence is
 * stored exactly as passed.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    internal class NextSelectedTaskNodesChangedEventArgs : EventArgs
    {
        public IEnumerable<INextTaskTreeNode> SelectedTasks { get; }

        public NextSelectedTaskNodesChangedEventArgs(IEnumerable<INextTaskTreeNode> selectedTasks)
        {
            SelectedTasks = selectedTasks;
        }
    }
}
