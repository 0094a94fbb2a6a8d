/*
 * Wraps another IServerAsyncApi: each method forwards its arguments unchanged to the wrapped
 * server and returns that server's result, so callers can use this object in its place. Calls that
 * return a value go through SafeCallReturnAsync and calls that return a bare Task go through
 * SafeCallAsync. Both run the forwarded call inside one try block, write failures to a log4net
 * logger and decide by exception type what the caller receives. Database errors and unexpected
 * exceptions become a PilotServerException carrying only the message. Access and server errors are
 * rethrown as they are, and licence errors are converted before they are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.Server.Api.Contracts;
using Npgsql;
using log4net;
using System.Diagnostics;

namespace Welletec.Pilot.Server
{
    internal class ServerApiLogger : IServerAsyncApi
    {
        /// <summary>
        /// Target of every forwarded call; readonly, so it is fixed for the life of the wrapper.
        /// </summary>
        private readonly IServerAsyncApi _server;
        /// <summary>
        /// Receives only error entries; calls that succeed write nothing.
        /// </summary>
        private readonly log4net.ILog _logger;
       
        /// <summary>
        /// Neither argument is checked. With a null server, the first call throws a
        /// NullReferenceException inside the try block, which the catch-all clause logs and turns
        /// into a PilotServerException.
        /// </summary>
        public ServerApiLogger(IServerAsyncApi server, log4net.ILog logger)
        {
            _server = server;
            _logger = logger;
        }

        public Task<DDatabaseInfo> OpenDatabaseAsync()
        {
            // The lambda awaits the inner task, so a faulted task is handled by the catch clauses
            // in SafeCallReturnAsync.
            return SafeCallReturnAsync(async () =>
                await _server.OpenDatabaseAsync());
        }

        public Task<DDatabaseInfo> GetDatabaseAsync(string database)
        {
            // Hands back the inner task without awaiting it in the lambda; SafeCallReturnAsync
            // still awaits it, so failures are handled the same way.
            return SafeCallReturnAsync(() =>
                _server.GetDatabaseAsync(database));
        }

        public Task<DDatabaseInfo> GetDatabaseInfoAsync()
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetDatabaseInfoAsync());
        }

        public Task<DMetadata> GetMetadataAsync(long localVersion)
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetMetadataAsync(localVersion));
        }

        /// <summary>
        /// The optional key is passed on as given, null included, so the inner server never applies
        /// a default of its own.
        /// </summary>
        public Task<DSettings> GetPersonalSettingsAsync(string key = null)
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetPersonalSettingsAsync(key));
        }

        public Task<DSettings> GetCommonSettingsAsync()
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetCommonSettingsAsync());
        }

        /// <summary>
        /// Calls without a result use SafeCallAsync, which has no separate clauses for offline or
        /// licence errors.
        /// </summary>
        public Task ChangeSettingsAsync(DSettingsChange change)
        {
            return SafeCallAsync(async () => await _server.ChangeSettingsAsync(change));
        }

        public Task<List<DObject>> GetObjectsAsync(Guid[] ids)
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetObjectsAsync(ids));
        }

        public Task<List<(DObject, AccessLevel, List<int>)>> GetObjectsWithRightsAsync(Guid[] ids)
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetObjectsWithRightsAsync(ids));
        }

        public Task<List<DChangeset>> GetChangesetsAsync(long first, long last)
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetChangesetsAsync(first, last));
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through an
        /// IServerAsyncApi reference and not through a ServerApiLogger variable.
        /// </summary>
        Task<DChangeset> IServerAsyncApi.ChangeAsync(DChangesetData changesetData)
        {
            return SafeCallReturnAsync(async () =>
                await _server.ChangeAsync(changesetData));
        }

        public Task ChangeAsyncAsync(DChangesetData changesetData)
        {
            return SafeCallAsync(async () =>
                await _server.ChangeAsyncAsync(changesetData));
        }

        public Task<List<DPerson>> LoadPeopleAsync()
        {
            return SafeCallReturnAsync(async () =>
                await _server.LoadPeopleAsync());
        }

        public Task<List<DPerson>> LoadPeopleAsync(long lastKnownChange)
        {
            return SafeCallReturnAsync(async () =>
                await _server.LoadPeopleAsync(lastKnownChange));
        }

        public Task<List<DPerson>> LoadPeopleByIdsAsync(int[] ids)
        {
            return SafeCallReturnAsync(async () =>
                await _server.LoadPeopleByIdsAsync(ids));
        }


        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync()
        {
            return SafeCallReturnAsync(async () =>
                await _server.LoadOrganisationUnitsAsync());
        }

        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsAsync(long lastKnownChange)
        {
            return SafeCallReturnAsync(async () =>
                await _server.LoadOrganisationUnitsAsync(lastKnownChange));
        }

        public Task<List<DOrganisationUnit>> LoadOrganisationUnitsByIdsAsync(int[] ids)
        {
            return SafeCallReturnAsync(async () =>
                await _server.LoadOrganisationUnitsByIdsAsync(ids));
        }

        public Task AddSearchAsync(DSearchDefinition searchDefinition)
        {
            return SafeCallAsync(async () => await _server.AddSearchAsync(searchDefinition));
        }

        public Task RemoveSearchAsync(Guid searchDefinitionId)
        {
            return SafeCallAsync(async () => await _server.RemoveSearchAsync(searchDefinitionId));
        }

        public Task UpdatePersonAsync(DPersonUpdateInfo updateInfo)
        {
            return SafeCallAsync(async () => await _server.UpdatePersonAsync(updateInfo));
        }

        public Task UpdateOrganisationUnitAsync(DOrganisationUnitUpdateInfo updateInfo)
        {
            return SafeCallAsync(async () => await _server.UpdateOrganisationUnitAsync(updateInfo));
        }

        public Task<IEnumerable<DHistoryItem>> GetHistoryItemsAsync(Guid[] ids)
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetHistoryItemsAsync(ids));
        }

        public Task InvokeCommandAsync(string commandName, Guid requestId, byte[] data)
        {
            return SafeCallAsync(async () => await _server.InvokeCommandAsync(commandName, requestId, data));
        }

        public Task SubscribeCustomNotificationAsync(string name)
        {
            return SafeCallAsync(async () => await _server.SubscribeCustomNotificationAsync(name));
        }

        public Task UnsubscribeCustomNotificationAsync(string name)
        {
            return SafeCallAsync(async () => await _server.UnsubscribeCustomNotificationAsync(name));
        }

        public Task SendCustomNotificationAsync(string name, byte[] data)
        {
            return SafeCallAsync(async () => await _server.SendCustomNotificationAsync(name, data));
        }

        public Task<IEnumerable<AccessRecord>> LoadAccessRecordsAsync(Guid objectId)
        {
            return SafeCallReturnAsync(async () =>
                await _server.LoadAccessRecordsAsync(objectId));
        }

        public Task<List<IEnumerable<AccessRecord>>> LoadAccessRecordsBatchAsync(Guid[] objectIds)
        {
            return SafeCallReturnAsync(async () => await _server.LoadAccessRecordsBatchAsync(objectIds));
        }

        /// <summary>
        /// The flags default of AccessFlags.None is applied here and passed on explicitly.
        /// </summary>
        public Task<AccessLevel> CalcAccessByPersonAsync(Guid objectId, int personId, AccessFlags flags = AccessFlags.None)
        {
            return SafeCallReturnAsync(async () =>
                await _server.CalcAccessByPersonAsync(objectId, personId, flags));
        }

        public Task<AccessLevel> CalcAccessByUnitAsync(Guid objectId, int unitId, AccessFlags flags = AccessFlags.None)
        {
            return SafeCallReturnAsync(async () =>
                await _server.CalcAccessByUnitAsync(objectId, unitId, flags));
        }

        public Task<List<int>> GetSubscribersAsync(Guid objId)
        {
            return SafeCallReturnAsync(async () =>
                await _server.GetSubscribersAsync(objId));
        }

        /// <summary>
        /// Invoking the delegate inside the try block means exceptions thrown before the task is
        /// returned are handled as well as faulted tasks. C# picks the first matching catch clause,
        /// so the narrower exception types must stay above the broader ones.
        /// </summary>
        private async Task<T> SafeCallReturnAsync<T>(Func<Task<T>> action)
        {
            try
            {
                return await action.Invoke();
            }
            catch (UnauthorizedAccessException e) when (e is PilotSecurityAccessDeniedException)
            {
                // This clause handles only PilotSecurityAccessDeniedException. It logs the message
                // under a fixed OpenDatabase prefix, then rethrows the inner exception when there
                // is one and the exception itself otherwise.
                _logger.Error($"OpenDatabase: {e.Message}");
                throw e.InnerException ?? e;
            }
            catch (UnauthorizedAccessException e)
            {
                // Other access errors log the name of the method one frame up the current stack
                // plus the full exception text, then rethrow the same exception object.
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name} {e}");
                throw e;
            }
            catch (PilotServerOfflineException e)
            {
                // Offline errors are rethrown without logging. Because this clause sits above the
                // PilotServerException clause, they never reach it.
                throw e;
            }
            catch (PilotServerException e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name} {e}");
                throw e;
            }
            catch (LicenseException e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name} {e}");
                // Licence errors are logged, then replaced by the exception that
                // ToServerLicenseException returns.
                throw e.ToServerLicenseException();
            }
            catch (NpgsqlException e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name}", e);
                // The exception goes to log4net as its own argument. The caller receives a new
                // PilotServerException that holds only the message text, not the original
                // exception.
                throw new PilotServerException(e.Message);
            }
            catch (Exception e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name}", e);
                // Catch-all: any other failure, such as an InvalidOperationException from the
                // inner server, reaches the caller as a PilotServerException with the same
                // message.
                throw new PilotServerException(e.Message);
            }
        }

        
        /// <summary>
        /// Uses the same mapping as SafeCallReturnAsync for calls without a result, minus the
        /// security, offline and licence clauses. Here a PilotSecurityAccessDeniedException falls
        /// into the general UnauthorizedAccessException clause, so it is rethrown itself rather
        /// than its inner exception.
        /// </summary>
        private async Task SafeCallAsync(Func<Task> action)
        {
            try
            {
                await action.Invoke();
            }
            catch (UnauthorizedAccessException e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name} {e}");
                throw e;
            }
            catch (PilotServerException e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name} {e}");
                throw e;
            }
            catch (NpgsqlException e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name}", e);
                // The caller receives a PilotServerException holding only the database error's
                // message.
                throw new PilotServerException(e.Message);
            }
            catch (Exception e)
            {
                _logger.Error($"{new StackTrace().GetFrame(1).GetMethod().Name}", e);
                // Any remaining failure is logged and rethrown as a PilotServerException with the
                // same message.
                throw new PilotServerException(e.Message);
            }
        }
    }
}
