using System;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Flags values are powers of two so that they can be combined; the last four members are such
    /// combinations.
    /// </summary>
    [Flags]
    public enum SearchTargets
    {
        None = 0,
        Objects = 1,        // Найти только объекты
        Files = 2,          // Найти только файлы
        Alive = 4,          // Найти только не удаленные
        Deleted = 8,        // Найти только удаленные
        AllTasks = 16,      // Найти все задачи
        /// <summary>
        /// Task kinds from this point on each use their own bit.
        /// </summary>
        ActualTasks = 32,
        AssignedTasks = 64,
        RecivedTasks = 128,
        OutdatedTasks = 256,
        CompletedTasks = 512,
        RevokedTasks = 1024,
        CopedTasks = 2048,

        AliveObjects = Objects | Alive,
        DeletedObjects = Objects | Deleted,

        AliveFiles = Files | Alive,
        DeletedFiles = Files | Deleted
    }
}
