/*
 * Decorates another IExternalTasksAsyncApi with error logging. Every method awaits the same call
 * on the wrapped API and returns its result unchanged. Any exception is written to the log
 * together with the current method. It is then replaced by an ExternalTaskException carrying only
 * the original message. Callers therefore see a single exception type, while the stack trace and
 * the inner exception survive only in the log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.Server.ExternalTasks
{
    class ExternalTasksAsyncApiLogger : IExternalTasksAsyncApi
    {
        private readonly IExternalTasksAsyncApi _externalTasksAsyncApi;
        private readonly ILog _logger;

        public ExternalTasksAsyncApiLogger(IExternalTasksAsyncApi externalTasksAsyncApi, ILog logger)
        {
            _externalTasksAsyncApi = externalTasksAsyncApi;
            _logger = logger;
        }

        /// <summary>
        /// Awaiting inside the try is what lets a fault of the returned task be caught here;
        /// returning the task without awaiting would let the exception pass this handler.
        /// </summary>
        public async Task CreateExternalTaskAsync(DExternalTask task)
        {
            try
            {
                await _externalTasksAsyncApi.CreateExternalTaskAsync(task);
            }
            catch (Exception ex)
            {
                // The exception is logged before being replaced, because the new
                // ExternalTaskException is built from the message alone and does not keep the
                // original as its inner exception.
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new ExternalTaskException(ex.Message);
            }
        }

        public async Task UpdateExternalTaskAsync(DExternalTask task)
        {
            try
            {
                await _externalTasksAsyncApi.UpdateExternalTaskAsync(task);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new ExternalTaskException(ex.Message);
            }
        }

        /// <summary>
        /// Example: if the wrapped query fails with an exception whose message is "timed out", the
        /// caller receives an ExternalTaskException with the message "timed out", and the original
        /// type and stack appear only in the log.
        /// </summary>
        public async Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
        {
            try
            {
                return await _externalTasksAsyncApi.LoadExternalTasksAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new ExternalTaskException(ex.Message);
            }
        }

        public async Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid)
        {
            try
            {
                return await _externalTasksAsyncApi.LoadExternalTasksByStateAndGroupIdAsync(state, guid);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new ExternalTaskException(ex.Message);
            }
        }

        public async Task<DExternalTask> GetExternalTaskAsync(Guid taskId)
        {
            try
            {
                return await _externalTasksAsyncApi.GetExternalTaskAsync(taskId);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new ExternalTaskException(ex.Message);
            }
        }

        public async Task CancelTaskAsync(Guid taskId)
        {
            try
            {
                await _externalTasksAsyncApi.CancelTaskAsync(taskId);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new ExternalTaskException(ex.Message);
            }
        }
    }
}
