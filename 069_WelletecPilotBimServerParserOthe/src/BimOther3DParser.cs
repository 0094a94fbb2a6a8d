/*
 * Imports a 3D file through the geometry kernel's converter and flattens its assemblies and
 * instances into leaf items, each carrying an accumulated placement matrix. Each distinct leaf
 * that is a solid or a mesh is stored once: its compressed geometry goes to solid storage, and its
 * tessellation goes to object storage under a new id. Every occurrence of a stored item, including
 * repeats reached through other instances, adds a colour and placement entry to the root container
 * node's MeshesProperties. After all items are processed the container is added to object storage,
 * and it is then indexed for search when an index directory was given.
 */
using Color = System.Drawing.Color;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.Bim.Search.Indexer;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter.Serialization;
using Welletec.Pilot.BimServer.ParserCore;
using K4os.Compression.LZ4;
using log4net;
using Net;
using Xbim.Common.Geometry;

namespace Welletec.Pilot.BimServer.ParserOther3D
{
    public class BimOther3DParser : IBimParser
    {
        public Guid SettingsSourceObjectId { get; set; }

        public ModelPartPlacement MapPlacement { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public MeshSimplificationParams MeshSimplificationParams { get; set; } = new MeshSimplificationParams();

        public BarSimplificationParams BarSimplificationParams { get; set; } = new BarSimplificationParams();

        public OptimizationParams OptimizationParams { get; set; } = new OptimizationParams();

        public TessellationOptimizationParams TessellationOptimizationParams { get; set; } = new TessellationOptimizationParams();

        public string SaveMeshesDirectory { get; set; } = string.Empty;

        /// <summary>
        /// Created by Parse only when an index directory is supplied, and disposed in Parse's
        /// finally block; otherwise it is left as it is.
        /// </summary>
        private IModelPartSearchIndexer _searchIndexer;

        public BimOther3DParser()
        {
            // The engine is started here, before Parse can create or import any kernel model.
            BimEngine.Start();
        }

        /// <summary>
        /// Pairs a kernel item with the matrix accumulated from every enclosing instance; the
        /// one-argument constructor keeps a freshly constructed MbMatrix3D.
        /// </summary>
        public class PlacementItem
        {
            public PlacementItem(MbItem item, MbMatrix3D placement)
            {
                this.Item = item;
                this.Placement = placement;
            }

            public PlacementItem(MbItem item)
            {
                this.Item = item;
            }

            public MbItem Item { get; }

            public MbMatrix3D Placement { get; set; } = new MbMatrix3D();
        }

        public void ParseDelta(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger)
        {
            throw new NotImplementedException();
        }

        public void Parse(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger)
        {
            // Arguments of any other type end the call silently, with nothing stored or indexed.
            if (!(arguments is Other3dModelParsingArguments args))
                return;

            if (!string.IsNullOrEmpty(args.IndexDirectory))
                _searchIndexer = new ModelPartSearchIndexer(args.IndexDirectory, args.ModelPartId);
            IfcNode container = null;
            try
            {
                var bimTessellationCreator = new BimTessellationCreator(0.0001);
                MbModel IModel = new MbModel(MbModelIdentifierMode.NONE);

                // On a failed import the method returns while container is still null, so the
                // finally block skips indexing.
                if (capi_converter_c.ImportFromFile(IModel, args.FilePath, null, null) != Cst_SpaceTransaction.st_Success)
                    return;
                // Sets the precision before any StoreSolid or StoreMesh call below.
                dataProvider.BimSolidStorage.SetPrecision(C3D.C3DConstants.METRIC_PRECISION);

                // The container is the root node: its parent is empty and its guid is the file id,
                // and every tessellation below is added under container.Guid.
                container = new IfcNode
                {
                    ParentGuid = Guid.Empty,
                    Guid = args.FileId,
                    Type = BimOther3DModelNames.GetNameByExt(Path.GetExtension(args.FileName)),
                    RepresentationStatusFlag = IfcRepresentationStatus.NoGeometry,
                    Name = Path.GetFileName(args.FileName),
                    MeshesProperties = new Dictionary<Guid, List<MeshProperties>>()
                };

                List<PlacementItem> decomposedItems = new List<PlacementItem>();
                // Each top-level item starts with a default placement; RecursiveCollectItems
                // appends only leaves, in depth-first order.
                for (ulong i = 0; i < IModel.ItemsCount(); i++)
                {
                    var subItem = IModel.GetItem(i);
                    RecursiveCollectItems(new PlacementItem(subItem), decomposedItems);
                }

                // Integer division: 25 items give 2 and fewer than 10 give 0, which is why the
                // division further down is guarded by tickCount > 0.
                var tickCount = decomposedItems.Count / 10;
                // Maps each leaf item already stored to its id. An item reached through several
                // instances is serialized and tessellated once, and its later occurrences only add
                // properties.
                Dictionary<MbItem, Guid> injectedItems = new Dictionary<MbItem, Guid>();

                foreach (var pItem in decomposedItems)
                {
                    if (!injectedItems.ContainsKey(pItem.Item))
                    {
                        // A fresh id for an item not yet stored; if tessellation returns null the
                        // id is dropped, and the next occurrence of the same item tries again.
                        var id = Guid.NewGuid();

                        // Local function that captures pItem and id; it stores either a serialized
                        // solid or a compressed simple mesh, together with the item's bounding box
                        // and its placement, and returns null for any other item kind without
                        // storing anything.
                        TessellationP CreateTessellation(MbItem item)
                        {
                            MbCube cube = new MbCube();
                            pItem.Item.GetMbSpaceItem().AddYourGabaritTo(cube);

                            MbItem solid;
                            if ((solid = item.AsMbSolid()) != null)
                            {
                                dataProvider.BimSolidStorage.StoreSolid(
                                    args.FileId,
                                    id,
                                    1203,
                                    SerializeC3DItem(pItem.Item),
                                    GetBbox(cube).ToDoublesArray(), GetMatrix(pItem.Placement).ToArray(true));

                                // The stored copy of the solid is the serialized kernel item; the
                                // tessellation returned here becomes the displayable mesh.
                                var tess = bimTessellationCreator.CreateTessellationFromSolid((MbSolid)solid, TessellationOptimizationParams, false);

                                return tess;
                            }

                            if ((solid = item.AsMbMesh()) != null)
                            {
                                // For meshes the stored payload is the simplified mesh data
                                // compressed at LZ4 level L03_HC, not the kernel serialization
                                // used for solids.
                                dataProvider.BimSolidStorage.StoreMesh(args.FileId,
                                    id,
                                    1203,
                                    SimpleBimMeshSerialization.SerializeMeshData(bimTessellationCreator.CreateSimpleMeshFromC3DMesh((MbMesh)solid), LZ4Level.L03_HC),
                                    GetBbox(cube).ToDoublesArray(), GetMatrix(pItem.Placement).ToArray(true));

                                var tess= bimTessellationCreator.CreateTessellationFromMesh((MbMesh)solid, TessellationOptimizationParams);

                                return tess;
                            }

                            return null;

                        }

                        var tessItem = CreateTessellation(pItem.Item);
                        // Only a produced tessellation registers the item, so the colour block
                        // below runs only for items that were actually stored.
                        if (tessItem != null)
                        {

                            injectedItems[pItem.Item] = id;
                            var m = bimTessellationCreator.CreateModelMesh2(tessItem);

                            dataProvider.BimObjectStorage.AddTessellation(id, container.Guid, m);
                        }
                       
                       
                    }

                    // Runs both for the first occurrence and for every repeat of an already stored
                    // item.
                    if (injectedItems.ContainsKey(pItem.Item))
                    {
                        // раскраска элементов, определим цвет для всех объектов в layers 
                        var col = pItem.Item.GetMbAttributeContainer().GetColor();
                        // For solids, the first face's colour overrides the item's own colour,
                        // provided the solid has at least one face.
                        var solid = pItem.Item.AsMbSolid();
                        if (solid != null)
                        {
                            if (solid.GetFacesCount() > 0)
                                col = solid.GetFace(0).GetMbAttributeContainer().GetColor();
                        }

                        // The kernel colour is read with red in the low byte, green next and blue
                        // above: 0x00FF8040 gives r=0x40, g=0x80 and b=0xFF.
                        int r = (int)col & 0xFF;
                        int g = ((int)col >> 8) & 0xFF;
                        int b = ((int)col >> 16) & 0xFF;
                        MeshProperties properties = new MeshProperties();
                        var id = injectedItems[pItem.Item];
                        properties.MeshColor = ToUint(Color.FromArgb(255, r, g, b));
                        // The placement is stored per occurrence, so instances share one mesh id
                        // but each entry has its own matrix.
                        properties.MeshPlacement = BimTessellationCreator.MatrixToArray(pItem.Placement);
                        // A second occurrence of a shared item appends its properties to the list
                        // already stored under the same id.
                        if (container.MeshesProperties.TryGetValue(id, out var existingProperties))
                            existingProperties.Add(properties);
                        else
                            container.MeshesProperties.Add(id, new List<MeshProperties> { properties });
                        if (tickCount > 0)
                        {
                            var val = decomposedItems.Count / tickCount;
                        }
                    }
                }
                // Reached only if no exception was thrown; a failure anywhere above leaves the
                // container out of storage.
                dataProvider.BimObjectStorage.AddObject(container);

            }
            catch (Exception e)
            {
                // Only the message is logged and the exception is not rethrown, so callers see a
                // normal return.
                logger.Error(e.Message);
            }
            finally
            {
                // This runs after a failure too, as long as the container was created; it indexes
                // the container's common properties and then disposes the indexer.
                if (container != null && _searchIndexer != null)
                {
                    _searchIndexer.IndexProperties(container.Guid, new List<ElementPropertySet>
                    {
                        IndexUtils.GetCommonProperties(container, args.ModelPartId, args.ModelPartName)
                    });
                    _searchIndexer.Dispose();
                }
            }
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Serializes a kernel item and compresses it with LZ4 at L06_HC; a reported size of zero
        /// returns an empty array instead.
        /// </summary>
        static byte[] SerializeC3DItem(MbItem solid)
        {
            int length = 0;
            ulong uiArraySize = 0;
            var serialization = capi_serialize_c.Serialize(solid, out length, out uiArraySize);
            if (uiArraySize <= 0)
                return Array.Empty<byte>();

            return LZ4Pickler.Pickle(
                      serialization,
                      LZ4Level.L06_HC);
        }

        /// <summary>
        /// Converts the cube's minimum corner and its three lengths into an XbimRect3D origin and
        /// size.
        /// </summary>
        public static XbimRect3D GetBbox(MbCube cube)
        {
            return new XbimRect3D(cube.GetXMin(), cube.GetYMin(), cube.GetZMin(),
                    cube.GetLengthX(), cube.GetLengthY(), cube.GetLengthZ());
        }

        /// <summary>
        /// Copies the matrix element by element; row 3, columns 0 to 2, become OffsetX to OffsetZ,
        /// so the translation sits in the fourth row.
        /// </summary>
        static public MbMatrix3D GetMatrix(XbimMatrix3D mat)
        {
            MbMatrix3D placement = new MbMatrix3D();
            placement.El(0, 0, mat.M11);
            placement.El(0, 1, mat.M12);
            placement.El(0, 2, mat.M13);
            placement.El(0, 3, mat.M14);

            placement.El(1, 0, mat.M21);
            placement.El(1, 1, mat.M22);
            placement.El(1, 2, mat.M23);
            placement.El(1, 3, mat.M24);

            placement.El(2, 0, mat.M31);
            placement.El(2, 1, mat.M32);
            placement.El(2, 2, mat.M33);
            placement.El(2, 3, mat.M34);

            placement.El(3, 0, mat.OffsetX);
            placement.El(3, 1, mat.OffsetY);
            placement.El(3, 2, mat.OffsetZ);
            placement.El(3, 3, mat.M44);
            return placement;
        }

        /// <summary>
        /// Inverse of the overload above, so a round trip keeps all sixteen elements.
        /// </summary>
        static public XbimMatrix3D GetMatrix(MbMatrix3D mat)
        {
            return new XbimMatrix3D
            {
                M11 = mat.El(0, 0),
                M12 = mat.El(0, 1),
                M13 = mat.El(0, 2),
                M14 = mat.El(0, 3),

                M21 = mat.El(1, 0),
                M22 = mat.El(1, 1),
                M23 = mat.El(1, 2),
                M24 = mat.El(1, 3),

                M31 = mat.El(2, 0),
                M32 = mat.El(2, 1),
                M33 = mat.El(2, 2),
                M34 = mat.El(2, 3),

                OffsetX = mat.El(3, 0),
                OffsetY = mat.El(3, 1),
                OffsetZ = mat.El(3, 2),
                M44 = mat.El(3, 3)
            };
        }

        /// <summary>
        /// Packs the colour as R in the high byte, then G and B, with A lowest: A=255, R=0x40,
        /// G=0x80, B=0xFF gives 0x4080FFFF.
        /// </summary>
        public static uint ToUint(Color c)
        {
            return (uint)((uint)c.A | (uint)c.B << 8 | (uint)c.G << 16 | (uint)c.R << 24);
        }


        /// <summary>
        /// Depth-first walk: assemblies pass their own placement unchanged to their children,
        /// instances combine their local placement with the inherited one, and any other item is
        /// appended as a leaf.
        /// </summary>
        private void RecursiveCollectItems(PlacementItem ipItem, List<PlacementItem> oItems)
        {
            MbeSpaceType type = ipItem.Item.Type();
            switch (type)
            {
                case MbeSpaceType.c3d_assembly:
                    {

                        // The wrapper is created over the existing native item and is disposed
                        // when the using block ends, after all children have been collected.
                        using (MbAssembly itemAssembly = MbAssembly.CreateByNative(ipItem.Item.Downcast(CstTypes.assembly_type), ipItem.Item, false))
                        {
                            for (ulong i = 0; i < itemAssembly.ItemsCount(); i++)
                            {
                                var item = itemAssembly.GetItem(i);
                                RecursiveCollectItems(new PlacementItem(item, ipItem.Placement), oItems);
                            }
                        }
                        break;
                    }

                case MbeSpaceType.c3d_instance:
                    {
                        using (MbInstance itemInstane = MbInstance.CreateByNative(ipItem.Item.Downcast(CstTypes.instance_type), ipItem.Item, false))
                        {
                            // The item returned by SetItem becomes the child, and it gets the
                            // combined matrix instead of the default one.
                            PlacementItem ipItemNew = new PlacementItem(itemInstane.SetItem());

                            MbPlacement3D placements = itemInstane.GetPlacement();
                            MbMatrix3D placementMatrix = new MbMatrix3D();
                            placements.GetMatrixFrom(placementMatrix);
                            // The local placement matrix is multiplied by the inherited one, so
                            // nested instances accumulate from the innermost placement outward.
                            placementMatrix.Multiply(ipItem.Placement);
                            ipItemNew.Placement = placementMatrix;

                            RecursiveCollectItems(ipItemNew, oItems);
                        }
                        break;
                    }


                default:
                    {
                        // Leaves include item kinds that are neither solids nor meshes; Parse
                        // later skips those, because CreateTessellation returns null for them.
                        oItems.Add(ipItem);
                        break;
                    }
            }
        }
    }
}
