/*
 * Merges the collisions found by a new detection run into the journal's stored collisions and
 * returns only the entries that need writing. Stored collisions are matched to new ones by cluster
 * id and take over the new geometry and element ids. A stored collision moves to the fixed state
 * when no strong match remains, and back to the starting state when a fixed one is found again.
 * New strong collisions without a stored match are added with the starting state, the next counter
 * and model part references. State moves follow the journal's issue state attribute and the
 * transitions open to the current person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    class CollisionDetectorResultUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly ITransitionManager _transitionManager;
        private readonly INMetadata _metadata;
        /// <summary>
        /// Issue state attribute of the journal's type, found by the name issueStates; it is null
        /// when the type has no such attribute.
        /// </summary>
        private readonly INAttribute _issueStateAttribute;
        
        public CollisionDetectorResultUpdater(IDataSource dataSource, INObject journalObject, ITransitionManager transitionManager)
        {
            _dataSource = dataSource;
            _transitionManager = transitionManager;
            _metadata = dataSource.GetMetadata();
            _issueStateAttribute = GetIssueStateAttribute(journalObject);
        }
        
        public ICollisionResults UpdateResult(ICollisionResults oldCollisionResults, ICollisionResults newCollisionResults, out int collissionsTotal)
        {
            var startStageId = _transitionManager.GetStartingState(_issueStateAttribute);
            var fixedStateId = GetFixedStateId();
            collissionsTotal = 0;
            // New collisions are numbered after the stored ones; with 10 stored, the first new
            // collision gets counter "11".
            var issuesCount = oldCollisionResults.Count;

            var updatedCollisionsResults = new CollisionResults();
            foreach (var item in oldCollisionResults)
            {
                // Each stored collision is cloned, so the change checks below compare the edited
                // clone against the untouched original item.
                var col = item.Clone();

                // Results stored in the older format without model part ids are looked up by old
                // id, all others by id.
                var changedColl = oldCollisionResults.IsOldVersionWithoutModelPartIds
                    ? newCollisionResults.ByOldId(col.ClusterId)
                    : newCollisionResults.ById(col.ClusterId);

                // Изменение версии 22.06
                // так как в результате на сервере pairId в обработке коллизий происходит быстрее чем обработка на клиенте,
                // было принято решение обновлять только основные поля, в то же время, коллизия остается не трону, если 
                // от клиента приходит тот же cluster но с более мелкой коллизией (сюда же входят все фиксированные и новые коллизии)
                if (changedColl != null)
                {
                    // обновляем основные поля у коллизии, кроме pairId'ов. В pairId'ах может быть защита (см. ниже).
                    // ClusterId должен совпадать.
                    col.FirstElementId = changedColl.FirstElementId;
                    col.SecondElementId = changedColl.SecondElementId;
                    col.Mesh = changedColl.Mesh;
                    col.IsWeak = changedColl.IsWeak;
                    col.Transformation = changedColl.Transformation;
                    col.DateUtc = changedColl.DateUtc;
                    col.Volume = changedColl.Volume;
                }

                // With no direct match and equal result counts, a second lookup through
                // ByIdIteratig is tried, and the collision moves to fixed only if that also fails.
                // A match found this way copies no fields but still counts below for reopening.
                if (changedColl is null && newCollisionResults.Count == oldCollisionResults.Count)
                {
                    changedColl = newCollisionResults.ByIdIteratig(col.ClusterId);

                    if (changedColl is null && col.StateId != fixedStateId && fixedStateId != null)
                    {
                        MoveToFixedState(col, fixedStateId);
                    }
                }
                else if (changedColl is null || changedColl.IsWeak)
                {
                    // Otherwise a missing or weak match moves the collision toward fixed, subject
                    // to the allowed transitions.
                    if (col.StateId != fixedStateId && fixedStateId != null)
                    {
                        MoveToFixedState(col, fixedStateId);
                    }
                }
                
                // A strong match for a fixed collision reopens it in the starting state; for
                // example a fixed cluster found again with IsWeak false goes back to the start
                // state.
                if (changedColl != null && !changedColl.IsWeak && col.StateId == fixedStateId)
                {
                    MoveToFoundState(col, startStageId);
                }

                var meshIsNullOrVerticlesIsNull = col.Mesh == null || col.Mesh.Vertices == null;
                var originMeshIsNullOrVerticlesIsNull = item.Mesh == null || item.Mesh.Vertices == null;
                var weakChanged = !(col.IsWeak == item.IsWeak);
                var stateChanged = col.StateId != item.StateId;
                // Meshes count as changed only when both sides have vertices and their hash codes
                // differ.
                var meshChanged = !meshIsNullOrVerticlesIsNull && !originMeshIsNullOrVerticlesIsNull && !(col.Mesh.GetHashCode() == item.Mesh.GetHashCode());
                var translationsChanged = !Welletec.Pilot.BimUtils.MathHelpers.IsTranslationsEqual(col.Transformation, item.Transformation);
                var volumeChanged = Math.Abs(col.Volume - item.Volume) > double.Epsilon;
                // Element ids count as changed only when both the first and the second id differ.
                var elementsChanged = col.FirstElementId != item.FirstElementId && col.SecondElementId != item.SecondElementId;

                // Only stored collisions with a detected change are returned, but every stored one
                // is counted in collissionsTotal.
                if (weakChanged || stateChanged || elementsChanged || meshChanged || translationsChanged || volumeChanged)
                {
                    updatedCollisionsResults.Add(col);
                }

                collissionsTotal++;
            }

            foreach (var item in newCollisionResults)
            {
                // Weak new collisions are neither added nor counted.
                if (item.IsWeak)
                {
                    continue;
                }
                var oldColl = oldCollisionResults.IsOldVersionWithoutModelPartIds
                    ? oldCollisionResults.ByOldId(item.ClusterId)
                    : oldCollisionResults.ById(item.ClusterId);

                if (oldColl is null)
                {
                    var coll = item.Clone();
                    coll.StateId = startStageId;
                    coll.Counter = (++issuesCount).ToString();
                    // Model part references come from the stored map, and an unknown part gets the
                    // next number and is added to the map. With map {A: 1, B: 2}, a new part C
                    // gets 3, and a second element in C then reuses 3. An empty map leaves the
                    // reference as cloned.
                    if (oldCollisionResults.ModelPartIdMap.TryGetValue(coll.FirstElementId.ModelPartId, out var fistModelPartIdInMap))
                    {
                        coll.FirstModelPartReference = fistModelPartIdInMap;
                    }
                    else if (oldCollisionResults.ModelPartIdMap.Any())
                    {
                        var max = oldCollisionResults.ModelPartIdMap.Max(x => x.Value);
                        max++;
                        oldCollisionResults.ModelPartIdMap[coll.FirstElementId.ModelPartId] = max;
                        coll.FirstModelPartReference = max;
                    }

                    if (oldCollisionResults.ModelPartIdMap.TryGetValue(coll.SecondElementId.ModelPartId, out var seccondModelPartIdInMap))
                    {
                        coll.SecondModelPartReference = seccondModelPartIdInMap;
                    }
                    else if (oldCollisionResults.ModelPartIdMap.Any())
                    {
                        var max = oldCollisionResults.ModelPartIdMap.Max(x => x.Value);
                        max++;
                        oldCollisionResults.ModelPartIdMap[coll.SecondElementId.ModelPartId] = max;
                        coll.SecondModelPartReference = max;
                    }

                    updatedCollisionsResults.Add(coll);
                    collissionsTotal++;
                }
            }

            return updatedCollisionsResults;
        }

        private void MoveToFixedState(Collision collision, Guid? resolvedStateId)
        {
            // The fixed state is set only when the current person has a transition to it from the
            // collision's current state.
            if (resolvedStateId is null || !CanMoveToFixed(collision.StateId, resolvedStateId))
            {
                return;
            }
            collision.StateId = resolvedStateId.Value;
        }

        private void MoveToFoundState(Collision collision, Guid? foundStateId)
        {
            if (foundStateId is null)
            {
                return;
            }
            collision.StateId = foundStateId.Value;
        }

        private INAttribute GetIssueStateAttribute(INObject journal)
        {
            var journalType = _dataSource.GetType(journal.TypeId);
            return journalType.Attributes.FirstOrDefault(a => a.Name == "issueStates");
        }

        /// <summary>
        /// User state named bim_issueFixed; it is null when the metadata has none, and then no
        /// collision is moved to fixed.
        /// </summary>
        private Guid? GetFixedStateId()
        {
            var fixedState = _metadata.UserStates.FirstOrDefault(s => s.Name == "bim_issueFixed");
            return fixedState?.Id;
        }

        private bool CanMoveToFixed(Guid currentStateId, Guid? fixedStateId)
        {
            if (fixedStateId is null)
            {
                return false;
            }
            var currentPerson = _dataSource.CurrentPerson();
            // Transitions are requested with the collision's current state given as the issue
            // state attribute's value.
            var transitions = _transitionManager.GetAvailableTransitions(
                    _issueStateAttribute,
                    new Dictionary<string, DValue> { { _issueStateAttribute.Name, currentStateId } },
                    currentPerson);
            return transitions.Any(t => t.StateTo == fixedStateId);
        }
    }
}
