namespace Welletec.Pilot.Client.TasksNext.Utils
{
    /// <summary>
    /// Remembers which task groups are expanded, by the group's path from the outermost group;
    /// groups never stored follow the default state.
    /// </summary>
    public interface ITaskGroupingsExpandedStateManager
    {
        void SetGroupExpandedState(string groupPath, bool state);
        bool GetGroupExpandedState(string groupPath);
        void UpdateDefaultState(bool newDefaultState);
        void ClearStates();
    }
}
