using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// External tasks of the session's database: tasks queued for outside workers (e.g. file
    /// processing), created, updated, looked up and cancelled by id.
    /// </summary>
    public interface IExternalTasksAsyncApi
    {
        Task CreateExternalTaskAsync(DExternalTask task);
        Task UpdateExternalTaskAsync(DExternalTask task);
        Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset);
        Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid);
        Task<DExternalTask> GetExternalTaskAsync(Guid taskId);
        Task CancelTaskAsync(Guid taskId);
    }
}
