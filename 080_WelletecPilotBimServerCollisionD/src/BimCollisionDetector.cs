/*
 * Finds geometric collisions between two selected sets of BIM elements spread over model parts and
 * reports each one through the caller's context. DetectCollision turns the left and right search
 * results into node ids grouped by model part and opens a solid storage for each part. It then
 * builds world-space bounding boxes per node for each side and pairs them through a BVH over the
 * right side. Pairs are grouped by their first element so its geometry loads once. Each pair then
 * passes a scene-based overlap check and, for solids, a boolean intersection that is measured and
 * reported. The two node caches are instance fields that each call replaces, so one instance must
 * not run two detections at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.BimServer.ParserCore.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Net;
using Math = System.Math;
using Xbim.Common.Geometry;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    public class BimCollisionDetector : IBimCollisionDetector, IDisposable
    {
        /// <summary>
        /// Elements of these types are left out of GetDimensions unless _params.CheckSpaces is set.
        /// </summary>
        private static readonly HashSet<IfcType> IgnoredSpaceTypes = new HashSet<IfcType>
        {
            BimTypes.IfcSpace
        };

        /// <summary>
        /// Opening elements are left out of GetDimensions unless _params.CheckVoids is set.
        /// </summary>
        private static readonly HashSet<IfcType> IgnoredVoidTypes = new HashSet<IfcType>
        {
            BimTypes.IfcOpeningElement,
            BimTypes.IfcOpeningStandardCase
        };

        /// <summary>
        /// One collision scene is shared by every pair check. CheckCollisions adds a pair's items
        /// and removes them again, so each check sees only the current pair.
        /// </summary>
        private readonly CdCollisionDetection _collDetectorUtility;

        private readonly CollisionDetectorParams _params;
        private readonly IBimCollisionDetectorSearchHelper _searchHelper;
        private readonly IBimSolidStorageFactory _bimSolidStorageFactory;
        /// <summary>
        /// Left-side node records keyed by node id, holding the merged bounding box, the owning
        /// storage and every tessellation entry of the node.
        /// </summary>
        private Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem> _firstCache = new Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem>();
        /// <summary>
        /// Right-side counterpart of _firstCache. It is indexed directly by node ids that the BVH
        /// returns in FindCandidates.
        /// </summary>
        private Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem> _secondCache = new Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem>();

        public BimCollisionDetector(CollisionDetectorParams pars, IBimSolidStorageFactory bimSolidStorageFactory, IBimCollisionDetectorSearchHelper searchHelper)
        {
            BimEngine.Start();
            _collDetectorUtility = new CdCollisionDetection();
            _bimSolidStorageFactory = bimSolidStorageFactory;
            _params = pars;
            _searchHelper = searchHelper;
        }

        public CollisionDetectorParams Parameters => _params;

        /// <summary>
        /// Returns the union of model part ids from both sides, not the colliding elements;
        /// collisions are delivered through ReportNewCollision on the context. Cancellation
        /// propagates unreported, while other exceptions are reported to the context first and then
        /// rethrown.
        /// </summary>
        public List<Guid> DetectCollision(BimCollissionDetectorArguments arguments)
        {
            var storages = new Dictionary<Guid, IBimSolidStorage>();

            try
            {
                arguments.Context.ReportProgressAndThrowIfCanceled(2, 0, 0, 3);

                arguments.Context.ReportProgressAndThrowIfCanceled(2, 1, 0, -1);
                arguments.Context.ReportProgressAndThrowIfCanceled(2, 2, 0, -1);

                // Grouping by ModelPartId turns the flat search result into part id → set of
                // matched node ids, which GetDimensions uses to pick which stored nodes to keep.
                var leftCache = _searchHelper.GetSearchResult(_params.LeftSearchSets, Parameters.IncludeDescendants)
                    .GroupBy(x => x.ModelPartId)
                    .ToDictionary(x => x.Key, x => new HashSet<IfcNodeId>(x));
                var rightCache = _searchHelper.GetSearchResult(_params.RightSearchSets, Parameters.IncludeDescendants)
                    .GroupBy(x => x.ModelPartId)
                    .ToDictionary(x => x.Key, x => new HashSet<IfcNodeId>(x));

                var firstCacheKeys = new HashSet<Guid>(leftCache.Keys);
                var secondCacheKeys = new HashSet<Guid>(rightCache.Keys);

                // Taking the union means a model part that appears on both sides gets a single
                // storage, and both readers below draw from that same instance.
                var totalKeys = firstCacheKeys.Union(secondCacheKeys);

                // precision comes back as the smallest precision among the opened storages, never
                // above 1E-6.
                InitSolidStorages(totalKeys, storages, out var precision);

                // Deferred queries, enumerated only inside GetDimensions once storages is filled;
                // part ids without a storage yield no reader.
                var firstReader = firstCacheKeys.Where(x => storages.ContainsKey(x))
                    .Select(x => storages[x]);
                var secondReader = secondCacheKeys.Where(x => storages.ContainsKey(x))
                    .Select(x => storages[x]);

                _firstCache = GetDimensions(firstReader, leftCache);
                arguments.Context.ReportProgressAndThrowIfCanceled(2, 1, 0, 4);
                _secondCache = GetDimensions(secondReader, rightCache);
                arguments.Context.ReportProgressAndThrowIfCanceled(2, 2, 0, 4);

                // The tessellation creator uses the finest precision found across all parts, so
                // intersection meshes match the most detailed model.
                var tessellationCreator = new BimTessellationCreator(precision);

                var candidates = FindCandidates(_firstCache, _secondCache, arguments.Context);

                var candidateOnFirstComputationsCount = candidates.Count;
                // Progress is reported every 1% of candidates but no more often than every 5: 250
                // candidates give Max(2, 5) = 5, while 1000 give 10.
                var candidateLogRate = Math.Max(candidateOnFirstComputationsCount / 100, 5);
                var candidateComputed = 0;
                var candidateCollisionsFound = 0;
                arguments.Context.ReportProgressAndThrowIfCanceled(candidateOnFirstComputationsCount, 0, 0, 5);
                // Grouping by the first element lets its geometry be loaded once and reused
                // against all its partners. The largest groups go first. Each second geometry is
                // loaded and released per pair.
                var firstReusingRate = candidates
                    .GroupBy(x => x.First)
                    .OrderByDescending(x => x.Count());
                foreach (var part in firstReusingRate)
                {
                    // Disposed only after every pair in this group has been checked.
                    using var c = new CandidateGeometry(part.Key, part.Key.SolidStorage);
                    foreach (var candidate in part)
                    {
                        arguments.Context.ThrowIfCanceled();
                        using var s = new CandidateGeometry(candidate.Second, candidate.Second.SolidStorage);
                        // Only a true result increments the collision counter; weak solid
                        // collisions are still reported to the context but return false.
                        var result = FindCollision(c, s, arguments, tessellationCreator);
                        if (result)
                        {
                            candidateCollisionsFound++;
                        }
                        candidateComputed++;
                        if (candidateComputed % candidateLogRate == 0)
                        {
                            arguments.Context.ReportProgressAndThrowIfCanceled(candidateOnFirstComputationsCount, candidateComputed, candidateCollisionsFound, -1);
                        }
                    }
                }

                // Final report so the shown counts include the pairs processed after the last
                // logRate multiple.
                arguments.Context.ReportProgressAndThrowIfCanceled(candidateOnFirstComputationsCount, candidateComputed, candidateCollisionsFound, -1);
                return totalKeys.ToList();
            }
            catch (OperationCanceledException)
            {
                // Rethrown before the general handler so cancellation is not reported as an error.
                throw;
            }
            catch (Exception exception)
            {
                arguments.Context.ReportError(exception);
                throw;
            }
            finally
            {
                // Runs on success, error and cancellation, but only when the caller asked for
                // disposal. The file name is read before Dispose because the storage is not
                // touched afterwards, and the file is deleted only if it exists.
                if (storages.Any() && arguments.Dispose)
                {
                    foreach (var storage in storages)
                    {
                        var storageFilename = storage.Value.DatabaseFileName;
                        ((IDisposable)storage.Value).Dispose();
                        if (File.Exists(storageFilename))
                        {
                            File.Delete(storageFilename);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a pair when the geometry it needs is missing, then runs a quick bounding-scene
        /// check before the costly per-kind processing. If either side is a mesh, both sides are
        /// handled as meshes.
        /// </summary>
        private bool FindCollision(CandidateGeometry first, CandidateGeometry second, BimCollissionDetectorArguments arguments, BimTessellationCreator tessellationCreator)
        {
            var firstMesh = first.Item.ProcessAsMesh;
            var secondMesh = second.Item.ProcessAsMesh;
            if (firstMesh || secondMesh)
            {
                if (first.DeserializedMeshes == null || second.DeserializedMeshes == null)
                {
                    arguments.Context.ReportWarning($"Unable to find meshes collision - mesh is not created {first.Item.NodeId.NodeId} {second.Item.NodeId.NodeId}");
                    return false;
                }
            }
            else if (first.DeserializedSolids == null || second.DeserializedSolids == null)
            {
                arguments.Context.ReportWarning($"Unable to find solids collision - mesh is not created {first.Item.NodeId.NodeId} {second.Item.NodeId.NodeId}");
                return false;
            }

            // Tolerance is 0.002 by default and 0 when the service setting disables it;
            // CheckCollisions applies it negated to every scene item.
            var toleranceDelta = arguments.Context.ServiceSettings.UseCollisionsDetectionAlgorithmWithoutDefaultToleranceDelta ? 0 : 0.002;

            var bbIntersects = CheckCollisions(first, second, toleranceDelta);
            if (!bbIntersects)
            {
                return false;
            }

            // Non-short-circuit OR is harmless here because both flags are plain booleans already
            // read.
            if (firstMesh | secondMesh)
            {
                return ProcessMeshesCollision(first, second, arguments.Context);
            }

            return ProcessSolidsCollision(first, second, tessellationCreator, arguments.Context);
        }

        /// <summary>
        /// Adds each mesh of the first geometry under index 1 and each of the second under index 2,
        /// all at identity placement. It runs a single scene check and removes every added item
        /// before returning, even when they do not intersect. Only tct_Intersects counts as a hit;
        /// touching or other results return false.
        /// </summary>
        private bool CheckCollisions(CandidateGeometry first, CandidateGeometry second, double toleranceDelta)
        {
            var firstSceneItems = new List<CdSceneItem>();
            var secondSceneItems = new List<CdSceneItem>();
            var firstIndex = new IntPtr(1);
            var secondoIndex = new IntPtr(2);

            foreach (var firstMesh in first.DeserializedMeshes)
            {
                var firstSceneItem = _collDetectorUtility.AddInstance(null, firstMesh.GetMbItem(), new MbPlacement3D(), firstIndex);
                // With the default delta of 0.002 each item gets a tolerance delta of -0.002.
                _collDetectorUtility.SetToleranceDelta(firstSceneItem, -toleranceDelta);
                firstSceneItems.Add(firstSceneItem);
            }

            foreach (var secondMesh in second.DeserializedMeshes)
            {
                var secondSceneItem = _collDetectorUtility.AddInstance(null, secondMesh.GetMbItem(), new MbPlacement3D(), secondoIndex);
                _collDetectorUtility.SetToleranceDelta(secondSceneItem, -toleranceDelta);
                secondSceneItems.Add(secondSceneItem);
            }

            var result = _collDetectorUtility.CheckCollisions();

            foreach (var firstSceneItem in firstSceneItems)
            {
                _collDetectorUtility.RemoveItem(firstSceneItem);
            }

            foreach (var secondSceneItem in secondSceneItems)
            {
                _collDetectorUtility.RemoveItem(secondSceneItem);
            }

            return result == CdmResult.tct_Intersects;
        }

        /// <summary>
        /// Builds a BVH over the second side's boxes and queries it with each first box. A hit is
        /// skipped when it is the same node, which happens for an element selected on both sides. A
        /// second box test with a 0.1 delta filters the BVH hits. Each CollisionClusterId pair is
        /// kept once, in the order first items are enumerated.
        /// </summary>
        private static IReadOnlyList<Candidate> FindCandidates(
            Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem> first,
            Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem> second,
            ICollisionDetectionContext context)
        {
            var collisionPairs = new HashSet<CollisionClusterId>();
            var candidates = new List<Candidate>();

            var secondBimTree = new BimBVHTree();
            secondBimTree.BuildTree(second.Values, context);

            foreach (var i in first.Values)
            {
                var firstBbox = BimBVHTree.GetBbox(i.Dimensions);
                var result = secondBimTree.BoxIntersect(firstBbox);
                foreach (var id in result)
                {
                    if (id.Item1 == i.NodeId)
                    {
                        continue;
                    }

                    // The BVH returns node ids that are keys of second, so this lookup pulls the
                    // full record for the hit.
                    var j = second[id.Item1];
                    var delta = 0.1;
                    var dimensionsInsersects = BimCollissionDetectorUtils.IsBBoxInsersects(i.Dimensions, j.Dimensions, delta);

                    if (!dimensionsInsersects)
                    {
                        continue;
                    }

                    // HashSet.Add returns false for a pair already seen, so repeated hits produce
                    // no duplicate candidate.
                    var collisionPairKey = new CollisionClusterId(i.NodeId, id.Item1);
                    var addedFirst = collisionPairs.Add(collisionPairKey);
                    if (addedFirst)
                    {
                        candidates.Add(new Candidate(i, j));
                    }
                }
            }

            return candidates;
        }

        /// <summary>
        /// Opens and registers one storage per model part and tracks the finest precision. A broken
        /// storage throws and aborts the whole detection; storages already added stay in the
        /// dictionary, so the caller's finally block can still dispose them.
        /// </summary>
        private void InitSolidStorages(IEnumerable<Guid> modelParts, IDictionary<Guid, IBimSolidStorage> storages, out double precision)
        {
            // Precision starts at 1E-6 and can only decrease: parts reporting 1E-4 and 1E-8 leave
            // 1E-8, and a lone part reporting 1E-4 leaves 1E-6.
            precision = 1E-6;
            foreach (var modelPartId in modelParts)
            {
                var storage = _bimSolidStorageFactory.GetBimSolidStorage(modelPartId);
                if (storage.IsBroken)
                {
                    throw new Exception("Unable to detect collisions due to incompatible model geometry representation created in the previous version of the Pilot-BIM-Server (23.38 or lower), model full rebuild is required.");
                }

                storage.SetModelPartId(modelPartId);
                storages[modelPartId] = storage;
                precision = Math.Min(precision, storage.GetPrecision());
            }
        }

        /// <summary>
        /// Builds one record per matched node of the given readers. A node stored as several
        /// geometry entries gets every entry appended to TessellationIds and a bounding box that is
        /// the union of the entries' transformed boxes.
        /// </summary>
        private Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem> GetDimensions(IEnumerable<IBimSolidStorage> readers,
            Dictionary<Guid, HashSet<IfcNodeId>> searchResult)
        {
            var result = new Dictionary<IfcNodeId, IfcDimensionsSolidStorageItem>();
            foreach (var reader in readers)
            {
                var modelPartId = reader.GetModelPartId();
                // The part placement is applied after each item's own transformation, which puts
                // boxes from different model parts into shared coordinates.
                var modelPartMatrix = BimCollissionDetectorUtils.TArrayTransformMatrix(reader.GetModelPartPlacement().MeshPlacement);

                // A reader whose part has no search results adds nothing.
                if (searchResult.ContainsKey(modelPartId))
                {
                    var modelSearchResult = searchResult[modelPartId];
                    var geomProperties = reader.GetSolidNodes();
                    foreach (var item in geomProperties)
                    {
                        var type = (IfcType) item.NodeType;
                        var ifcNodeId = new IfcNodeId(item.NodeId, modelPartId);
                        if (!searchResult.Any() || modelSearchResult.Contains(ifcNodeId))
                        {
                            if (!IgnoredSpaceTypes.Contains(type) || _params.CheckSpaces)
                            {
                                if (!IgnoredVoidTypes.Contains(type) || _params.CheckVoids)
                                {
                                    // Bounds are local to the item; they are moved by the item
                                    // transform and then by the part placement, giving an
                                    // axis-aligned box in shared space.
                                    var dimensions = XbimRect3D.FromArray(item.Bounds);
                                    var transform = XbimMatrix3D.FromArray(item.Transformation);
                                    dimensions = XbimRect3D.TransformBy(dimensions, transform);
                                    dimensions = XbimRect3D.TransformBy(dimensions, modelPartMatrix);

                                    if (result.TryGetValue(ifcNodeId, out var value))
                                    {
                                        // Each entry keeps its own transform and mesh flag so its
                                        // geometry can later be placed and processed separately.
                                        value.TessellationIds.Add((item.TessellationId, transform, item.IsMesh));
                                        // Union is applied to a local copy that is written back to
                                        // Dimensions, so the enlarged box is what the record
                                        // stores.
                                        var xBimRect3D = value.Dimensions;
                                        xBimRect3D.Union(dimensions);
                                        value.Dimensions = xBimRect3D;
                                    }
                                    else
                                    {
                                        var tessellationData = new IfcDimensionsSolidStorageItem{
                                        NodeId = ifcNodeId,
                                        Type = item.NodeType,
                                        Dimensions = dimensions,
                                        SolidStorage = reader
                                        };
                                        tessellationData.TessellationIds.Add((item.TessellationId, transform, item.IsMesh));
                                        result[ifcNodeId] = tessellationData;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Mesh pairs that pass the scene check always count as collisions. They are reported with
        /// no intersection mesh, an empty placement, volume -1 and weak false, and may first be
        /// written to files when the debug setting is on.
        /// </summary>
        private bool ProcessMeshesCollision(CandidateGeometry first, CandidateGeometry second, ICollisionDetectionContext context)
        {
            BimCollissionDetectorUtils.SaveMeshCollisionToFile(first, second, context.ServiceSettings.DebugSaveCollisionDetectorToFiles);
            context.ReportNewCollision(first.Item.NodeId, first.Item.Type, second.Item.NodeId, second.Item.Type, null,
                ModelPartPlacement.EmptyModelPartPlacement().MeshPlacement, -1, false);
            return true;
        }

        /// <summary>
        /// Intersects the two solids and reports the result. Ok, internal warning and inconsistent
        /// input pass silently, and non-intersection is also silent. Any other code raises a
        /// warning, but processing still goes on. A usable result solid is measured and reported,
        /// and returns true only when it is not weak.
        /// </summary>
        private bool ProcessSolidsCollision(CandidateGeometry first, CandidateGeometry second, BimTessellationCreator tessellationCreator, ICollisionDetectionContext context)
        {
            var isComplex = IsComplexSolid(first.Solid, second.Solid);

            // The second solid goes in first; BoolOperationOnSolid tries both orders anyway.
            var resultSolid = BoolOperationOnSolid(second.Solid, first.Solid, isComplex, out var resultCode);
            switch (resultCode)
            {
                case MbResultType.rt_Ok:
                case MbResultType.rt_InternalWarning:
                case MbResultType.rt_InconsistentInput:
                    break;
                default:
                    if (resultCode != MbResultType.rt_NonIntersected)
                    {
                        context.ReportWarning($"{resultCode} on finding difference between {first.Item.NodeId.NodeId} and {second.Item.NodeId.NodeId}");
                    }

                    break;
            }

            if (resultSolid != null && !resultSolid.IsNullNative)
            {
                var weak = IsWeak(resultSolid, _params.WeakDistance);
                // The coordinates of resultSolid are reduced before it is tessellated, and the
                // returned center is passed with the mesh when reporting.
                var center = BimCollissionDetectorUtils.ReduceSolidCoodrinates(resultSolid);
                var tessellationParams = new TessellationOptimizationParams();
                var tessellation = tessellationCreator.CreateTessellationFromSolid(resultSolid, tessellationParams, true);
                var mesh = tessellationCreator.CreateModelMesh2(tessellation);
                var volume = Net.mip_solid_area_volume_c.CalculateVolume(resultSolid, 3.14159265358979E-8);
                // An empty tessellation produces no report and the pair is not counted.
                if (mesh.Vertices.Length != 0)
                {
                    context.ReportNewCollision(first.Item.NodeId, first.Item.Type, second.Item.NodeId, second.Item.Type, mesh, center, volume, weak);
                    if (!weak)
                    {
                        BimCollissionDetectorUtils.SaveSolidCollisionToFile(first, second, context.ServiceSettings.DebugSaveCollisionDetectorToFiles);
                        return true;
                    }
                }
            } else if (resultSolid == null && resultCode == MbResultType.rt_Ok)
            {
                BimCollissionDetectorUtils.SaveSolidCollisionToFile(first, second, context.ServiceSettings.DebugSaveCollisionDetectorToFiles);
                context.ReportNewCollision(first.Item.NodeId, first.Item.Type, second.Item.NodeId, second.Item.Type, null,
                    ModelPartPlacement.EmptyModelPartPlacement().MeshPlacement, -1, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skips the computation for complex solids and returns null with rt_Ok. Otherwise it tries
        /// the intersection as (first, second), then as (second, first), and returns
        /// rt_NonIntersected with null when neither order intersects.
        /// </summary>
        private MbSolid BoolOperationOnSolid(MbSolid first, MbSolid second, bool isComplexSolid, out MbResultType resultCode)
        {
            if (isComplexSolid)
            {
                resultCode = MbResultType.rt_Ok;
                return null;
            }
            using (var intersections = new RparrayMbShellsIntersectionData(0, 1))
            {
                if (action_general_c.IsSolidsIntersection(first, new MbMatrix3D(), second,
                    new MbMatrix3D(), false, true, false, intersections))
                {
                    resultCode = MbResultType.rt_Ok;
                    return GetIntersectionSolid(intersections);
                }
                using var reversedIntersections = new RparrayMbShellsIntersectionData(0, 1);
                if (action_general_c.IsSolidsIntersection(second, new MbMatrix3D(), first,
                    new MbMatrix3D(), false, true, false, reversedIntersections))
                {
                    resultCode = MbResultType.rt_Ok;
                    return GetIntersectionSolid(reversedIntersections);
                }

                resultCode = MbResultType.rt_NonIntersected;
                return null;
            }
        }

        /// <summary>
        /// A pair is complex when either solid has at least 1500 faces; for example 1499 and 1500
        /// faces makes the pair complex.
        /// </summary>
        private bool IsComplexSolid(MbSolid first, MbSolid second)
        {
            return first.GetFacesCount() >= 1500 || second.GetFacesCount() >= 1500;
        }

        /// <summary>
        /// Returns the solid of the first entry that is a solid, or null if no entry is. Each entry
        /// is disposed as the loop moves past it.
        /// </summary>
        private MbSolid GetIntersectionSolid(RparrayMbShellsIntersectionData intersections)
        {
            for (var i = 0; i < intersections.Count; i++)
            {
                using var intersection = intersections[i];
                if (intersection.IsSolid())
                {
                    return intersection.SetSolid();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the solid whose bounding box has the shorter diagonal; on equal diagonals the
        /// second solid is returned.
        /// </summary>
        private MbSolid WithMinGabarit(MbSolid first, MbSolid second)
        {
            var cube1 = new MbCube();
            var cube2 = new MbCube();

            first.AddYourGabaritTo(cube1);
            second.AddYourGabaritTo(cube2);

            var bbox1Diag = cube1.GetDiagonal();
            var bbox2Diag = cube2.GetDiagonal();

            return bbox1Diag < bbox2Diag ? first : second;
        }

        /// <summary>
        /// An intersection is weak when any bounding-box extent is at most weakDistance, which is
        /// floored at 0.1. With extents 2.0, 0.05 and 1.0 and weakDistance 0, the limit becomes 0.1
        /// and Y at 0.05 makes the result weak.
        /// </summary>
        private bool IsWeak(MbMesh mesh, double weakDistance)
        {
            var bbox = action_mesh_c.CalculateBoundingBox(mesh);
            weakDistance = Math.Max(0.1, weakDistance);
            var semiDiagonal = bbox.SemiDiagonal();
            // SemiDiagonal holds half extents, so doubling gives the full box size along each
            // axis.
            var diagX = semiDiagonal.GetX() * 2;
            var diagY = semiDiagonal.GetY() * 2;
            var diagZ = semiDiagonal.GetZ() * 2;

            return diagX < weakDistance ||
                   Math.Abs(diagX - weakDistance) < double.Epsilon ||
                   diagY < weakDistance ||
                   Math.Abs(diagY - weakDistance) < double.Epsilon ||
                   diagZ < weakDistance ||
                   Math.Abs(diagZ - weakDistance) < double.Epsilon;
        }

        /// <summary>
        /// Tessellates the solid into a new mesh using step data built from null parameters, then
        /// applies the mesh test above.
        /// </summary>
        private bool IsWeak(MbSolid solid, double weakDistance)
        {
            MbMesh mesh = null;
            MbCreator creator = null;
            mesh = new MbMesh(true, creator);
            solid.CalculateMesh(BimTessellationCreator.TesselParamsToStepData(null), new MbFormNote(), mesh);
            return IsWeak(mesh, weakDistance);
        }

        /// <summary>
        /// No cleanup happens here; storages are released inside DetectCollision when the arguments
        /// request it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
