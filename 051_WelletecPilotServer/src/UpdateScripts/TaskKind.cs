/*
 * Three task kinds; Task is 0, so default(TaskKind) is Task.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    public enum TaskKind
    {
        Task,
        Agreement,
        Acquaintance
    }
}
