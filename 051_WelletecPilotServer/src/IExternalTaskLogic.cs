/*
 * Asynchronous create, update and cancel operations for external tasks; cancellation takes the
 * task Guid.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IExternalTaskLogic
    {
        Task CreateExternalTaskAsync(DExternalTask task);
        Task UpdateExternalTaskAsync(DExternalTask task);
        Task CancelTaskAsync(Guid taskId);
    }
}
