using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    /// <summary>
    /// A task node that is told of changes of its children's objects too, not only of its own
    /// (a workflow rebuilds when one of its stages is edited); its sub-task loader subscribes it
    /// to them.
    /// </summary>
    public interface IChildWatcher : IObjectsListener
    {
    }
}
