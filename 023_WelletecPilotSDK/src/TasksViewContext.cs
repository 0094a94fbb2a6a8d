/*
 * Holds the tasks selected in the tasks view. The selection is set once in the constructor, and
 * the context is passed by reference.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public class TasksViewContext : MarshalByRefObject
    {
        public TasksViewContext(IEnumerable<ITaskObject> selectedTasks)
        {
            SelectedTasks = selectedTasks;
        }

        public IEnumerable<ITaskObject> SelectedTasks { get; }
    }
}
