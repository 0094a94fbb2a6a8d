using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    /// <summary>
    /// A tree node whose object's children are shown below it as task nodes.
    /// </summary>
    public interface ISubTaskOwner : ITreeNode
    {
        IObject StorageItem { get; }

        IEnumerable<HorizontalIndent> GetHorizontalIndents();
    }
}
