/*
 * Brings a coordination model's stored metadata version up to
 * BimMetadataVersionUpdater.SERVER_VERSION by running numbered version updaters one step at a
 * time. UpdateModelMetadata first makes concurrent calls for the same model share one run through
 * a per-model TaskCompletionSource. It then checks the object's type, the stored version and
 * whether any sibling model part's source file is in the recycle bin. Each step runs the updater
 * keyed by the next version, writes that version into the model's attributes and waits for the
 * change set before going on. The completion source is removed when the run ends, so a later call
 * starts a new run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using log4net;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater;

internal interface IModelMetadataUpdaterProcessor
{
    void UpdateModelMetadata(Guid coordinationModelId);
}

internal class ModelMetadataUpdater : IModelMetadataUpdaterProcessor
{
    private readonly IDataSource _dataSource;
    private readonly INType _coordinationModelType;
    private readonly ILog _logger;

    /// <summary>
    /// Maps each target version to the updater that moves a model from the version below it to that
    /// one. The loop needs a key for every version from the stored one plus one up to
    /// SERVER_VERSION, or the indexer throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<int, IModelMetadataVersionUpdater> _updaters;

    /// <summary>
    /// Holds one completion source per model while an update for it is running. The first caller
    /// adds its own and does the work, and later callers wait on it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, TaskCompletionSource<object>> _completionSources = new();

    public ModelMetadataUpdater(IDataSource dataSource, IFileStorage fileStorage, ICoordinationModelService coordinationModelService, ILog logger)
    {
        _dataSource = dataSource;
        _coordinationModelType = _dataSource.GetType(BimTypeNames.CoordinationModel);
        _logger = logger;

        _updaters = new Dictionary<int, IModelMetadataVersionUpdater>
        {
            {1, new ModelMetadataVersionUpdaterV1(_dataSource, coordinationModelService)},
            {2, new ModelMetadataVersionUpdaterV2(_dataSource)},
            {3, new ModelMetadataVersionUpdaterV3(_dataSource, coordinationModelService)},
            {4, new ModelMetadataVersionUpdaterV4()},
            {5, new ModelMetadataVersionUpdaterV5()},
            {6, new ModelMetadataVersionUpdaterV6(_dataSource, fileStorage)},
            {7, new ModelMetadataVersionUpdaterV7(_dataSource, fileStorage, coordinationModelService)},
            {8, new ModelMetadataVersionUpdaterV8(_dataSource, coordinationModelService)},
            {9, new ModelMetadataVersionUpdaterV9(_dataSource)},
            {10, new ModelMetadataVersionUpdaterV10(_dataSource)},
            {11, new ModelMetadataVersionUpdaterV11(_dataSource) },
            {12, new ModelMetadataVersionUpdaterV12(_dataSource, fileStorage, coordinationModelService) },
            {13, new ModelMetadataVersionUpdaterV13(_dataSource) },
            {14, new ModelMetadataVersionUpdaterV14(dataSource) },
            {15, new ModelMetadataVersionUpdaterV15_ChangeSearchSetModelPartIdToModelPartName(dataSource, fileStorage, coordinationModelService) },
            {16, new ModelMetadataVersionUpdaterV16_AddBimStyles(_dataSource) },
            {17, new ModelMetadataVersionUpdaterV17_AddIsEmptyColumnToIndexDB(_dataSource, fileStorage, coordinationModelService) },
            {18, new ModelMetadataVersionUpdaterV18_FixCopiedCollisionJournalRelations(_dataSource) },
        };
    }

    public void UpdateModelMetadata(Guid coordinationModelId)
    {
        var newTaskCompletionSource = new TaskCompletionSource<object>();
        // GetOrAdd returns the existing source when another call is already updating this model.
        // In that case this call blocks until that run ends and returns without doing work, and
        // Task.Wait rethrows that run's failure wrapped in an AggregateException.
        var taskCompletionSource = _completionSources.GetOrAdd(coordinationModelId, newTaskCompletionSource);
        if (taskCompletionSource != newTaskCompletionSource)
        {
            taskCompletionSource.Task.Wait();
            return;
        }

        try
        {
            var coordinationModel = _dataSource.GetObject(coordinationModelId);

            // An object whose type id differs is still accepted when its type has the same name as
            // the coordination model type; only a different name is rejected.
            if (coordinationModel.TypeId != _coordinationModelType.Id)
            {
                var modelType = _dataSource.GetType(coordinationModel.TypeId);
                if (modelType.Name != _coordinationModelType.Name)
                {
                    throw new InvalidOperationException($"Received metadata update operation for the data object of wrong type. " +
                                                    $"Metadata update can be executed for objects of type \"{_coordinationModelType.Name}\"(type id {_coordinationModelType.Id}) only. " +
                                                    $"But it was requested for an object of type \"{modelType.Name}\" (type id {coordinationModel.TypeId})");
                }
            }

            
            var hasMetadataVersion = coordinationModel.Attributes.TryGetValue(BimConstants.MetaDataVersionKey, out var metadataVersion);
            // A missing version attribute counts as version 0, so every updater from 1 upwards
            // runs.
            var currentMetadataVersion = (int)(metadataVersion?.IntValue ?? 0);

            if (currentMetadataVersion == BimMetadataVersionUpdater.SERVER_VERSION)
            {
                // The result is set even when nothing needs doing, so any callers waiting on this
                // run are released.
                taskCompletionSource.SetResult(null);
                return;
            }

            if (currentMetadataVersion > BimMetadataVersionUpdater.SERVER_VERSION)
            {
                _logger.Error(
                    $"Error on coordination model [{coordinationModelId}] metadata update: current model version is {currentMetadataVersion} server actual version is {BimMetadataVersionUpdater.SERVER_VERSION}");
                throw new Exception("Server update is required.");
            }

            // Checked before any updater runs, so a model with a recycled part file stays at its
            // stored version.
            if(HasAnyModelPartInRecycleBin(coordinationModel))
            {
                _logger.Error(
                    $"Error on coordination model [{coordinationModelId}] metadata update: one of the model parts is in the recycle bin");
                throw new Exception("One of the model parts is in the recycle bin");
            }

            _logger.Info(
                $"Updating metadata for coordination model: {coordinationModelId} ({(hasMetadataVersion ? $"starting version: {currentMetadataVersion}" : "version attribute was absent")})");

            // Example: a stored version of 16 with SERVER_VERSION 18 runs the updater for 17,
            // stores 17, then runs the updater for 18 and stores 18. Because the version is saved
            // after every step, a failure leaves the model at the last finished version and a
            // later call resumes from there.
            while (currentMetadataVersion < BimMetadataVersionUpdater.SERVER_VERSION)
            {
                currentMetadataVersion++;

                _updaters[currentMetadataVersion].Update(coordinationModel);

                var modifier = _dataSource.GetModifier(); 
                modifier.EditObject(coordinationModelId)
                    .SetAttribute(BimConstants.MetaDataVersionKey, currentMetadataVersion);

                var changeSetId = modifier.Apply();
                // Blocking until the change set is processed keeps the steps strictly one after
                // another.
                _dataSource.WaitChangeSetAsync(changeSetId).Wait();

                _logger.Info($"Coordination model [{coordinationModelId}] metadata updated to version: {currentMetadataVersion}");
            }

            taskCompletionSource.SetResult(null);
        }
        catch (Exception exc)
        {
            // The failure is handed to any waiting callers and then rethrown to this caller.
            taskCompletionSource.SetException(exc);
            throw;
        }
        finally
        {
            // Runs after the result or exception is set, so waiters are released before the entry
            // goes, and the next call for this model starts a fresh run.
            _completionSources.TryRemove(coordinationModelId, out _);
        }
    }

    /// <summary>
    /// Walks the coordination model's siblings under its parent. For each one with a file, it
    /// follows its first SourceFiles relation and returns true as soon as the target object is in
    /// the recycle bin. Siblings without a file or with an empty target id are skipped.
    /// </summary>
    private bool HasAnyModelPartInRecycleBin(INObject coordinationModel)
    {
        var parent = _dataSource.GetObject(coordinationModel.ParentId);
        foreach (var child in parent.Children)
        {
            if (child.ObjectId == coordinationModel.Id)
            {
                continue;
            }

            var part = _dataSource.GetObject(child.ObjectId);

            if(part.GetFile() == null)
                continue;

            var ibId = part.Relations
            .FirstOrDefault(r => r.Type == RelationType.SourceFiles).TargetId;
            if (ibId == Guid.Empty)
                continue;

            var file1State = _dataSource.GetObject(ibId).StateInfo.State;
            if (file1State == ObjectState.InRecycleBin)
            {
                return true;
            }
        }

        return false;
    }
}
