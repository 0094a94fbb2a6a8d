/*
 * Sends processing requests to the server as external tasks through
 * IObjectsRepository.CreateExternalTaskAsync. Each request carries a command string, optional
 * object or project ids, the current person's id, a UTC timestamp and an optional payload
 * serialized with Common.ProtoSerializer. Rebuild, repeat and forced processing all send
 * FileProcessInitTaskData and differ only in its task type, while collision detection and model
 * checks send their own payload types. To track a task, a caller either supplies the task id or,
 * for collision detection, gets the generated id back. Cancellation is the only call bounded by a
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Constants = Welletec.Pilot.BimConverters.Core.Constants;
using Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask;
using BimModelCheckExternalTaskData = Welletec.Pilot.Server.ExternalTasks.BimPretender.BimModelCheckExternalTaskData;
using CollisionDetectorExternalTaskData = Welletec.Pilot.Server.ExternalTasks.BimPretender.CollisionDetectorExternalTaskData;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.AsyncServices;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimViewer.Tools
{
    static class ProcessingServerCommands
    {
        public static async Task RebuildAsync(IObjectsRepository repository, Guid sourceFileObjId, Guid operationId, IContextThreadDispatcher dialogServiceDispatcher)
        {
            // The caller's operationId becomes the task id, so the rebuild can be matched by that
            // id later. The source file id is passed in two argument positions.
            await repository.CreateExternalTaskAsync(operationId, "pilot.bim.file.process", null, sourceFileObjId, null, sourceFileObjId, repository.GetCurrentPerson().Id, DateTime.UtcNow, Common.ProtoSerializer.Serialize(new FileProcessInitTaskData(BimExternalTaskType.RebuildExternalTask)));
        }

        public static async Task RequestRepeatAsync(IObjectsRepository repository, string commandName, Guid operationId)
        {
            // Maps a processor name to a command: the BIM server name gives
            // "pilot.bim.file.process", the CAD farm name gives "pilot.cadfarm.file.process", and
            // any other name is sent unchanged as the command.
            var command = commandName == Constants.BimServerName
                ? "pilot.bim.file.process"
                : (commandName == Constants.CadFarmName ? "pilot.cadfarm.file.process" : commandName);

            // A new task id is generated, and no object ids are attached, so the operation to
            // repeat is identified only by OperationId inside the payload.
            await repository.CreateExternalTaskAsync(Guid.NewGuid(), command, null, null, null, null, repository.GetCurrentPerson().Id, DateTime.UtcNow, Common.ProtoSerializer.Serialize(new FileProcessInitTaskData(BimExternalTaskType.RepeatExternalTask) { OperationId = operationId }));
        }

        public static async Task UpdateModelMetadataAsync(IObjectsRepository repository, Guid coordinationModelId, Guid operationId)
        {
            // No payload is sent. The coordination model id and the operation id, which serves as
            // the task id, make up the whole request.
            await repository.CreateExternalTaskAsync(operationId, "pilot.bim.metadata.update", null, coordinationModelId, null, null, repository.GetCurrentPerson().Id, DateTime.UtcNow, null);
        }

        public static async Task CreateCoordinationModelIfNotExistsAsync(IObjectsRepository repository, Guid projectId)
        {
            // No existence check is made in this method. It sends only the project id, with a new
            // task id and no payload.
            await repository.CreateExternalTaskAsync(Guid.NewGuid(), "pilot.bim.coordination.create", null, null, projectId, null,                repository.GetCurrentPerson().Id, DateTime.UtcNow, null);
        }

        public static async Task<Guid> DetectCollisionsAsync(IObjectsRepository repository, Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet)
        {
            // The id is generated before submission so it can be returned to the caller for
            // tracking.
            var taskId = Guid.NewGuid();
            var taskData = new CollisionDetectorExternalTaskData(objectId, leftSearchSet, rightSearchSet);
            await repository.CreateExternalTaskAsync(taskId, "pilot.bim.collisions.detect", null, null, null, null, repository.GetCurrentPerson().Id, DateTime.UtcNow, Common.ProtoSerializer.Serialize(taskData));
            return taskId;
        }

        public static async Task CheckModel(IObjectsRepository repository, Guid journalId)
        {
            var taskData = new BimModelCheckExternalTaskData
            {
                JournalId = journalId
            };
            // The journal id travels only inside the payload, and every object-id argument is
            // null.
            await repository.CreateExternalTaskAsync(Guid.NewGuid(), "pilot.bim.model.check", null, null, null, null, repository.GetCurrentPerson().Id, DateTime.UtcNow, Common.ProtoSerializer.Serialize(taskData));
        }

        public static async Task ForceProcessFile(IObjectsRepository repository, Guid objectId, string commandName)
        {
            // Forced processing uses the CreateExternalTask type, where RebuildAsync uses
            // RebuildExternalTask and RequestRepeatAsync uses RepeatExternalTask.
            var rawData = Common.ProtoSerializer.Serialize(new FileProcessInitTaskData(BimExternalTaskType.CreateExternalTask));

            // Same name-to-command mapping as in RequestRepeatAsync.
            var command = commandName == Constants.BimServerName
                ? "pilot.bim.file.process"
                : (commandName == Constants.CadFarmName ? "pilot.cadfarm.file.process" : commandName);

            await repository.CreateExternalTaskAsync(Guid.NewGuid(), command, null, objectId, null, objectId, repository.GetCurrentPerson().Id, DateTime.UtcNow, rawData);
        }

        public static async Task CancelTask(IObjectsRepository repository, Guid taskId, CancellationToken token)
        {
            // The cancel request runs through RunAsyncWithCancel with the caller's token and is
            // wrapped in WithTimeout with a two-second limit. How expiry or cancellation surfaces
            // depends on those RequestTaskExtensions helpers.
            await RequestTaskExtensions.WithTimeout(
                RequestTaskExtensions.RunAsyncWithCancel(token, async () => await repository.CancelTaskAsync(taskId)),
                new TimeSpan(0, 0, 2));
        }
    }
}
