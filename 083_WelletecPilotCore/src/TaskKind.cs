/*
 * Kinds of task (an ordinary task, an agreement or an acquaintance), with Task as the default 0.
 */
namespace Welletec.Pilot.Core
{
    public enum TaskKind
    {
        Task = 0,
        Agreement = 1,
        Acquaintance = 2
    }
}
