/*
 * Refreshes task details and the task toolbar as two separate calls.
 */
namespace Welletec.Pilot.Client.Tasks.Utils
{
    public interface ITaskDetailsManager
    {
        void UpdateTaskDetails();
        void UpdateTaskToolbar();
    }
}
