/*
 * Collects the collisions a detector reports into an in-memory result set and passes progress,
 * state, cancellation and errors to the journal through the state-update service. It also maps
 * model-part ids to a numeric category and a placement array using the ModelParts dictionary.
 * Reported collisions share `_collisions` and `_previousCollisionDateTime`. `ModelParts`,
 * `ModelPartType` and `OtherModelPartType` must be filled in before model parts are looked up.
 * Journal updates block on `Wait()`, so every report call is synchronous.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Transport;
using System.Net.Http;
using System.IO;
using System.IO.Compression;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.SettingsData;
using ProtoBuf;
using log4net;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    internal class CollisionDetectionContext : ICollisionDetectionContext, IDisposable
    {
        private readonly Guid _journalId;
        private readonly ICollisionDetectionStateUpdate _detectionStateUpdate;
        private readonly IServerOperationsManager _operationsManager;
        private readonly IOperationBuilder _operationBuilder;
        /// <summary>
        /// The logger is taken for the `CollisionDetector` type, so entries from this class appear
        /// under that logger's name.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(CollisionDetector));
        /// <summary>
        /// Backing store for every reported collision; `Collisions` and `CollisionCount` read from
        /// it through the interface.
        /// </summary>
        private readonly CollisionResults _collisions = new CollisionResults();

        /// <summary>
        /// Timestamp of the last reported collision, used to keep each collision's `DateUtc`
        /// strictly increasing.
        /// </summary>
        private DateTime _previousCollisionDateTime = DateTime.MinValue;

        public Dictionary<Guid, INObject> ModelParts { get; set; } = new Dictionary<Guid, INObject>();

        public CollisionDetectionContext(Guid journalId, ICollisionDetectionStateUpdate detectionStateUpdate,
                                         IServerOperationsManager operationsManager, IOperationBuilder operationBuilder
                                         , ServiceSettings serviceSettings)
        {
            _journalId = journalId;
            _detectionStateUpdate = detectionStateUpdate;
            _operationsManager = operationsManager;
            _operationBuilder = operationBuilder;
            ServiceSettings = serviceSettings;
        }

        public ICollisionResults Collisions => _collisions;
        public INType ModelPartType { get; set; }
        public INType OtherModelPartType { get; set; }

        public int CollisionCount => Collisions.Count;
        public ServiceSettings ServiceSettings { get; }

        public void ReportNewCollision(IfcNodeId firstId, int firstType, IfcNodeId secondId, int secondType, ModelMesh collisionMesh, double[] transformation, double collisionVolume, bool isWeak)
        {
            try
            {
                // The type names follow the order in which `CollisionId` holds the ids. If
                // `firstId` did not end up as `FirstId`, the two types are swapped so each name
                // stays with its own element.
                var ifcPair = new CollisionId(firstId, secondId);
                var firstTypeName = ifcPair.FirstId == firstId ? ((IfcType)firstType).ToString() : ((IfcType)secondType).ToString();
                var secondTypeName = ifcPair.FirstId == firstId ? ((IfcType)secondType).ToString() : ((IfcType)firstType).ToString();
                var dateTime = DateTime.UtcNow;

                // If the clock returns a time no later than the previous one, for example T again
                // after T, the new collision gets T+1 ms instead. This keeps every timestamp
                // unique and ordered.
                if (dateTime <= _previousCollisionDateTime)
                    dateTime = _previousCollisionDateTime.AddMilliseconds(1);

                _previousCollisionDateTime = dateTime;

                var collision = new Collision
                {
                    Id = Guid.NewGuid(),
                    FirstElementId = ifcPair.FirstId,
                    SecondElementId = ifcPair.SecondId,
                    Mesh = collisionMesh,
                    Transformation = transformation,
                    IsWeak = isWeak,
                    DateUtc = dateTime,
                    FirstType = firstTypeName,
                    SecondType = secondTypeName,
					Volume = collisionVolume
                };

                _collisions.Add(collision);
            }
            catch (Exception e)
            {
                // The failure is not rethrown: this collision is dropped, the error is logged and
                // recorded on the operation and journal, and detection goes on.
                _logger.Error(e);
                _operationBuilder.SetErrorStatus(e);
                _detectionStateUpdate.SetErrorAsync(_journalId, e.ToString()).Wait();
            }
        }

        /// <summary>
        /// Checks whether cancellation was requested for the builder's operation. If so, it writes
        /// the `Canceled` journal state before throwing, so the journal shows the cancel.
        /// </summary>
        public void ThrowIfCanceled()
        {
            var operationId = _operationBuilder.GetOperationId();
            if (_operationsManager.IsOperationCancellationRequested(operationId))
            {
                _detectionStateUpdate
                    .UpdateJournalStateAsync(_journalId, ServerOperationStatus.Canceled, _operationBuilder)
                    .Wait();
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// A `state` of -1 leaves the journal state unchanged; any other value is cast to
        /// `ServerOperationStatus`. Cancellation is checked first, so a canceled operation receives
        /// no further progress update.
        /// </summary>
        public void ReportProgressAndThrowIfCanceled(int totalCount, int progressCount, int issuesCount, int state)
        {
            try
            {
                ThrowIfCanceled();
                if (state != -1)
                {
                    _detectionStateUpdate.UpdateJournalStateAsync(_journalId,
                        (ServerOperationStatus)state, _operationBuilder).Wait();
                }

                _detectionStateUpdate.UpdateJournalProgressAsync(_journalId, totalCount, progressCount, issuesCount, _operationBuilder).Wait();
            }
            catch (OperationCanceledException)
            {
                // A cancellation is rethrown as it is, so the `Canceled` state already written is
                // not replaced by the error handling below.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged and recorded as an error, then turned into
                // `OperationCanceledException`, so the caller stops in the same way as on a
                // cancel.
                _logger.Error(e);
                _operationBuilder.SetErrorStatus(e);
                _detectionStateUpdate.SetErrorAsync(_journalId, e.ToString()).Wait();
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Performs the same logging and error recording as the catch blocks, but does not throw.
        /// </summary>
        public void ReportError(Exception e)
        {
            _logger.Error(e);
            _operationBuilder.SetErrorStatus(e);
            _detectionStateUpdate.SetErrorAsync(_journalId, e.ToString()).Wait();
        }

        public void ReportWarning(string warning)
        {
            _logger.Warn(warning);
        }

        /// <summary>
        /// Returns 1 for a part of `ModelPartType`, 2 for a part of `OtherModelPartType`, and 0 for
        /// an unknown id or any other type. If both types share an id, 1 wins. Both type properties
        /// must be set before this is called with an id present in `ModelParts`.
        /// </summary>
        public int GetModelPartType(Guid modelPartId)
        {
            if (ModelParts.TryGetValue(modelPartId, out var modelPart))
            {
                if (modelPart.TypeId == ModelPartType.Id)
                {
                    return 1;
                }

                if (modelPart.TypeId == OtherModelPartType.Id)
                {
                    return 2;
                }
            }

            return 0;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads the part's "bim_transformation" attribute and parses its text with
        /// `ModelPartPlacement.Serializer`, returning `MeshPlacement`. An unknown id, a missing
        /// attribute or a null value gives an empty array.
        /// </summary>
        public double[] GetModelPartPlacement(Guid modelPartId)
        {
            if (ModelParts.TryGetValue(modelPartId, out var modelPartSource) &&
                modelPartSource.Attributes.TryGetValue("bim_transformation", out var t))
            {
                if (t is null)
                {
                    return Array.Empty<double>();
                }

                using (System.IO.TextReader reader = new StringReader(t.ToString()))
                {
                    var modelPartPlacement = (ModelPartPlacement)ModelPartPlacement.Serializer.Deserialize(reader);
                    return modelPartPlacement.MeshPlacement;
                }
            }

            return Array.Empty<double>();
        }
    }
}
