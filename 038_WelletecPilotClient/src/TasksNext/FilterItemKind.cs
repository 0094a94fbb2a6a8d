/*
 * Task filter kinds; Common is the zero default value.
 */
namespace Welletec.Pilot.Client.TasksNext
{
    public enum FilterItemKind
    {
        Common,
        Personal,
        Custom
    }
}
