/*
 * Re-runs processing of an object from the data source by building a change that carries the
 * object's current data and passing it to the change processor. Rebuild requests always use the
 * Rebuild process type. Other requests use Create when the file searcher has no last processed
 * snapshot for the object, and Update when it has one. Objects that are missing, or that have no
 * file, are logged and rejected with InvalidOperationException before any processing starts.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using log4net;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    class RepeatProcessingService: IRepeatProcessingService, IFileOperationManager, IRebuildManager
    {
        private readonly IChangeProcess _changeProcess;
        private readonly IDataSource _dataSource;
        private readonly IFileSearcher _fileSearcher;
        private readonly ILog _logger = LogManager.GetLogger(typeof(RepeatProcessingService));

        public RepeatProcessingService(IChangeProcess changeProcess, IDataSource dataSource, IFileSearcher fileSearcher)
        {
            _changeProcess = changeProcess;
            _dataSource = dataSource;
            _fileSearcher = fileSearcher;
        }

        public Task ProcessAsync(Guid fileObjectId)
        {
            // Without a task id, a new one is generated for each call.
            return ProcessAsync(fileObjectId, Guid.NewGuid());
        }

        public Task ProcessAsync(Guid fileObjectId, Guid taskId)
        {
            // Passing null as the process type makes ProcessInternalAsync choose between Create
            // and Update itself.
            return ProcessInternalAsync(fileObjectId, taskId, null);
        }

        public Task RebuildAsync(Guid ifcObjectId, Guid newOperationId)
        {
            return ProcessInternalAsync(ifcObjectId, newOperationId, ProcessType.Rebuild);
        }

        private async Task ProcessInternalAsync(Guid fileObjectId, Guid taskId, ProcessType? processType)
        {
            var change = GetChange(fileObjectId);
            // The type is derived from change.New, which holds the object read from the data
            // source, because GetChange always leaves the other side of the change null.
            var processTypeChange = processType ?? GetProcessType(change.New);
            await _changeProcess.Process(taskId, processTypeChange, change);
        }

        private DChange GetChange(Guid ifcObjectId)
        {
            var ifcObject = _dataSource.GetObject(ifcObjectId);
            if (ifcObject == null)
            {
                _logger.Debug($"RepeatProcessingService - there is no object with id {ifcObjectId}");
                throw new InvalidOperationException($"RepeatProcessingService - there is no object with id {ifcObjectId}");
            }
            ValidateIfcObject(ifcObject);
            // The first argument of the change is null and the second is the object's current Dto.
            return new DChange(null, ifcObject.Dto);
        }

        private void ValidateIfcObject(INObject ifcObject)
        {
            if (ifcObject.GetFile() == null)
            {
                _logger.Debug($"RepeatProcessingService - there is no IFC file associated with object " + LogObject(ifcObject));
                throw new InvalidOperationException("RepeatProcessingService - there is no IFC file associated with object " + Environment.NewLine + LogObject(ifcObject));
            }
        }

        private ProcessType GetProcessType(INObject ifcObject)
        {
            if (ifcObject == null) throw new ArgumentNullException(nameof(ifcObject));
            var snapshot = _fileSearcher.GetLastProcessedSnapshot(ifcObject.Id);
            // A missing last processed snapshot yields Create, and any snapshot yields Update.
            if (snapshot == null)
                return ProcessType.Create;
            return ProcessType.Update;
        }

        private string LogObject(INObject obj)
        {
            // Builds a multi-line description for the error text: the id, the attribute values
            // joined by semicolons, the type id, and the file names of the actual snapshot.
            var result = new StringBuilder();
            result.AppendLine($"ID: {obj.Id}");
            result.AppendLine($"Attributes: {string.Join(";", obj.Attributes.Select(x => x.Value?.ToString()))}");
            result.AppendLine($"Type: {obj.TypeId}");
            result.AppendLine($"Files: {string.Join(";", obj.ActualFileSnapshot.Files.Select(x => x.Name?.ToString()))}");
            return result.ToString();
        }
    }
}
