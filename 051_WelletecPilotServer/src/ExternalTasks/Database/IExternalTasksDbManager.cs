/*
 * Async persistence contract for external tasks: create, update, cancel by id, fetch one by id,
 * and query lists either by filters or by state and group.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExternalTasks.Database
{
    public interface IExternalTasksDbManager
    {
        Task CreateExternalTaskAsync(DExternalTask task);

        Task UpdateExternalTaskAsync(DExternalTask task);

        Task CancelTaskAsync(Guid taskId);

        Task<DExternalTask> GetExternalTaskAsync(Guid taskId);

        /// <summary>
        /// initiatorId is nullable, while type and the creation date range are required; limit and
        /// offset page the returned list.
        /// </summary>
        Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset);
        
        Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid groupId);

        Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid groupId);
    }
}
