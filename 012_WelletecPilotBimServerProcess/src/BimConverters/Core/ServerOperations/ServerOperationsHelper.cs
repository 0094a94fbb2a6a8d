/*
 * Translates BIM server operations to the server's external tasks and back, so an operation can be
 * stored in that journal and restored from it. Convert maps the kind to a task type string and the
 * status to a coarse task state, and writes the exact status and kind as JSON into Additional.
 * Create reads that JSON first. It falls back on the task type and state only when Additional is
 * empty. On their own, the private mapping methods lose detail, so the JSON is what keeps a round
 * trip exact.
 */
using System;
using Newtonsoft.Json;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimConverters.Core.ServerOperations
{
    /// <summary>
    /// Moves an operation to and from the server's external task of the same id, where the BIM
    /// server keeps its journal when it takes its tasks from RabbitMQ. The task's own fields carry
    /// what they can (object, initiator, dates, handler, state, progress); the rest of the
    /// operation (status, kind, file name, error, settings source) goes as JSON in Additional.
    /// </summary>
    public static class ServerOperationsHelper
    {
        /// <summary>
        /// GetKind reverses the mapping from these strings, so a task stored under a changed string
        /// and read without details comes back as the default kind.
        /// </summary>
        public const string FileProcessTaskType = "pilot.bim.file.process";
        public const string CollisionsDetectTaskType = "pilot.bim.collisions.detect";
        public const string ModelCheckTaskType = "pilot.bim.model.check";
        public const string MetadataUpdateTaskType = "pilot.bim.metadata.update";

        /// <summary>
        /// Complete, failed, cancelled and aborted operations are over: they get their finish date
        /// and keep their state.
        /// </summary>
        public static bool IsCompleteStatus(this ServerOperationStatus status)
        {
            return status == ServerOperationStatus.Complete
                || status == ServerOperationStatus.Error
                || status == ServerOperationStatus.Cancel
                || status == ServerOperationStatus.Aborted;
        }

        public static DExternalTask Convert(ServerOperation operation)
        {
            var isComplete = operation.Status.IsCompleteStatus();
            return new DExternalTask
            {
                Id = operation.Id,
                ObjectId = operation.IfcObjectId,
                Type = GetTaskType(operation.Kind),
                State = GetTaskState(operation.Status),
                InitiatorId = operation.UserId,
                DateStarted = operation.TimeStampUtc,
                DateFinished = isComplete ? operation.DateFinished : null,
                Handler = operation.Handler,
                IsCanceled = operation.Status == ServerOperationStatus.Cancel || operation.Status == ServerOperationStatus.Aborted,
                Progress = operation.ProgressValue.ToString(),
                Additional = JsonConvert.SerializeObject(new OperationDetails
                {
                    Status = operation.Status,
                    Kind = operation.Kind,
                    FileName = operation.FileName,
                    Error = operation.Error,
                    SettingsSource = operation.SettingsSource
                })
            };
        }

        public static ServerOperation Create(DExternalTask task)
        {
            // When Additional is empty, details stays null. Each field below then takes its
            // fallback: the kind from the task type, the status from the task state, and
            // Guid.Empty for the settings source.
            var details = string.IsNullOrEmpty(task.Additional) ? null : JsonConvert.DeserializeObject<OperationDetails>(task.Additional);
            // A missing or non-numeric progress gives 0, because TryParse sets its out value to 0
            // on failure; "42" gives 42.
            int.TryParse(task.Progress, out var progress);
            return new ServerOperation
            {
                Id = task.Id,
                IfcObjectId = task.ObjectId ?? Guid.Empty,
                Kind = details?.Kind ?? GetKind(task.Type),
                Status = details?.Status ?? GetStatus(task),
                UserId = task.InitiatorId,
                TimeStampUtc = task.DateStarted ?? task.DateCreated,
                DateFinished = task.DateFinished ?? default,
                Handler = task.Handler,
                ProgressValue = progress,
                FileName = details?.FileName,
                Error = details?.Error,
                SettingsSource = details?.SettingsSource ?? Guid.Empty
            };
        }

        private static string GetTaskType(ServerOperationKind kind)
        {
            // MeshProcessing has the same value as CollisionsDetection, so it maps here too.
            // Create, Update and Rebuild all fall to the file process type.
            switch (kind)
            {
                case ServerOperationKind.CollisionsDetection: return CollisionsDetectTaskType;
                case ServerOperationKind.BimModelCheck: return ModelCheckTaskType;
                case ServerOperationKind.UpdateMetadata: return MetadataUpdateTaskType;
                default: return FileProcessTaskType;
            }
        }

        private static ServerOperationKind GetKind(string taskType)
        {
            switch (taskType)
            {
                case CollisionsDetectTaskType: return ServerOperationKind.CollisionsDetection;
                case ModelCheckTaskType: return ServerOperationKind.BimModelCheck;
                case MetadataUpdateTaskType: return ServerOperationKind.UpdateMetadata;
                // A file-process task without details therefore reads back as CreateBimModel, even
                // if it was an update or rebuild.
                default: return ServerOperationKind.CreateBimModel;
            }
        }

        private static ExternalTaskState GetTaskState(ServerOperationStatus status)
        {
            // Error maps to Done, so only the JSON status tells a failure from a success. The
            // default covers Processing, stages 2-6 and 11-30; Paused (11), for example, becomes
            // InProgress.
            switch (status)
            {
                case ServerOperationStatus.Queued: return ExternalTaskState.Waiting;
                case ServerOperationStatus.Complete:
                case ServerOperationStatus.Error: return ExternalTaskState.Done;
                case ServerOperationStatus.Cancel:
                case ServerOperationStatus.Aborted: return ExternalTaskState.IsCanceled;
                default: return ExternalTaskState.InProgress;
            }
        }

        /// <summary>
        /// For a task this server has not written yet.
        /// </summary>
        private static ServerOperationStatus GetStatus(DExternalTask task)
        {
            // The cancel flag wins over the state, so a Done task flagged cancelled becomes
            // Cancel.
            if (task.IsCanceled || task.State == ExternalTaskState.IsCanceled)
                return ServerOperationStatus.Cancel;
            switch (task.State)
            {
                case ExternalTaskState.Done: return ServerOperationStatus.Complete;
                case ExternalTaskState.InProgress: return ServerOperationStatus.Processing;
                default: return ServerOperationStatus.Queued;
            }
        }

        /// <summary>
        /// The property names are the JSON keys in Additional, so renaming one leaves that field at
        /// its default when reading tasks written before.
        /// </summary>
        private class OperationDetails
        {
            public ServerOperationStatus Status { get; set; }
            public ServerOperationKind Kind { get; set; }
            public string FileName { get; set; }
            public string Error { get; set; }
            public Guid SettingsSource { get; set; }
        }
    }
}
