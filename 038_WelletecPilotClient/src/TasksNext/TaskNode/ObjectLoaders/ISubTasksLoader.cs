namespace Welletec.Pilot.Client.TasksNext.TaskNode.ObjectLoaders
{
    /// <summary>
    /// Keeps a task node's child nodes in step with its object's children.
    /// </summary>
    public interface ISubTasksLoader
    {
        void ReloadChildren();
    }
}
