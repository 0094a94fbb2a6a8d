/*
 * Turns IFC representation items into stored geometry by one of three routes. Thin bars become
 * curve tessellations. Triangulated face sets and large faceted shells go straight to triangle
 * meshes through BimTessellator and ProcessMeshes. Every other item becomes a C3D solid in
 * ConvIfcGeometryRepresentation: void features are subtracted, the solid is shifted by the mesh
 * compensation, then serialized into the solid storage and tessellated, and ProcessSolids writes
 * the tessellation to the object storage. CreateRepresentationGeomertry picks the route by item
 * type and face count. All routes read scale and precision from the BimContext and apply the same
 * scaled transform to what they store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.Bim.ParserIfc;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using Welletec.Pilot.BimServer.CollisionDetector;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter.Serialization;
using BimContext = Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext.BimParsingContext;
using Net;
using K4os.Compression.LZ4;
using Xbim.Common.Geometry;
using Xbim.Ifc4.Interfaces;
using Xbim.Tessellator;
using BimTessellator = Welletec.Pilot.Bim.ParserCore.BimTessellator;

namespace Welletec.Pilot.Bim.ParserIfc
{
    /// <summary>
    /// Stateless; every piece of shared state (context caches, mesh compensation, storages, result
    /// cache) comes in through parameters, so calls for different items differ only by what those
    /// objects hold.
    /// </summary>
    public static class BimGeometryCreator
    {
        private static Tuple<TessellationP, BimGeometryResultInstance> GetCurveTessellations(IIfcRepresentationItem item, BimContext context, BimTessellationCreator tessellationCreator, TessellationOptimizationParams tessellationOptimizationParams, IMeshGuidGenerator meshGuidGenerator)
        {
            var tessellation = new TessellationP(context.GetPrecision());
            var curve = IfcCurve3DConverter.ConvertSweptCurve(item);
            if (curve != null)
            {
                tessellation = tessellationCreator.CreateTessellationFromCurve(curve, tessellationOptimizationParams);
            }
            var mbGabarit = new MbCube();
            curve?.AddYourGabaritTo(mbGabarit);
            var bbox = IfcGeometryPrimitivesConverter.GetBbox(mbGabarit);

            var meshResult = new BimGeometryResultInstance();
            // The id is always drawn from the generator here, even when the tessellation is empty.
            meshResult.TessellationId = meshGuidGenerator.GetGuid();
            meshResult.Bounds = bbox;
            return new Tuple<TessellationP, BimGeometryResultInstance>(tessellation, meshResult);
        }

        /// <summary>
        /// Solid route for one item. It converts the item to a C3D solid, subtracts overlapping
        /// features, applies the coordinate compensation, and stores the serialized solid. It then
        /// returns the tessellation with a result carrying its id and bounds. It returns null both
        /// when conversion yields no solid (status stays SUCCESS) and when an exception is caught
        /// (status SOLID_CREATION_ERROR), so callers must check for null before reading the status.
        /// </summary>
        private static Tuple<TessellationP, BimGeometryResultInstance> ConvIfcGeometryRepresentation(
            IIfcRepresentationItem representation,
            XbimMatrix3D representationTransform,
            MeshCompensationData meshCompensation,
            Guid nodeId,
            IfcType productType,
            BimContext context,
            ILog logger,
            BimTessellationCreator tessellationCreator,
            TessellationOptimizationParams tessellationOptimizationParams,
            IBimSolidStorage solidStorage,
            ICollection<Enum> creationErrorDetails,
            out IfcRepresentationStatus solidStatus,
            IMeshGuidGenerator meshGuidGenerator,
            List<BimSolidInfo> features = null)
        {
            XbimRect3D? bBox = new XbimRect3D();
            solidStatus = IfcRepresentationStatus.SUCCESS;
            try
            {
                var geomRepContext = GetGeometricRepresentationContext(representation, context);
                // A null geometric context, from an unmapped item, is passed through unchanged to
                // the converter.
                var s = IfcSolidConverter.convSolid(representation, context, geomRepContext, logger, creationErrorDetails);

                if (s == null) return null;

                var mbGabarit = new MbCube();
                s.AddYourGabaritTo(mbGabarit);

                // This first box is in the item's own coordinates and is used for the feature
                // overlap test and the compensation decision below.
                bBox = IfcGeometryPrimitivesConverter.GetBbox(mbGabarit);


                // Features are solids (openings or voids) built by CreateSolidInfo. Their boxes
                // are local, so both sides are moved to placed coordinates with their own
                // transforms before comparing, and only features whose boxes intersect this item
                // are subtracted.
                if (features != null && features.Any())
                {
                    var curBbox = XbimRect3D.TransformBy(bBox.Value, representationTransform);
                    var ovList = new List<BimSolidInfo>();
                    foreach (var feature in features)
                    {
                        var ovBbox = XbimRect3D.TransformBy(feature.BBox, feature.Transformation);

                        if (curBbox.IsBBoxInsersects(ovBbox))
                        {
                            ovList.Add(feature);
                        }
                    }

                    if (ovList.Count > 0)
                    {
                        var bimSolidInfo = new BimSolidInfo(s, bBox.Value, representationTransform);
                        var segment = C3DHelpers.GetPrecisionForGeometricItem(representation, geomRepContext);
                        // Subtraction uses a precision derived from the item and its geometric
                        // context. A null result fails the whole representation rather than
                        // falling back to the uncut solid.
                        s = IfcSolidsSubstraction.SubtractVoidsOpenings(bimSolidInfo, representation.EntityLabel,
                            ovList, segment, logger, creationErrorDetails);
                        if (s == null) return null;
                    }
                }


                // The same scale factor is used for the compensation threshold and for the stored
                // transform, so both work in scaled model units.
                double scale = context.GetScaleFactor();

                //Ковекторы могут перелететь за границы дабл при включении компенсации (искажение координат вершин)
                if (meshCompensation.IsEmpty)
                {
                    var bBoxV = bBox.Value;
                    XbimPoint3D loc = bBoxV.Location;
                    if (loc.X * scale > 2000000 ||
                        loc.Y * scale > 2000000 ||
                        loc.Z * scale > 2000000)
                    {
                        meshCompensation.IsEmpty = false;
                        meshCompensation.MeshVertexCompensation = new XbimVector3D(-loc.X, -loc.Y, -loc.Z);
                    }
                }

                // The solid is moved by whatever vector the compensation holds, and the box is
                // recomputed afterwards so the stored bounds describe the moved geometry, not the
                // original.
                s.Move(new MbVector3D(meshCompensation.MeshVertexCompensation.X, meshCompensation.MeshVertexCompensation.Y, meshCompensation.MeshVertexCompensation.Z));

                mbGabarit = new MbCube();
                s.AddYourGabaritTo(mbGabarit);

                bBox = IfcGeometryPrimitivesConverter.GetBbox(mbGabarit);

                // The copy keeps the caller's matrix unchanged. The offsets are multiplied by the
                // scale before the matrix itself is scaled. Example: OffsetX 12 with scale 0.001
                // becomes 0.012. The compensation's instance offset is then composed with it, so
                // the stored placement accounts for the moved vertices.
                XbimMatrix3D totTransform = XbimMatrix3D.Copy(representationTransform);
                totTransform.OffsetX *= scale;
                totTransform.OffsetY *= scale;
                totTransform.OffsetZ *= scale;
                totTransform.Scale(scale);
                XbimMatrix3D componentTransform = meshCompensation.GetAdditionalMeshInstanceOffset() * totTransform;

                // Solids with faces get an id from the shared generator; faceless ones get a
                // random Guid instead.
                Guid fguid = s.GetFacesCount() > 0 ? meshGuidGenerator.GetGuid() : Guid.NewGuid();

                // The solid must be serialized and stored before tessellation and Dispose, because
                // it cannot be used after Dispose.
                solidStorage.StoreSolid(nodeId, fguid, (int)productType, SerializeC3DSolid(s), bBox.Value.ToDoublesArray(), componentTransform.ToArray(true));

                // Edge simplification in the tessellation is enabled only for item types that
                // BimTessellationCreator reports as suitable.
                var tessellation = tessellationCreator.CreateTessellationFromSolid(s, tessellationOptimizationParams, BimTessellationCreator.IsIfcTypeSutableForEdgeSimplification(representation));
                s.Dispose();

                return new Tuple<TessellationP, BimGeometryResultInstance>(tessellation, new BimGeometryResultInstance().WithTessellationId(fguid).WithBounds(bBox.Value));
            }
            catch (Exception ex)
            {
                solidStatus = IfcRepresentationStatus.SOLID_CREATION_ERROR;
                logger.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up the item's geometric context label in the context's map and resolves it in the
        /// item's own model. Returns null when the item has no mapping or the instance is not a
        /// geometric representation context.
        /// </summary>
        private static IIfcGeometricRepresentationContext GetGeometricRepresentationContext(
            IIfcRepresentationItem representationItem, BimContext context)
        {
            int contextLabel;
            if (!context.GeometricItemToGeometricContextMap.TryGetValue(representationItem.EntityLabel, out contextLabel))
            {
                return null;
            }
            return representationItem.Model.Instances[contextLabel] as IIfcGeometricRepresentationContext;
        }

        /// <summary>
        /// Serializes the solid through the native C3D API and compresses the bytes with LZ4 at
        /// level L03_HC. A zero result count gives an empty array, which is what gets stored for
        /// that solid.
        /// </summary>
        private static byte[] SerializeC3DSolid(MbSolid solid)
        {
            int buff_len = 0;
            ulong result = 0;
            var res = capi_serialize_c.Serialize(solid.GetMbItem(), out buff_len, out result);
            return result > 0 ? LZ4Pickler.Pickle(res, LZ4Level.L03_HC) : Array.Empty<byte>();
        }

        /// <summary>
        /// Builds an MbMesh with no shared vertices: each triangle appends its three points to the
        /// grid and refers to them by consecutive indices. Example: the second triangle adds points
        /// 3, 4, 5 and the triangle (3, 4, 5), so a mesh with n triangles holds 3n points.
        /// </summary>
        private static MbMesh GetMeshFromTriangulation(BimTriangulatedMesh triangulation)
        {
            MbCreator creator = null;
            MbMesh mbmesh = new MbMesh(true, creator);
            int vert_count = 0;
            MbFloatGrid grid = new MbFloatGrid();
            foreach (KeyValuePair<int, List<BimTriangleEdge[]>> keyValue in triangulation.Faces)
            {
                foreach (var edge in keyValue.Value)
                {
                    // Each triangle is stored as three edges, and the end vertex of each edge
                    // gives one corner, in edge order.
                    int p1 = edge[0].EndVertexIndex, p2 = edge[1].EndVertexIndex, p3 = edge[2].EndVertexIndex;
                    Vec3 p = triangulation._vertices[p1].Position;
                    grid.AddPoint(new MbFloatPoint3D(p.X, p.Y, p.Z));
                    p = triangulation._vertices[p2].Position;
                    grid.AddPoint(new MbFloatPoint3D(p.X, p.Y, p.Z));
                    p = triangulation._vertices[p3].Position;
                    grid.AddPoint(new MbFloatPoint3D(p.X, p.Y, p.Z));
                    grid.GetMbGrid().AddTriangle((uint)vert_count, (uint)(vert_count + 1), (uint)(vert_count + 2), true);
                    vert_count += 3;
                }
            }
            mbmesh.AddGrid(grid.GetMbGrid());

            return mbmesh;
        }

        /// <summary>
        /// Produces an indexed mesh as a flat xyz array plus a triangle index array. Corners that
        /// compare equal within the context precision are merged into one vertex, so shared corners
        /// are stored once, unlike in GetMeshFromTriangulation.
        /// </summary>
        private static SimpleBimMesh GetSimpleMeshFromTriangulation(BimTriangulatedMesh mesh, BimContext context)
        {
            // The comparer uses the context precision, so points closer than that tolerance become
            // the same cache key and share an index.
            Dictionary<Vec3, uint> cache = new Dictionary<Vec3, uint>(new BimVec3EqualityComparer(context.GetPrecision()));
            var vertList = new List<double>();
            var triList = new List<uint>();
            foreach (KeyValuePair<int, List<BimTriangleEdge[]>> keyValue in mesh.Faces)
            {
                foreach (var edge in keyValue.Value)
                {
                    int p1 = edge[0].EndVertexIndex, p2 = edge[1].EndVertexIndex, p3 = edge[2].EndVertexIndex;
                    Vec3 p1Vec = mesh._vertices[p1].Position;
                    Vec3 p2Vec = mesh._vertices[p2].Position;
                    Vec3 p3Vec = mesh._vertices[p3].Position;


                    uint i1 = CalculateNextIndex(p1Vec, vertList, cache);
                    uint i2 = CalculateNextIndex(p2Vec, vertList, cache);
                    uint i3 = CalculateNextIndex(p3Vec, vertList, cache);

                    triList.Add(i1);
                    triList.Add(i2);
                    triList.Add(i3);
                }
            }
            return new SimpleBimMesh(vertList.ToArray(), triList.ToArray());
        }

        /// <summary>
        /// Returns the index of a point, adding it if it is new. The index is the count of stored
        /// points, so it stays valid only if vertList and cache are filled together. Example:
        /// vertList holds 6 doubles, so a new point gets index 2 and its X, Y, Z follow; a later
        /// point equal within the comparer's tolerance returns 2 without adding anything.
        /// </summary>
        public static uint CalculateNextIndex(Vec3 point, List<double> vertList, Dictionary<Vec3, uint> cache)
        {
            if (cache.TryGetValue(point, out uint cached))
            {
                return cached;
            }
            uint v = (uint)(vertList.Count / 3);
            cache[point] = v;
            vertList.Add(point.X);
            vertList.Add(point.Y);
            vertList.Add(point.Z);
            return v;
        }

        /// <summary>
        /// Mesh route. Each triangulated mesh becomes a model mesh in the object storage and, when
        /// it has vertices, a compressed indexed mesh with bounds and scaled transform in the solid
        /// storage. An empty list returns TESSELATING_ERROR at once; otherwise the result is
        /// SUCCESS.
        /// </summary>
        private static IfcRepresentationStatus ProcessMeshes(List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>> meshes,
            Guid resNodeId, DateTime revision, IfcType productType,
            BimContext context, XbimMatrix3D represTransform,
            MeshCompensationData meshCompensation, IBimObjectStorage storage, IBimSolidStorage solidStorage,
            BimTessellationCreator tessellationCreator, TessellationOptimizationParams tessellationOptimizationParams)
        {
            if (!meshes.Any())
                return IfcRepresentationStatus.TESSELATING_ERROR;

            double scale = context.GetScaleFactor();
            foreach (var mb in meshes)
            {
                var m = mb.Item1;
                // Both conversions read the triangulated mesh, so they must run before it is
                // disposed on the next lines.
                TessellationP tessel = tessellationCreator.ConvertBimMeshToTessellationP(m, tessellationOptimizationParams);
                var simple = GetSimpleMeshFromTriangulation(m, context);
                m.Dispose();

                var modelMesh = tessellationCreator.CreateModelMesh2(tessel);
                storage.AddTessellation(mb.Item2.TessellationId, resNodeId, modelMesh);

                // Same scaled transform with compensation as the solid route, so meshes and solids
                // stored for one product line up.
                XbimMatrix3D totTransform = XbimMatrix3D.Copy(represTransform);
                totTransform.OffsetX *= scale;
                totTransform.OffsetY *= scale;
                totTransform.OffsetZ *= scale;
                totTransform.Scale(scale);
                XbimMatrix3D componentTransform = meshCompensation.GetAdditionalMeshInstanceOffset() * totTransform;
                // Meshes whose model mesh has no vertices are not written to the solid storage,
                // but their tessellation is still stored above and the id is still registered in
                // the mesh cache below.
                if (modelMesh.Vertices != null && modelMesh.Vertices.Length > 0)
                {
                    solidStorage.StoreMesh(resNodeId, mb.Item2.TessellationId, (int)productType,
                       SimpleBimMeshSerialization.SerializeMeshData(simple, LZ4Level.L03_HC), mb.Item2.Bounds.ToDoublesArray(), componentTransform.ToArray(true));
                }
                context.MeshCache.Add(mb.Item2.TessellationId);
            }
            return IfcRepresentationStatus.SUCCESS;
        }

        /// <summary>
        /// Stores the solid's tessellation as a model mesh under its id, but only when it has face
        /// vertices; a null result or a tessellation without faces stores nothing.
        /// </summary>
        private static void ProcessSolids(Tuple<TessellationP, BimGeometryResultInstance> res, Guid resNodeId, DateTime revision,
            IBimObjectStorage storage, BimTessellationCreator tessellationCreator, BimGeometryResult result)
        {
            if (res != null && res.Item1._faceVertices2.Any())
            {
                var modelMesh = tessellationCreator.CreateModelMesh2(res.Item1);
                storage.AddTessellation(res.Item2.TessellationId, resNodeId, modelMesh);
            }
            else
            {
                result.Status = IfcRepresentationStatus.SOLID_CREATION_ERROR;
            }
            result.Status = IfcRepresentationStatus.SUCCESS;
        }


        /// <summary>
        /// Builds a feature solid for later subtraction and caches it in the context by featureId,
        /// so a feature shared by several items is converted once. A failed conversion returns null
        /// and is not cached, so it is tried again on the next call. The box is local and the
        /// transform is kept beside it for the overlap test.
        /// </summary>
        public static BimSolidInfo CreateSolidInfo(int featureId, IIfcRepresentationItem geom, XbimMatrix3D transform, BimContext context, ILog logger)
        {
            var s = context.TryGetCache(featureId);
            if (s == null)
            {
                // Error details collected here are not passed back; only the null return signals
                // failure.
                var creationErrorDetails = new HashSet<Enum>();
                var geomRepContext = GetGeometricRepresentationContext(geom, context);
                s = IfcSolidConverter.convSolid(geom, context, geomRepContext, logger, creationErrorDetails);
                if (s == null)
                    return null;

                context.AddCache(featureId, s);
            }

            var mbGabarit = new MbCube();
            s.AddYourGabaritTo(mbGabarit);

            var bBox = IfcGeometryPrimitivesConverter.GetBbox(mbGabarit);

            return new BimSolidInfo(s, bBox, transform);
        }

        /// <summary>
        /// Entry point for one representation item: it picks the bar, mesh or solid route and
        /// returns a result with status, error details and the tessellation instances produced.
        /// </summary>
        public static BimGeometryResult CreateRepresentationGeomertry(IIfcRepresentationItem geom,
            XbimMatrix3D repTransform, MeshCompensationData meshCompensation, Guid resNodeId,
            IfcType productType, DateTime revision, IBimObjectStorage storage, IBimSolidStorage solidStorage,
            BimContext context, BimProgress progress, BarSimplificationParams barSimplificationParams,
            BimTessellationCreator tessellationCreator, TessellationOptimizationParams tessellationOptimizationParams,
            IGeometryResultCache geometryResultCache, ILog logger, IMeshGuidGenerator meshGuidGenerator, List<BimSolidInfo> features = null)
        {
            var result = new BimGeometryResult();

            // Bar simplification needs all three: the option is enabled, the product type is
            // listed, and the swept diameter is strictly between 0 and the limit. Example: with
            // Diameter 0.05, a bar of 0.02 takes the curve route, while 0 or 0.06 falls through to
            // the type switch below.
            if (barSimplificationParams.Enabled && barSimplificationParams.IfcClasses.Any(x => x == productType))
            {
                var dia = geom.GetSweptSolidDiameter();
                if (dia < barSimplificationParams.Diameter && dia > 0)
                {
                    var tessellationResult = GetCurveTessellations(geom, context, tessellationCreator, tessellationOptimizationParams, meshGuidGenerator);
                    ProcessSolids(tessellationResult, resNodeId, revision, storage, tessellationCreator, result);
                    return result.WithStatus(IfcRepresentationStatus.SUCCESS)
                        .WithTessellations(new List<BimGeometryResultInstance> { tessellationResult.Item2 });
                }
            }

            var creationErrorDetails = new HashSet<Enum>();
            switch (geom)
            {
                // Triangulated face sets always take the mesh route. Features cannot be cut from a
                // mesh, so they are only logged and ignored, and the item's indexed colour map is
                // passed along when one is found.
                case IIfcTriangulatedFaceSet tr:
                    {
                        {
                            if (features != null && features.Any())
                            {
                                logger.Error("Trying to create openings for triangulation");
                            }

                            var hasColorMap = context.TessellationToIndexedColourMap.TryGetValue(tr.EntityLabel, out var colorMap);
                            try
                            {
                                var mesh = BimTessellator.Mesh(tr, colorMap, meshCompensation, context.GetScaleFactor(), repTransform, meshGuidGenerator);

                                ProcessMeshes(mesh, resNodeId, revision, productType, context, repTransform, meshCompensation, storage, solidStorage, tessellationCreator, tessellationOptimizationParams);
                                return result.WithStatus(IfcRepresentationStatus.SUCCESS)
                                    .WithTessellations(mesh.Select(x => x.Item2).ToList());
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex.Message);
                                return result.WithStatus(IfcRepresentationStatus.TESSELATING_ERROR);
                            }
                        }
                    }
                // This case applies only when the features list is non-null and empty. With null
                // or non-empty features a faceted brep goes on to the later cases, which take the
                // solid route.
                case IIfcFacetedBrep fb when features != null && !features.Any():
                    {
                        var faceCount = ((IIfcConnectedFaceSet)fb.Outer).CfsFaces.Count;
                        // Above 1600 faces in a faceted outer shell the mesh route is used.
                        // Example: 2000 faces → meshes; 1600 exactly → solid route.
                        if (IfcSolidConverter.IsFacetedShell(fb.Outer) && faceCount > 1600)
                        {
                            try
                            {
                                var mesh = BimTessellator.Mesh(fb, meshCompensation, context.GetScaleFactor(), repTransform, meshGuidGenerator);

                                ProcessMeshes(mesh, resNodeId, revision, productType, context, repTransform, meshCompensation, storage, solidStorage, tessellationCreator, tessellationOptimizationParams);
                                return result.WithStatus(IfcRepresentationStatus.SUCCESS).WithTessellations(
                                    mesh.Select(x => x.Item2).ToList());
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex.Message);
                                return result.WithStatus(IfcRepresentationStatus.TESSELATING_ERROR);
                            }
                        }

                        // The solid route for the brep goes through the result cache with the
                        // outer shell as key, and the factory builds the full result.
                        return geometryResultCache.GetOrCreate((IIfcConnectedFaceSet)fb.Outer, () =>
                        {
                            var r = ConvIfcGeometryRepresentation(geom, repTransform, meshCompensation, resNodeId, productType, context, logger, tessellationCreator, tessellationOptimizationParams, solidStorage, creationErrorDetails, out var preStatus, meshGuidGenerator, features);
                            if (r == null)
                            {
                                return result.WithStatus(IfcRepresentationStatus.SOLID_CREATION_ERROR)
                                    .WithStatusDetails(creationErrorDetails);
                            }

                            ProcessSolids(r, resNodeId, revision, storage, tessellationCreator, result);
                            return result.WithStatus(preStatus)
                                .WithStatusDetails(creationErrorDetails)
                                .WithTessellations(new List<BimGeometryResultInstance> { r.Item2 });
                        });
                    }

                // Connected face sets use the set itself as the cache key. A fresh error set is
                // used inside the factory, so details from other items cannot mix in.
                case IIfcConnectedFaceSet connectedFaceSet:

                    return geometryResultCache.GetOrCreate(connectedFaceSet, () =>
                    {
                        var errorDetails = new HashSet<Enum>();
                        var r = ConvIfcGeometryRepresentation(geom, repTransform, meshCompensation, resNodeId, productType, context, logger, tessellationCreator, tessellationOptimizationParams, solidStorage, errorDetails, out var preStatus, meshGuidGenerator, features);
                        if (r == null)
                        {
                            return result.WithStatus(IfcRepresentationStatus.SOLID_CREATION_ERROR)
                                .WithStatusDetails(errorDetails);
                        }

                        ProcessSolids(r, resNodeId, revision, storage, tessellationCreator, result);

                        return result.WithStatus(preStatus)
                            .WithStatusDetails(errorDetails)
                            .WithTessellations(new List<BimGeometryResultInstance> { r.Item2 });
                    });

                // Polygonal face sets switch to meshes at more than 1500 faces, a different limit
                // from the 1600 used for shells; below it they take the uncached solid route.
                case IIfcPolygonalFaceSet fp:
                    {
                        if (fp.Faces.Count > 1500)
                        {
                            if (features != null && features.Any())
                            {
                                logger.Error("Trying to create openings for triangulation");
                            }

                            try
                            {
                                var mesh = BimTessellator.Mesh(fp, meshCompensation, context.GetScaleFactor(), repTransform, meshGuidGenerator);

                                ProcessMeshes(mesh, resNodeId, revision, productType, context, repTransform, meshCompensation, storage, solidStorage, tessellationCreator, tessellationOptimizationParams);

                                return result.WithStatus(IfcRepresentationStatus.SUCCESS)
                                    .WithTessellations(mesh.Select(x => x.Item2).ToList());

                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex.Message);
                                return result.WithStatus(IfcRepresentationStatus.TESSELATING_ERROR);
                            }
                        }

                        var r = ConvIfcGeometryRepresentation(geom, repTransform, meshCompensation, resNodeId, productType, context, logger, tessellationCreator, tessellationOptimizationParams, solidStorage, creationErrorDetails, out var preStatus, meshGuidGenerator, features);
                        if (r == null)
                        {
                            return result.WithStatus(IfcRepresentationStatus.SOLID_CREATION_ERROR)
                                .WithStatusDetails(creationErrorDetails);
                        }

                        ProcessSolids(r, resNodeId, revision, storage, tessellationCreator, result);

                        return result.WithStatus(preStatus)
                            .WithStatusDetails(creationErrorDetails)
                            .WithTessellations(new List<BimGeometryResultInstance> { r.Item2 });

                    }
                // The mesh route needs every face set to be faceted and more than 1600 faces in
                // total. All stops at the first non-faceted set, but the condition fails anyway in
                // that case, so the partial count does not matter.
                case IIfcFaceBasedSurfaceModel fbs:
                    {
                        var faceCount = 0;
                        if (fbs.FbsmFaces.All(x =>
                        {
                            bool result = IfcSolidConverter.IsFacetedShell(x);
                            faceCount += x.CfsFaces.Count;
                            return result;
                        })
                            && faceCount > 1600)
                        {
                            var cfs = fbs.FbsmFaces.ToList();
                            return CreateMeshesFromFaceSets(cfs);
                        }

                        // Otherwise the solid route runs through the result cache, keyed by the
                        // surface model.
                        return geometryResultCache.GetOrCreate(fbs, () =>
                        {
                        var r = ConvIfcGeometryRepresentation(geom, repTransform, meshCompensation, resNodeId, productType, context, logger, tessellationCreator, tessellationOptimizationParams, solidStorage, creationErrorDetails, out var preStatus, meshGuidGenerator, features);
                        if (r == null)
                        {
                            return result.WithStatus(IfcRepresentationStatus.SOLID_CREATION_ERROR)
                                .WithStatusDetails(creationErrorDetails);
                        }

                        ProcessSolids(r, resNodeId, revision, storage, tessellationCreator, result);

                        return result.WithStatus(preStatus)
                            .WithStatusDetails(creationErrorDetails)
                            .WithTessellations(new List<BimGeometryResultInstance> { r.Item2 });
                        });
                    }
                // Each shell is read as a closed shell or else an open shell and collected for
                // meshing. Example: three faceted shells of 600 faces give 1800 > 1600, so the
                // collected list is meshed together.
                case IIfcShellBasedSurfaceModel sbs:
                    {
                        var faceCount = 0;
                        var connectedFaceSets = new List<IIfcConnectedFaceSet>(sbs.SbsmBoundary.Count);
                        if (sbs.SbsmBoundary.All(ifcShell =>
                        {
                            IIfcConnectedFaceSet connectedFaceSet = (IIfcConnectedFaceSet)(ifcShell as IIfcClosedShell) ?? ifcShell as IIfcOpenShell;
                            connectedFaceSets.Add(connectedFaceSet);
                            bool result = IfcSolidConverter.IsFacetedShell(connectedFaceSet);
                            faceCount += connectedFaceSet.CfsFaces.Count;
                            return result;
                        })
                            && faceCount > 1600)
                        {
                            return CreateMeshesFromFaceSets(connectedFaceSets);
                        }
                        // Below the threshold, or with a non-faceted shell, the model takes the
                        // uncached solid route.
                        var r = ConvIfcGeometryRepresentation(geom, repTransform, meshCompensation, resNodeId, productType, context, logger, tessellationCreator, tessellationOptimizationParams, solidStorage, creationErrorDetails, out var preStatus, meshGuidGenerator, features);
                        if (r == null)
                        {
                            return result.WithStatus(IfcRepresentationStatus.SOLID_CREATION_ERROR)
                                .WithStatusDetails(creationErrorDetails);
                        }

                        ProcessSolids(r, resNodeId, revision, storage, tessellationCreator, result);

                        return result.WithStatus(preStatus)
                            .WithStatusDetails(creationErrorDetails)
                            .WithTessellations(new List<BimGeometryResultInstance> { r.Item2 });
                    }
                // Every other item type goes straight to the solid route with the given features,
                // without the result cache.
                default:
                    {
                        var r = ConvIfcGeometryRepresentation(geom, repTransform, meshCompensation, resNodeId, productType, context, logger, tessellationCreator, tessellationOptimizationParams, solidStorage, creationErrorDetails, out var preStatus, meshGuidGenerator, features);
                        if (r == null)
                        {
                            return result.WithStatus(IfcRepresentationStatus.SOLID_CREATION_ERROR)
                                .WithStatusDetails(creationErrorDetails);
                        }

                        ProcessSolids(r, resNodeId, revision, storage, tessellationCreator, result);

                        return result.WithStatus(preStatus)
                            .WithStatusDetails(creationErrorDetails)
                            .WithTessellations(new List<BimGeometryResultInstance> { r.Item2 });
                    }
            }

            // Shared mesh route for the surface model cases. It meshes all the given face sets in
            // one call, with the same compensation, scale and transform as the other mesh cases.
            // Any exception is logged and turned into TESSELATING_ERROR.
            BimGeometryResult CreateMeshesFromFaceSets(List<IIfcConnectedFaceSet> ifcConnectedFaceSets)
            {
                try
                {
                    var mesh = BimTessellator.Mesh(ifcConnectedFaceSets, meshCompensation, context.GetScaleFactor(), repTransform, meshGuidGenerator);

                    ProcessMeshes(mesh, resNodeId, revision, productType, context, repTransform, meshCompensation, storage, solidStorage, tessellationCreator, tessellationOptimizationParams);
                    return result.WithStatus(IfcRepresentationStatus.SUCCESS)
                        .WithTessellations(mesh.Select(x => x.Item2).ToList());
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                    return result.WithStatus(IfcRepresentationStatus.TESSELATING_ERROR);
                }
            }
        }
    }
}
