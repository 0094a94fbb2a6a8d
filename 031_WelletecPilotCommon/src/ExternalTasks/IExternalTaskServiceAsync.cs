using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.ExternalTasks
{
    /// <summary>
    /// External tasks of one database as server code and server extensions see them: a created
    /// task is stored and queued for the workers of its type.
    /// </summary>
    public interface IExternalTaskServiceAsync
    {
        Task CreateExternalTaskAsync(DExternalTask task);

        Task UpdateExternalTaskAsync(DExternalTask task);

        Task CancelTaskAsync(Guid taskId);
    }
}
