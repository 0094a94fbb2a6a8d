/*
 * Wraps the metadata update of one coordination model in a tracked server operation.
 * UpdateModelMetadata creates the operation, marks it InProgress, runs ModelMetadataUpdater and
 * marks it Completed. On any exception it logs, records the error on the operation, marks it
 * Failed and rethrows the exception wrapped in an AggregateException.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils.MetadataUpdater;
using log4net;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater;

internal class ModelMetadataUpdaterProxy : IModelMetadataUpdater
{
    private readonly IServerOperationsManager _operationsManager;
    private readonly ILog _logger;

    private readonly IModelMetadataUpdaterProcessor _modelMetadataUpdaterProcessor;

    public ModelMetadataUpdaterProxy(IServerOperationsManager operationsManager, IDataSource dataSource, IFileStorage fileStorage, ICoordinationModelService coordinationModelService, ILog logger)
    {
        _operationsManager = operationsManager;
        _logger = logger;

        // The processor is built here from the same dependencies, so each proxy has its own
        // ModelMetadataUpdater and its own table of in-progress models.
        _modelMetadataUpdaterProcessor = new ModelMetadataUpdater(dataSource, fileStorage, coordinationModelService, logger);
    }

    public void UpdateModelMetadata(Guid coordinationModelId, Guid operationId, int initiatorId)
    {
        var operation = _operationsManager.CreateOperation(operationId, initiatorId, null, coordinationModelId, ProcessType.UpdateMetadata);
        try
        {
            operation.ChangeStatus(ServerOperationStatus.InProgress);
            _modelMetadataUpdaterProcessor.UpdateModelMetadata(coordinationModelId);
            operation.ChangeStatus(ServerOperationStatus.Completed);
        }
        catch (Exception e)
        {
            _logger.Error($"Error on metadata update (data object id:{coordinationModelId})", e);
            operation.SetErrorStatus(e);
            operation.ChangeStatus(ServerOperationStatus.Failed);
            throw new AggregateException(e);
        }
    }
}
