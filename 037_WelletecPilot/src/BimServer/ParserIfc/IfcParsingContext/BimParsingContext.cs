/*
 * Builds and holds the per-model state that IFC parsing needs, read from an Xbim IModel:
 * representation contexts, numeric precision, the placement tree, relationship indexes, material
 * and style maps, property maps, and the lists of product labels to create or delete. Initialize
 * fills almost everything in a fixed order, because later passes read maps that earlier ones fill,
 * and every map is keyed by entity labels or GlobalIds of this one model. After initialization,
 * callers query colours, transforms, properties, materials, grid objects and cached feature
 * solids. FindDifference compares this context with one built from an older model, shrinking the
 * create lists and filling the old context's delete list. When a search indexer exists, objects
 * and their ancestor chains are written to it, and Dispose releases the indexer and the cached
 * solids.
 */
using System;
using Math = System.Math;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using NetC3D_PInv;
using Serilog;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc2x3.MaterialPropertyResource;
using Xbim.Ifc2x3.PropertyResource;
using Xbim.Ifc2x3.StructuralAnalysisDomain;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc.Extensions;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.PresentationOrganizationResource;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.SharedBldgElements;
using Xbim.Ifc4.UtilityResource;
using Xbim.Common.Exceptions;
using Xbim.Common.Metadata;
using Xbim.Ifc4.GeometryResource;
using Welletec.Pilot.Bim.Search.SDK;
using DValue = Welletec.Pilot.DataClasses.DValue;
using ElementProperty = Welletec.Pilot.BimUtils.ElementProperty;
using ElementPropertySet = Welletec.Pilot.BimUtils.ElementPropertySet;
using GridAxis = Welletec.Pilot.BimUtils.GridAxis;
using GridObject = Welletec.Pilot.BimUtils.GridObject;
using IfcGuid = Welletec.Pilot.BimUtils.IfcGuid;
using IfcNode = Welletec.Pilot.BimUtils.IfcNode;
using IfcType = Welletec.Pilot.BimUtils.IfcType;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.Bim.ParserIfc.IfcAttributes;
using Welletec.Pilot.Bim.ParserIfc.IfcParsingContext;
using Welletec.Pilot.Bim.ParserIfc.IfcStyling;
using Welletec.Pilot.Bim.Search.Indexer;
using Welletec.Pilot.BimServer.ParserIfc.IfcDiffer;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimUtils;
using Net;
using Xbim.Ifc2x3.DateTimeResource;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext
{
    /// <summary>
    /// Lifecycle: construct, call Initialize and check its result before reading any map,
    /// optionally call FindDifference with an initialized older context, then Dispose. The
    /// dictionaries are keyed by labels that only mean something within Model, so labels taken from
    /// another context must not be used to look up entries here.
    /// </summary>
    public class BimParsingContext : IDisposable
    {
        private bool _disposed;
        private readonly ILog _logger;
        private readonly IfcParsingArguments _parsingArgs;
        /// <summary>
        /// Null unless the constructor was asked to index; every indexing method returns early when
        /// it is null, so indexing is optional.
        /// </summary>
        private IModelPartSearchIndexer _searchIndexer;
        /// <summary>
        /// Maps each geometric representation item label to the label of the geometric context its
        /// representation belongs to. GetProductShapeIds and ProcessMappedItem fill it, only for
        /// items whose representation has a geometric context.
        /// </summary>
        readonly Dictionary<int, int> _geometricItemToGeometricContextMap = new Dictionary<int, int>();

        /// <summary>
        /// Maps opening labels to a message when a void relation has no host element;
        /// BuildFillVoidsIndex fills it, and a later write for the same opening replaces the
        /// message.
        /// </summary>
        internal readonly Dictionary<int, string> ProductIdsAndParseErrors = new Dictionary<int, string>();

        /// <summary>
        /// Virtual parent for products that have no entry in the hierarchy. It is built in
        /// Initialize once Project is known, because its parent is the project GUID.
        /// </summary>
        private IfcNode _othersNode;
        private Guid _othersGuid = new Guid("8fc6efd6-c79e-40bb-850b-511a5c326628");
        /// <summary>
        /// Counts products without a known parent; GetProductShapeIds increments it and
        /// ShouldWriteOthers reports whether it is above zero.
        /// </summary>
        private int _nodeWithoutParents;

        /// <summary>
        /// Returns the geometric contexts that representations must belong to, through a chain of
        /// narrowing steps and fallbacks. It first takes every subcontext and its distinct parents
        /// and keeps those whose ContextType is contextType or "design", ignoring case. The
        /// identifier filter is applied only if it leaves something. If nothing is left, it retries
        /// with every geometric context of type design or model, then with every geometric context
        /// at all, and logs which fallback it used. An empty result comes back as an empty
        /// collection, which IsInContext treats as accepting every representation.
        /// </summary>
        public static IfcRepresentationContextCollection InitContext(IModel model,
            string contextType = "model", string requiredContextIdentifier = null)
        {
            var context = new IfcRepresentationContextCollection();

            // Only subcontexts and their parents are gathered here; a top-level context that no
            // subcontext references is reached only through the fallbacks below.
            var temp = new List<IIfcGeometricRepresentationContext>();
            temp.AddRange(model.Instances.OfType<IIfcGeometricRepresentationSubContext>());
            var parentRepContext =
                temp
                    .OfType<IIfcGeometricRepresentationSubContext>()
                    .Select(x => x.ParentContext)
                    .Distinct()
                    .ToList();
            temp.AddRange(parentRepContext);

            // With the default arguments, a "Model" context and a "Design" context both pass and a
            // "Plan" context is dropped.
            var filtered = temp.Where(c => string.Compare(c.ContextType, contextType, true) == 0
                                           || string.Compare(c.ContextType, "design", true) == 0)
                .ToList();


            if (requiredContextIdentifier != null && filtered.Any())
            {
                // The test asks whether the required identifier contains the context's identifier,
                // not the reverse. With "Body" required, a context identified "body" or "Bo"
                // matches and one identified "BodyFine" does not. If nothing matches, the
                // unnarrowed list is kept.
                var requiredContextMatch = filtered.Where(c =>
                    c.ContextIdentifier != null &&
                    requiredContextIdentifier.ToLower().Contains(c.ContextIdentifier.Value.ToString().ToLower()))
                    .ToList();
                if (requiredContextMatch.Any())
                {
                    filtered = requiredContextMatch;
                }
            }

            // This fallback scans every geometric context in the model, not only subcontexts and
            // their parents.
            if (!filtered.Any())
            {
                //if there is not IFC 2x3 compliant ContextType with RequiredContextIdentifier see if there 
                //are any IFC 2x2 compliant ones of type 'Design' and use that instead
                filtered = model.Instances.OfType<IIfcGeometricRepresentationContext>()
                    .Where(c => string.Compare(c.ContextType, "design", true) == 0
                                || string.Compare(c.ContextType, "model", true) == 0).ToList();
                if (filtered.Any())
                {
                    LogInfo(typeof(BimParsingContext), "Unable to find any Geometric Representation contexts with Context Type = {0} and Context Identifier = {1}, using Context Type = 'Design' instead. NB This does not comply with IFC 2x3 or greater, the schema is {2}",
                        contextType,
                        requiredContextIdentifier,
                        string.Join(",", model.Header.FileSchema.Schemas));
                }
                else
                {
                    //if there are Ifc 2x3 instances available just take all Contexts available
                    filtered = model.Instances.OfType<IIfcGeometricRepresentationContext>().ToList();
                    if (filtered.Any())
                    {
                        // Builds a space-separated list of the available context types for the
                        // log; "$" replaces a list that is blank because every type is empty.
                        var typesAvailable = filtered.Aggregate("", (current, ctxt) => current + (ctxt.ContextType + " "));
                        if (string.IsNullOrWhiteSpace(typesAvailable))
                        {
                            typesAvailable = "$";
                        }

                        LogInfo(typeof(BimParsingContext), "Unable to find any Geometric Representation contexts with Context Type = {0} and Context Identifier = {1}, using  available Context Types '{2}'. NB This does not comply with IFC 2x2 or greater",
                            contextType,
                            requiredContextIdentifier,
                            typesAvailable.TrimEnd(' '));
                    }
                    else
                    {
                        //if no representations are available that comply to any version don't bother logging
                        LogWarning(typeof(BimParsingContext), "Unable to find any Geometric Representation contexts in this file, it is illegal and does not comply with IFC 2x2 or greater");
                    }
                }
            }

            // Returning the empty collection lets IsInContext accept every representation instead
            // of filtering all geometry out.
            if (!filtered.Any())
            {
                //nothing to actually add contexts
                return context;
            }

            foreach (var c in filtered)
            {
                context.Add(c);
            }

            return context;
        }

        /// <summary>
        /// Formats the message first, then writes it through the static Serilog logger rather than
        /// the log4net instance logger. An IPersistEntity is logged with its label and type;
        /// anything else is logged with its runtime type name only.
        /// </summary>
        private static void LogInfo(object entity, string format, params object[] args)
        {
            var message = string.Format(format, args);

            if (entity is IPersistEntity ent)
            {
                Log.Logger.Information("GeomScene: #{entityLabel}={entityType} [{message}]",
                    ent.EntityLabel,
                    ent.GetType().Name,
                    message);
            }
            else
            {
                Log.Logger.Information("GeomScene: {entityType} [{message}]",
                    entity.GetType().Name,
                    message);
            }
        }

        /// <summary>
        /// Same shape as LogInfo, at warning level.
        /// </summary>
        private static void LogWarning(object entity, string format, params object[] args)
        {
            var message = string.Format(format, args);

            if (entity is IPersistEntity ent)
            {
                Log.Logger.Warning("GeomScene: #{entityLabel}={entityType} [{message}]",
                    ent.EntityLabel,
                    ent.GetType().Name,
                    message);
            }
            else
            {
                Log.Logger.Warning("GeomScene: {entityType} [{message}]",
                    entity.GetType().Name,
                    message);
            }
        }

        /// <summary>
        /// Decides whether a representation passes the context filter that InitContext built.
        /// </summary>
        public static bool IsInContext(IfcRepresentationContextCollection contexts, IIfcRepresentation r)
        {
            // An empty collection means no context could be found, so nothing is filtered out.
            if (!contexts.Any())
                return true;
            // A representation without a context is rejected, with a warning, whenever the
            // collection is non-empty.
            if (r.ContextOfItems == null)
            {
                LogWarning(r, "No Context found for this representation");
                return false;
            }

            // Membership is tested by the context's entity label.
            return contexts.Contains(r.ContextOfItems.EntityLabel);
        }

        internal GeoData GeoData { get; set; } = new GeoData();

        internal VirtualOrigin VirtualOrigin { get; set; } = new VirtualOrigin();

        /// <summary>
        /// Lowest elevation among storeys that directly contain a grid; GetProductShapeIds lowers
        /// it. It stays at double.MaxValue when no storey contains a grid, and BuildGridObject
        /// compares storey elevations against it.
        /// </summary>
        internal double MinElevationWithGrids { get; set; } = double.MaxValue;

        internal bool WriteProject { get; set; } = true;

        internal bool IgnoreEmptyProperties { get; set; } = true;

        internal bool UniteCoplanarFacesInBrepModels { get; set; } = true;

        internal bool UseOptimizedBrepModelBuildingAlgorithm { get; set; } = true;

        /// <summary>
        /// Default tolerance, used only until Initialize replaces it with a value derived from the
        /// model's own precision and units.
        /// </summary>
        internal double PRECISION { get; set; } = 0.000001;

        internal HashSet<int> TasksIds { get; } = new HashSet<int>();

        internal HashSet<int> GridsIds { get; } = new HashSet<int>();

        /// <summary>
        /// Maps child GlobalId to parent GlobalId. The relationship builders fill it, and it is
        /// read for the Others count, parent lookups, diffing and the index. The project itself is
        /// stored with a null parent, and a later relation overwrites an earlier one for the same
        /// child.
        /// </summary>
        internal Dictionary<IfcGloballyUniqueId, IfcGloballyUniqueId> ChildToParentHierarchy { get; } =
            new Dictionary<IfcGloballyUniqueId, IfcGloballyUniqueId>();

        /// <summary>
        /// Maps an object label to the labels of property set definitions attached to it directly
        /// or through its type. Values are hash sets, so a set reached by both routes appears once.
        /// </summary>
        internal Dictionary<int, HashSet<int>> ProductToPropertyMap { get; } = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Maps an opening or projection feature label to the labels of the elements it affects,
        /// including elements aggregated under the host.
        /// </summary>
        internal Dictionary<int, HashSet<int>> OpeningsToElements { get; private set; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> OpeningsAndProjections { get; private set; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> Decomposes { get; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> Coverings { get; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> Connections { get; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> Ports { get; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> ConnectionsWithRealization { get; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> StructuralConnections { get; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, HashSet<int>> ElementsFillRelations { get; } = new Dictionary<int, HashSet<int>>();
        internal Dictionary<int, int> MappedItemToRepresentationMap { get; } = new Dictionary<int, int>();
        /// <summary>
        /// Maps a product label to its body items as (item label, mapped item label) pairs. The
        /// second value is -1 for items that are not reached through a mapped item.
        /// </summary>
        internal Dictionary<int, List<(int itemId, int mappedRepresentationId)>> ProductShapeIdsToRepresentationsMap { get; } = new Dictionary<int, List<(int itemId, int mappedRepresentationId)>>();
        internal Dictionary<IfcGloballyUniqueId, int> ProductGlobalIdToEntityId { get; } = new Dictionary<IfcGloballyUniqueId, int>();

        /// <summary>
        /// Labels of products created without body geometry: products with no representation,
        /// assemblies and sites without a body, and products whose representations are all 2D.
        /// </summary>
        public List<int> StructuredIdsToCreate { get; set; } = new List<int>();

        public List<int> ProductIdsToCreate { get; set; } = new List<int>();

        /// <summary>
        /// Labels to delete; FindDifference fills this on the old context.
        /// </summary>
        public List<int> IdsToDelete { get; set; } = new List<int>();

        /// <summary>
        /// Maps a representation item label to a surface style label, taken from styled items and
        /// from named shape aspects.
        /// </summary>
        internal Dictionary<int, int> SurfaceStyles { get; } = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by (product label, representation item label), for styles that apply to an item
        /// only within one product. It is written from material constituents that have shape
        /// aspects.
        /// </summary>
        internal Dictionary<Tuple<int, int>, int> SurfaceStylesWithContext { get; } = new Dictionary<Tuple<int, int>, int>();

        /// <summary>
        /// Maps a product label to the collection of material labels found through its material
        /// association; a later association replaces an earlier one.
        /// </summary>
        internal Dictionary<int, BimStylesCollection> ProductMaterials { get; } = new Dictionary<int, BimStylesCollection>();
        /// <summary>
        /// Maps a material, layer, profile or constituent label to the label of the presentation
        /// style chosen for it.
        /// </summary>
        internal Dictionary<int, int> MaterialToStyleMap { get; } = new Dictionary<int, int>();
        /// <summary>
        /// Maps a material label to the labels of its material properties, appended across all of
        /// its property groups.
        /// </summary>
        internal Dictionary<int, List<int>> MaterialProperties { get; } = new Dictionary<int, List<int>>();

        /// <summary>
        /// Maps a tessellated item label to the indexed colour map that targets it; when several
        /// maps target one item, the last one enumerated is kept.
        /// </summary>
        internal Dictionary<int, IIfcIndexedColourMap> TessellationToIndexedColourMap { get; } = new Dictionary<int, IIfcIndexedColourMap>();
        /// <summary>
        /// Maps a mapped item label to its computed transformation; it is handed to
        /// BimPlacementTree so each mapping is computed once.
        /// </summary>
        internal Dictionary<int, XbimMatrix3D> TransformationCache { get; } = new Dictionary<int, XbimMatrix3D>();
        /// <summary>
        /// Maps a feature label to a cached solid. TryGetCache evicts an entry once its counter in
        /// OpeningsCounters reaches zero, and Dispose disposes whatever remains.
        /// </summary>
        internal Dictionary<int, MbSolid> FeaturesCache { get; } = new Dictionary<int, MbSolid>();
        /// <summary>
        /// Maps a feature label to the number of element/feature pairs recorded for it in
        /// GetOpeningsAndProjections; this count drives cache lifetime in TryGetCache and AddCache.
        /// </summary>
        internal Dictionary<int, int> OpeningsCounters { get; private set; } = new Dictionary<int, int>();

        internal HashSet<Guid> MeshCache { get; } = new HashSet<Guid>();

        /// <summary>
        /// Only stores its arguments; nothing is read from the model until Initialize runs. When
        /// needToIndex is set, the indexer is created for this model part's index directory.
        /// </summary>
        public BimParsingContext(IModel model, IfcParsingArguments parsingArgs, ILog logger, bool needToIndex = false)
        {
            Model = model;
            Revision = parsingArgs.Revision;
            _parsingArgs = parsingArgs;
            _logger = logger;
            if (needToIndex)
            {
                _searchIndexer = new ModelPartSearchIndexer(_parsingArgs.IndexDirectory, _parsingArgs.ModelPartId);
            }
        }

        public IModel Model { get; set; }

        public IIfcProject Project { get; set; }

        internal IfcRepresentationContextCollection Contexts { get; set; }

        internal BimPlacementTree PlacementTree { get; private set; }

        internal BimTessellationCreator TessellationCreator { get; private set; }

        internal DateTime Revision { get; }

        internal bool FillWindowsByDefault { get; set; }

        internal BimPropertyUnitsContext UnitsContext { get; set; }

        internal BimPropertiesContext PropertiesContext { get; set; }

        internal IReadOnlyDictionary<int, int> GeometricItemToGeometricContextMap => _geometricItemToGeometricContextMap;

        public double GetPrecision()
        {
            return PRECISION;
        }

        /// <summary>
        /// Prepares the context for parsing and reports failure through ex and a false result
        /// rather than by throwing. A missing IfcProject comes back as an InvalidOperationException
        /// and is not logged; any other exception is wrapped in an AggregateException and logged.
        /// The calls run in a fixed order because each pass reads maps filled by the passes before
        /// it.
        /// </summary>
        public bool Initialize(bool adjustWcs, OptimizationParams optimizationParams, out Exception ex)
        {
            ex = null;
            try
            {
                // Contexts must exist before GetProductShapeIds, which filters representations
                // with IsInContext.
                Contexts = InitContext(Model);
                // Divides the model precision by the number of millimetres per model unit.
                // Example: precision 1e-5 in a metre model (factor 1) gives 1e-5 / 1000 = 1e-8; in
                // a millimetre model (factor 0.001) it stays 1e-5.
                PRECISION = Model.ModelFactors.Precision / (Model.ModelFactors.LengthToMetresConversionFactor * 1000);
                TessellationCreator = new BimTessellationCreator(PRECISION);
                IgnoreEmptyProperties = optimizationParams.IgnoreEmptyAttributes;

                FillWindowsByDefault = optimizationParams.FillWindowMaterialByDefault;
                UniteCoplanarFacesInBrepModels = optimizationParams.UniteCoplanarFacesInBrepModels;
                UseOptimizedBrepModelBuildingAlgorithm = optimizationParams.UseOptimizedBrepModelBuildingAlgorithm;

                PlacementTree = new BimPlacementTree(Model, adjustWcs);
                Project = Model.Instances.FirstOrDefault<IIfcProject>();

                if (Project == null)
                {
                    ex = new InvalidOperationException("IfcProject is missing");
                    return false;
                }

                // BuildOthersNode reads Project.GlobalId, so it can only run after the null check
                // above.
                _othersNode = BuildOthersNode();
                // Marks the project as a root: it gets a hierarchy entry with a null parent, which
                // HierarchyIfcGuidsToGuids later leaves out of the index.
                ChildToParentHierarchy[Project.GlobalId] = null;

                UnitsContext = new BimPropertyUnitsContext(Project);
                // PropertiesContext must exist before GetProductShapeIds and IndexIfcObject, both
                // of which call into it.
                PropertiesContext = new BimPropertiesContext(this);

                // Must run before GetRelationships, because BuildFillsElement reads
                // OpeningsToElements.
                GetOpeningsAndProjections();
                // Must run before GetProductShapeIds, which reads ProductToPropertyMap and
                // ChildToParentHierarchy.
                GetRelationships();
                GetTaskIds();
                GetProductMaterialsAndStyles();
                // Must run before GetMaterialTable: this pass uses Dictionary.Add on
                // SurfaceStyles, which would throw on a key that GetMaterialTable had already
                // written.
                GetRepresentationStyles();
                GetMaterialPropertiesMap();
                GetMaterialTable();
                PropertiesContext.FillProjectProperties(Project);
                GetProductShapeIds();
                // Indexes the project itself; products are indexed in the second pass of
                // GetProductShapeIds.
                IndexIfcObject(Project);
                GetIndexedColourMaps();
                // Runs last because it needs the complete hierarchy.
                BuildIndexContext();

                return true;
            }
            catch (Exception e)
            {
                var initializationError = new AggregateException($"Unexpected failure during context initialization", e);
                ex = initializationError;
                _logger.Error(initializationError);
                return false;
            }
        }

        /// <summary>
        /// The Others node carries a fixed GUID, so it has the same identity in every parse. It
        /// sits directly under the project and has no attributes or mesh properties of its own.
        /// </summary>
        private IfcNode BuildOthersNode()
        {
            return new IfcNode
            {
                Guid = _othersGuid,
                Name = "Others",
                Type = "OthersNode",
                ParentGuid = IfcGuid.FromIfcGuid(Project.GlobalId),
                RepresentationTypeEnum = new List<IfcType> { IfcType.IFCTYPEOBJECT },
                MeshesProperties = new Dictionary<Guid, List<MeshProperties>>(),
                Attributes = Array.Empty<ElementPropertySet>()
            };
        }

        /// <summary>
        /// True once GetProductShapeIds has seen at least one product with no parent, so callers
        /// know whether the Others node must be written.
        /// </summary>
        public bool ShouldWriteOthers()
        {
            return _nodeWithoutParents > 0;
        }

        public IfcNode GetOthersNode()
        {
            return _othersNode;
        }

        /// <summary>
        /// Resolves the property set labels recorded for an object; an unknown label gives an empty
        /// list.
        /// </summary>
        public List<IIfcPropertySet> GetProductProperties(int id)
        {
            if (!ProductToPropertyMap.ContainsKey(id))
            {
                return new List<IIfcPropertySet>();
            }
            // Labels that do not resolve to an IIfcPropertySet, such as other property set
            // definitions, appear as null elements in the returned list.
            return ProductToPropertyMap[id].Select(x => Model.Instances[x] as IIfcPropertySet).ToList();
        }

        /// <summary>
        /// Millimetres per model unit: 1 for a millimetre model (factor 0.001) and 1000 for a metre
        /// model.
        /// </summary>
        public double GetScaleFactor()
        {
            return Model.ModelFactors.LengthToMetresConversionFactor * 1000;
        }

        /// <summary>
        /// Converts a grid's U, V and W axes into flat float arrays. It returns null for a grid
        /// that is not in any spatial structure, or that sits on a storey whose elevation differs
        /// from MinElevationWithGrids. Example: grids on storeys at 0.0 and 3.0 give
        /// MinElevationWithGrids 0.0, so the grid on the 3.0 storey returns null; a grid contained
        /// only in a building, not a storey, is kept. GetProductShapeIds must have run first.
        /// </summary>
        public GridObject BuildGridObject(IIfcGrid grid, ILog logger)
        {
            if (grid?.ContainedInStructure == null)
            {
                return null;
            }

            //skip grid not from 0 level
            if (grid.ContainedInStructure
                    .Select(x => x.RelatingStructure)
                    .FirstOrDefault(x => x is IIfcBuildingStorey) is IIfcBuildingStorey bs)
            {
                if (bs.Elevation.HasValue)
                {
                    // double.Epsilon is the smallest positive double, so this is in effect an
                    // exact equality test; a storey without an elevation skips the test.
                    if (Math.Abs(bs.Elevation.Value - MinElevationWithGrids) > double.Epsilon)
                    {
                        return null;
                    }
                }
            }

            var gridObject = new GridObject();
            gridObject.GridAxes = new List<GridAxis>();

            var axisCollection = new List<IIfcGridAxis>();

            axisCollection.AddRange(grid.UAxes.Where(x => x != null));
            axisCollection.AddRange(grid.VAxes.Where(x => x != null));
            axisCollection.AddRange(grid.WAxes.Where(x => x != null));

            foreach (var axis in axisCollection)
            {
                var gridAxis = new GridAxis();
                gridAxis.Id = axis.EntityLabel;
                // Axes without a tag get the label "L".
                gridAxis.Label = axis.AxisTag ?? "L";

                // This only warns; parsing continues, and the branches below read only two
                // coordinates per point.
                if (axis.AxisCurve.Dim != 2)
                {
                    logger.Warn("IfcGridAxis.WR1 is violated: The dimensionality of the grid axis is not 2. The axis may be not parsed properly.");
                }

                if (axis.AxisCurve is IIfcPolyline polyline)
                {
                    gridAxis.Type = GridAxis.AxisType.Line;
                    var points = new List<float>();
                    foreach (var pt in polyline.Points)
                    {
                        // Each point contributes its x and then its y, so a two-point polyline
                        // yields {x1, y1, x2, y2}; any z value is dropped.
                        points.Add((float)pt.Coordinates[0]);
                        points.Add((float)pt.Coordinates[1]);
                    }

                    gridAxis.Data = points.ToArray();
                }

                if (axis.AxisCurve is IIfcIndexedPolyCurve curve)
                {
                    if (curve.Points is IIfcCartesianPointList2D cartPointList2D)
                    {
                        // More than two points are marked as Segments, and two or fewer as Line.
                        // Coordinates are flattened the same way as for polylines, and a 3D point
                        // list leaves Data null.
                        gridAxis.Type = cartPointList2D.CoordList.Count > 2 ? GridAxis.AxisType.Segments : GridAxis.AxisType.Line;
                        var points = new List<float>();
                        foreach (var coordList in cartPointList2D.CoordList)
                        {
                            foreach (var coord in coordList)
                            {
                                points.Add((float)coord);
                            }
                        }

                        gridAxis.Data = points.ToArray();
                    }
                }

                // The circle type is set first, but Data is filled only for a 2D placement, giving
                // {centre x, centre y, radius}; any other placement leaves Data null.
                if (axis.AxisCurve is IIfcCircle circle)
                {
                    gridAxis.Type = GridAxis.AxisType.Circle;
                    if (circle.Position is IIfcAxis2Placement2D placement)
                    {
                        var points = new List<float>();
                        foreach (IfcLengthMeasure c in placement.Location.Coordinates)
                        {
                            points.Add((float)c);
                        }

                        points.Add((float)circle.Radius);
                        gridAxis.Data = points.ToArray();
                    }
                }

                // Axes whose curve kind is not handled above end with null Data and are left out
                // of the grid.
                if (gridAxis.Data != null)
                {
                    gridObject.GridAxes.Add(gridAxis);
                }
            }

            return gridObject;
        }

        /// <summary>
        /// Returns the result of Duplicate on a cached feature solid, or null on a miss. Each hit
        /// decrements the feature's counter and evicts both entries when it reaches zero. Example:
        /// with a counter of 2, the first hit leaves 1 and the second removes the counter and the
        /// cache entry. A hit on a feature with no counter leaves its entry cached until Dispose.
        /// </summary>
        public MbSolid TryGetCache(int featureId)
        {
            MbSolid solid = null;
            if (FeaturesCache.TryGetValue(featureId, out var mbSolid))
            {
                solid = mbSolid.Duplicate().AsMbSolid();

                if (OpeningsCounters.TryGetValue(featureId, out var value))
                {
                    value--;
                    if (value == 0)
                    {
                        OpeningsCounters.Remove(featureId);
                        FeaturesCache.Remove(featureId);
                    }
                    else
                    {
                        OpeningsCounters[featureId] = value;
                    }
                }
            }

            return solid;
        }

        /// <summary>
        /// Caches a solid only when its feature is shared: a counter above 1 means more elements
        /// will ask for the same feature. With a counter of 1 or none, the solid is not stored and
        /// the counter entry is dropped, so later lookups miss.
        /// </summary>
        public void AddCache(int featureId, MbSolid solid)
        {
            if (OpeningsCounters.TryGetValue(featureId, out var value) && value > 1)
            {
                FeaturesCache[featureId] = solid;
            }
            else
            {
                OpeningsCounters.Remove(featureId);
            }
        }

        /// <summary>
        /// Combines the product's placement with the transformation of the mapped item named by the
        /// tuple's second component. A value of -1, or any other non-positive value, yields
        /// identity, leaving only the placement.
        /// </summary>
        public XbimMatrix3D GetRepresentationTransform((int, int) entityId, IIfcProduct product)
        {
            var te = BimPlacementTree.GetTransform(product, this);

            // The mapped transformation is the left operand of the multiplication and the product
            // placement is the right.
            return XbimMatrix3D.Multiply(GetMappedTransformation(entityId.Item2), te);
        }

        /// <summary>
        /// Picks a colour in priority order. Feature elements and spaces always take the standard
        /// colour for their IFC type. Other products try a style attached to the representation
        /// item, then the surface style mapped to the product's material collection, and finally
        /// the standard type colour.
        /// </summary>
        public uint GetIfcColor(int representationId, IIfcProduct product)
        {
            if (product is IIfcFeatureElement || product is IIfcSpace)
            {
                return BimIfcColors.GetStandardColor(product.ExpressType.ExpressName).ToUint();
            }

            var style = GetRepresentationStyle(representationId, product.EntityLabel);

            if (style != null)
            {
                return style.ToMaterialColor().ToUint();
            }

            // GetStyle chooses which material label in the collection stands for the product; its
            // style is used only if it is an IIfcSurfaceStyle.
            if (ProductMaterials.TryGetValue(product.EntityLabel, out var materials)
                && materials.Any()
                && MaterialToStyleMap.TryGetValue(materials.GetStyle(), out var id)
                && Model.Instances[id] is IIfcSurfaceStyle surfaceStyle)
            {
                return surfaceStyle.ToMaterialColor().ToUint();
            }

            return BimIfcColors.GetStandardColor(product.ExpressType.ExpressName).ToUint();
        }

        /// <summary>
        /// Looks up an item's style in three exclusive steps: the direct style, the style of the
        /// mapped item the item came from, and a product-specific style keyed by that mapped item.
        /// If none of these returns a style, it tries the first-operand chain of a boolean result.
        /// Because the steps form an else-if chain, a direct entry that is not a surface style
        /// skips the mapped-item steps and goes straight to the boolean check.
        /// </summary>
        private IIfcSurfaceStyle GetRepresentationStyle(int representationId, int productId)
        {
            if (SurfaceStyles.TryGetValue(representationId, out var styleId))
            {
                if (Model.Instances[styleId] is IIfcSurfaceStyle style)
                {
                    return style;
                }
            }
            else if (MappedItemToRepresentationMap.TryGetValue(representationId, out var mappedItemId)
                && SurfaceStyles.TryGetValue(mappedItemId, out var colorId))
            {
                if (Model.Instances[colorId] is IIfcSurfaceStyle colorStyle)
                {
                    return colorStyle;
                }
            }
            else if (MappedItemToRepresentationMap.TryGetValue(representationId, out var mappedRepresentationItemId)
                && SurfaceStylesWithContext.TryGetValue(new Tuple<int, int>(productId, mappedRepresentationItemId), out var styleWithContextId)
                && Model.Instances[styleWithContextId] is IIfcSurfaceStyle styleWithContext)
            {
                return styleWithContext;
            }

            if (Model.Instances[representationId] is IIfcBooleanResult booleanResult)
            {
                return GetBooleanResultStyle(booleanResult);
            }

            return null;
        }

        /// <summary>
        /// Follows FirstOperand links down from the boolean result and returns the first operand
        /// that has a surface style. Example: #5 = #6 minus a, #6 = #7 minus b, #7 a solid; #6 and
        /// then #7 are checked. The walk stops after the first operand that is not itself a boolean
        /// result, and the visited set stops it if a label repeats.
        /// </summary>
        private IIfcSurfaceStyle GetBooleanResultStyle(IIfcBooleanResult booleanResult)
        {
            var visitedIds = new HashSet<int>();
            for (IPersistEntity element = booleanResult.FirstOperand;
                element != null;
                element = (element as IIfcBooleanResult)?.FirstOperand)
            {
                if (!visitedIds.Add(element.EntityLabel))
                {
                    break;
                }

                if (SurfaceStyles.TryGetValue(element.EntityLabel, out var featureStyleId))
                {
                    if (Model.Instances[featureStyleId] is IIfcSurfaceStyle featureStyle)
                    {
                        return featureStyle;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Non-positive ids, including the -1 used for unmapped items, and labels that are not
        /// mapped items give identity. Otherwise BimPlacementTree computes the transformation using
        /// TransformationCache.
        /// </summary>
        private XbimMatrix3D GetMappedTransformation(int mappedId)
        {
            if (mappedId > 0 && Model.Instances[mappedId] is IIfcMappedItem mappedItem)
            {
                return BimPlacementTree.GetMappedTransformation(mappedItem, TransformationCache);
            }

            return XbimMatrix3D.Identity;
        }

        /// <summary>
        /// Links each opening and projection feature to the element it belongs to and to every
        /// IIfcElement aggregated directly under that element, then builds three maps from the
        /// pairs. Example: host #10 aggregates #11 and #12, and opening #20 voids #10. The pairs
        /// are (#11,#20), (#12,#20) and (#10,#20), giving OpeningsToElements[20] = {11, 12, 10},
        /// OpeningsAndProjections[10], [11] and [12] = {20}, and OpeningsCounters[20] = 3.
        /// </summary>
        private void GetOpeningsAndProjections()
        {
            // Maps a parent object to its aggregated children, one level deep; it is used to
            // spread each feature onto the host's parts.
            var tempCollection = XbimMultiValueDictionary<IIfcObjectDefinition, IIfcObjectDefinition>.Create<HashSet<IIfcObjectDefinition>>();
            foreach (var rel in Model.Instances.OfType<IIfcRelAggregates>())
            {
                foreach (var relatedObject in rel.RelatedObjects)
                {
                    tempCollection.Add(rel.RelatingObject, relatedObject);
                }
            }

            var elements = new List<ElementWithFeature>();

            // Relations where either side has no representation are ignored, so features without
            // geometry never enter the maps.
            var openings = Model.Instances
               .OfType<IIfcRelVoidsElement>()
               .Where(r => r.RelatingBuildingElement?.Representation != null
                           && r.RelatedOpeningElement?.Representation != null)
               .ToList();

            foreach (var openingRelation in openings)
            {
                if (tempCollection.TryGetValue(openingRelation.RelatingBuildingElement, out var childElements))
                {
                    elements.AddRange(childElements.OfType<IIfcElement>().Select(childElement =>
                        new ElementWithFeature
                        {
                            Element = childElement,
                            Feature = openingRelation.RelatedOpeningElement
                        }));
                }

                elements.Add(new ElementWithFeature
                {
                    Element = openingRelation.RelatingBuildingElement,
                    Feature = openingRelation.RelatedOpeningElement
                });
            }

            var projections = Model.Instances
               .OfType<IIfcRelProjectsElement>()
               .Where(r => r.RelatingElement.Representation != null
                           && r.RelatedFeatureElement.Representation != null)
               .ToList();

            foreach (var projectionRelation in projections)
            {
                if (tempCollection.TryGetValue(projectionRelation.RelatingElement, out var childElements))
                {
                    elements.AddRange(childElements.OfType<IIfcElement>().Select(childElement =>
                        new ElementWithFeature
                        {
                            Element = childElement,
                            Feature = projectionRelation.RelatedFeatureElement
                        }));
                }

                elements.Add(new ElementWithFeature
                {
                    Element = projectionRelation.RelatingElement,
                    Feature = projectionRelation.RelatedFeatureElement
                });
            }

            // Assigning new dictionaries replaces whatever the properties held; GetRelationships
            // reads OpeningsToElements afterwards.
            OpeningsToElements = elements
                .GroupBy(x => x.Feature, y => y.Element)
                .ToDictionary(group => group.Key.EntityLabel, group => group.Select(x => x.EntityLabel).ToHashSet());
            OpeningsAndProjections = elements
                .GroupBy(x => x.Element, y => y.Feature)
                .ToDictionary(group => group.Key.EntityLabel, group => group.Select(y => y.EntityLabel).ToHashSet());
            // Counts every pair rather than distinct elements, so a pair recorded twice raises the
            // counter while OpeningsToElements still lists the element once.
            OpeningsCounters = elements
                .GroupBy(x => x.Feature, y => y.Element)
                .ToDictionary(group => group.Key.EntityLabel, group => group.Select(y => y.EntityLabel).Count());
        }

        /// <summary>
        /// Chooses a presentation style for each material, profile, constituent and layer, writing
        /// MaterialToStyleMap. It also styles shape-aspect items through SurfaceStyles and
        /// SurfaceStylesWithContext. A definition whose material has representations is styled from
        /// them; otherwise its name is matched against presentation style names.
        /// </summary>
        private void GetMaterialTable()
        {
            var materialDefinitions = Model.Instances.OfType<IIfcMaterialDefinition>();

            // Maps a style name to the label of the first style with that name; later duplicates
            // are ignored.
            var namedStyles = Model.Instances
               .OfType<IIfcPresentationStyle>()
               .Where(x => x.Name != null)
               .GroupBy(x => x.Name)
               .ToDictionary(x => x.Key, y => y.First().EntityLabel);

            // Maps a shape-aspect name to all representation items of every aspect with that name.
            // The sequence is lazy and is re-evaluated each time it is enumerated.
            var namedAspects = Model.Instances
               .OfType<IIfcShapeAspect>()
               .Where(x => x.Name != null)
               .GroupBy(x => x.Name)
               .ToDictionary(x => x.Key, y => y
                   .SelectMany(z => z.ShapeRepresentations
                       .SelectMany(x => x.Items)));

            // Maps the target to the style with the same name, and also styles every item of a
            // shape aspect with that name, possibly overwriting entries that
            // GetRepresentationStyles wrote. Example: a material named "Concrete" and a style
            // named "Concrete" give the material that style, and all items of an aspect named
            // "Concrete" get it too.
            bool SetStyleByNameLocal(string name, int targetId)
            {
                // A style found by name is mapped, and matching named aspects are styled below.
                if (name != null && namedStyles.TryGetValue(name, out var styleForName))
                {
                    MaterialToStyleMap[targetId] = styleForName;
                }

                if (name != null && namedStyles.TryGetValue(name, out var styleForAspects)
                                 && namedAspects.TryGetValue(name, out var styledAspects))
                {
                    foreach (var item in styledAspects)
                    {
                        SurfaceStyles[item.EntityLabel] = styleForAspects;
                    }
                }

                return false;
            }

            // Only an unambiguous result is used: zero styles or several leave the target
            // unmapped. FindMaterialStyles does not remove duplicates, so one style reached twice
            // also counts as two.
            void SetStyleByRepresentationLocal(int targetId, IEnumerable<IIfcMaterialDefinitionRepresentation> ifcMaterialDefinitions)
            {
                var styles = FindMaterialStyles(ifcMaterialDefinitions);

                if (styles.Count == 1)
                {
                    MaterialToStyleMap[targetId] = styles.First();
                }
            }

            // Writes product-specific styles for the aspect's items. They go to every product
            // associated with the constituent's set, or with the constituent itself when the set
            // has no associations. Like SetStyleByRepresentationLocal, it needs exactly one style.
            void SetStyleByAspectRepresenationLocal(IIfcMaterialConstituent ifcMaterial, IEnumerable<IIfcRepresentationItem> aspectRepres, IEnumerable<IIfcMaterialDefinitionRepresentation> ifcMaterialDefinitions)
            {
                var styles = FindMaterialStyles(ifcMaterialDefinitions);
                var productId = GetRelatedProduct(ifcMaterial);

                if (styles.Count != 1)
                {
                    return;
                }

                foreach (var item in aspectRepres)
                {
                    foreach (var prodId in productId)
                    {
                        var key = new Tuple<int, int>(prodId, item.EntityLabel);

                        if (SurfaceStylesWithContext.TryGetValue(key, out int value) && value == styles.First())
                        {
                            continue;
                        }

                        SurfaceStylesWithContext[key] = styles.First();
                    }
                }
            }

            foreach (var material in materialDefinitions)
            {
                switch (material)
                {
                    case IIfcMaterial mat:
                        // A named material without representations is matched by name; a material
                        // with representations, or an unnamed one, uses its representations.
                        if (mat.Name.Value != null && !mat.HasRepresentation.Any())
                        {
                            SetStyleByNameLocal(mat.Name, mat.EntityLabel);
                        }
                        else
                        {
                            SetStyleByRepresentationLocal(mat.EntityLabel, mat.HasRepresentation);
                        }

                        break;
                    // A profile is matched by name when its material is missing or has no
                    // representations.
                    case IIfcMaterialProfile matProfile:
                        //Get the color from the coloured profile instead
                        var name = matProfile.Name;
                        var profileMat = matProfile.Material;
                        var profileMatColour = profileMat?.HasRepresentation.ToList();

                        if (name != null && (profileMatColour?.Any() != true))
                        {
                            SetStyleByNameLocal(name, matProfile.EntityLabel);
                        }
                        else
                        {
                            SetStyleByRepresentationLocal(matProfile.EntityLabel, profileMatColour ?? new List<IIfcMaterialDefinitionRepresentation>());
                        }

                        break;
                    case IIfcMaterialConstituent matConstituent:
                        // A constituent whose name matches a shape aspect first styles that
                        // aspect's items per product, and then also gets its own mapping below.
                        if (matConstituent.Name != null && namedAspects.TryGetValue(matConstituent.Name, out var aspects))
                        {
                            SetStyleByAspectRepresenationLocal(matConstituent, aspects, matConstituent.Material?.HasRepresentation);
                        }

                        if (matConstituent.Name != null && matConstituent.Material?.HasRepresentation?.Any() != true)
                        {
                            SetStyleByNameLocal(matConstituent.Name, matConstituent.EntityLabel);
                        }
                        else
                        {
                            SetStyleByRepresentationLocal(matConstituent.EntityLabel, matConstituent.Material?.HasRepresentation);
                        }

                        break;
                    case IIfcMaterialLayer matLayer:
                        if (matLayer.Name != null && matLayer.Material?.HasRepresentation?.Any() != true)
                        {
                            SetStyleByNameLocal(matLayer.Name, matLayer.EntityLabel);
                        }
                        else
                        {
                            SetStyleByRepresentationLocal(matLayer.EntityLabel, matLayer.Material?.HasRepresentation ?? Array.Empty<IIfcMaterialDefinitionRepresentation>());
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Collects, for each material, the labels of all properties in all of its property groups;
        /// groups without a material are skipped.
        /// </summary>
        private void GetMaterialPropertiesMap()
        {
            foreach (var allMatProperty in Model.Instances.OfType<IIfcMaterialProperties>())
            {
                if (allMatProperty.Material == null)
                {
                    continue;
                }

                if (!MaterialProperties.ContainsKey(allMatProperty.Material.EntityLabel))
                {
                    MaterialProperties[allMatProperty.Material.EntityLabel] = new List<int>();
                }

                var existing = MaterialProperties[allMatProperty.Material.EntityLabel];


                // IFC2x3 extended material properties keep their values in ExtendedProperties, so
                // they are read directly and the generic branch is skipped.
                if (allMatProperty is IfcExtendedMaterialProperties ifcMatExt)
                {
                    existing.AddRange(ifcMatExt.ExtendedProperties.Select(x => (int) x.EntityLabel));
                    continue;
                }

                if (allMatProperty is IIfcExtendedProperties ifcExt)
                {
                    existing.AddRange(ifcExt.Properties.Select(x => x.EntityLabel));
                }
            }
        }

        /// <summary>
        /// Maps each styled representation item to one surface style, after merging all styled
        /// items that point at the same item. A surface style reached through the styles'
        /// SurfaceStyles is preferred; otherwise a style that is itself an IIfcSurfaceStyle is
        /// taken. Items with neither get no entry.
        /// </summary>
        private void GetRepresentationStyles()
        {
            foreach (var sc in Model.Instances
                .OfType<IIfcStyledItem>()
                .Where(s => s.Item != null)
                .GroupBy(x => x.Item.EntityLabel))
            {
                var style = sc
                   .SelectMany(st => st.Styles.SelectMany(s => s.SurfaceStyles))
                   .FirstOrDefault();

                if (style != null)
                {
                    // Add cannot collide here, because GroupBy yields each item label once and
                    // this runs before anything else writes SurfaceStyles.
                    SurfaceStyles.Add(sc.Key, style.EntityLabel);
                    continue;
                }

                var optionalStyles = sc.SelectMany(st => st.Styles).OfType<IIfcSurfaceStyle>();

                if (optionalStyles != null && optionalStyles.Any())
                {
                    SurfaceStyles.Add(sc.Key, optionalStyles.First().EntityLabel);
                }
            }
        }

        /// <summary>
        /// Records which indexed colour map applies to each tessellated item; maps without a target
        /// are skipped.
        /// </summary>
        private void GetIndexedColourMaps()
        {
            foreach (var sc in Model.Instances
                         .OfType<IIfcIndexedColourMap>()
                         .Where(s => s.MappedTo != null))
            {
                TessellationToIndexedColourMap[sc.MappedTo.EntityLabel] = sc;
            }
        }

        /// <summary>
        /// Finds the objects a constituent applies to: those associated with its constituent set if
        /// the set has associations, otherwise those associated with the constituent directly. Any
        /// related object counts, not only products.
        /// </summary>
        private static List<int> GetRelatedProduct(IIfcMaterialConstituent material)
        {
            if (material.ToMaterialConstituentSet != null
                && material.ToMaterialConstituentSet.AssociatedTo.Any())
            {
                return material.ToMaterialConstituentSet.AssociatedTo
                    .SelectMany(x => x.RelatedObjects)
                    .Select(x => x.EntityLabel)
                    .ToList();
            }

            return material.AssociatedTo
                .SelectMany(x => x.RelatedObjects)
                .Select(x => x.EntityLabel)
                .ToList();
        }

        /// <summary>
        /// Gathers style labels from material definition representations, going through styled
        /// representations, their styled items and each item's styles. A style is taken either
        /// directly as a presentation style or from inside an IFC2x3 presentation style assignment.
        /// Duplicates are kept, which matters for the single-style checks in GetMaterialTable.
        /// </summary>
        private static List<int> FindMaterialStyles(IEnumerable<IIfcMaterialDefinitionRepresentation> ifcMaterialDefinitions)
        {
            var styles = new List<int>();

            var styleSources = ifcMaterialDefinitions
               .SelectMany(x => x.Representations)
               .OfType<IIfcStyledRepresentation>()
               .SelectMany(x => x.Items)
               .OfType<IIfcStyledItem>()
               .SelectMany(x => x.Styles);

            foreach (var styleSource in styleSources)
            {
                if (styleSource is IIfcPresentationStyle ifcStyle)
                {
                    styles.Add(ifcStyle.EntityLabel);
                    continue;
                }

                if (styleSource is IIfcPresentationStyleAssignment styleAssign)
                {
                    foreach (var style2 in styleAssign.Styles)
                    {
                        if (style2 is IIfcPresentationStyle styleSel)
                        {
                            styles.Add(styleSel.EntityLabel);
                        }
                    }
                }
            }

            return styles;
        }

        /// <summary>
        /// Records, for each product, the material collection from its material association.
        /// Non-products are skipped, and a product in several associations keeps the last one
        /// enumerated.
        /// </summary>
        public void GetProductMaterialsAndStyles()
        {
            foreach (var rel in Model.Instances.OfType<IIfcRelAssociatesMaterial>())
            {
                var foundMaterials = FindMaterials(rel.RelatingMaterial);

                foreach (var relatedObject in rel.RelatedObjects)
                {
                    if (!(relatedObject is IIfcProduct o))
                    {
                        continue;
                    }

                    // All products of one relation share the same collection instance.
                    ProductMaterials[o.EntityLabel] = foundMaterials;
                }
            }
        }

        /// <summary>
        /// Turns a material selection into a collection of labels whose subtype records how the
        /// material was structured. A single layer, profile or constituent yields the label of its
        /// material. A set or usage yields the labels of its layers, profiles or constituents,
        /// which BuildMaterials later resolves through the layer, profile or constituent cases.
        /// Anything else, including null, yields an empty base collection.
        /// </summary>
        private static BimStylesCollection FindMaterials(IIfcMaterialSelect materialSelect)
        {
            switch (materialSelect)
            {
                case IIfcMaterialConstituent ifcMaterialConstituent:
                    {
                        var material = new BimConstituentStyles();

                        var mat = ifcMaterialConstituent.Material;

                        if (mat != null)
                        {
                            material.Add(mat.EntityLabel);
                        }

                        return material;
                    }
                case IIfcMaterialLayer ifcMaterialLayer:
                    {
                        var material = new BimLayeredStyles();

                        var mat = ifcMaterialLayer.Material;

                        if (mat != null)
                        {
                            material.Add(mat.EntityLabel);
                        }

                        return material;
                    }
                case IIfcMaterialProfile ifcMaterialProfile:
                    {
                        var material = new BimProfileStyles();

                        var mat = ifcMaterialProfile.Material;

                        if (mat != null)
                        {
                            material.Add(mat.EntityLabel);
                        }

                        return material;
                    }
                case IIfcMaterial ifcMaterial:
                    return new BimStylesCollection { ifcMaterial.EntityLabel };
                // Constituent sets give constituent labels rather than material labels, so
                // constituents without a material still appear.
                case IIfcMaterialConstituentSet ifcMaterialConstituentSet:
                    return new BimConstituentStyles(ifcMaterialConstituentSet.MaterialConstituents.Select(x => x.EntityLabel));
                case IIfcMaterialProfileSet ifcMaterialProfileSet:
                    return new BimProfileStyles(ifcMaterialProfileSet.MaterialProfiles.Select(x => x.EntityLabel));
                case IIfcMaterialLayerSet ifcMaterialLayerSet:
                    return new BimLayeredStyles(ifcMaterialLayerSet.MaterialLayers.Select(x => x.EntityLabel));
                // Usages are resolved through their set, so a layer or profile usage produces the
                // same labels as the set itself.
                case IIfcMaterialLayerSetUsage ifcMaterialLayerSetUsage:
                    return new BimLayeredStyles(ifcMaterialLayerSetUsage.ForLayerSet.MaterialLayers.Select(x => x.EntityLabel));
                case IIfcMaterialProfileSetUsage ifcMaterialProfileSetUsage:
                    return new BimProfileStyles(ifcMaterialProfileSetUsage.ForProfileSet.MaterialProfiles.Select(x => x.EntityLabel));
            }

            return new BimStylesCollection();
        }

        /// <summary>
        /// Fills the properties context with the product's mapped property sets, if there are any,
        /// and always with its attributes.
        /// </summary>
        private void GetPropertiesMap(IIfcProduct product)
        {
            if (ProductToPropertyMap.TryGetValue(product.EntityLabel, out var propMap))
            {
                PropertiesContext.FillObjectProperties(product, propMap);
            }

            PropertiesContext.FillProductAttributes(product);
        }

        /// <summary>
        /// Builds grouped property sets from the values PropertiesContext collected for an object;
        /// an object with nothing collected gives an empty list. With ignoreEmpty, properties whose
        /// inner value is null are left out, but a set whose properties are all dropped still
        /// appears with an empty array.
        /// </summary>
        public List<ElementPropertySet> BuildProperties(int productId, bool ignoreEmpty)
        {
            if (PropertiesContext.PropertiesMap.TryGetValue(productId, out var properties))
            {
                // Each group takes its type from its first property, and a null value is replaced
                // by an empty-string value.
                var props = properties.GroupBy(x => x.PropertySetName)
                    .Select(x => new ElementPropertySet
                    {
                        Name = x.Key,
                        Properties = x.Where(z => !ignoreEmpty || z.Value.Value != null)
                            .Select(y => new ElementProperty
                            {
                                Name = y.Name,
                                Value = y.Value ?? (DValue)string.Empty,
                                Unit = y.Unit
                            }).ToArray(),
                        Type = x.Any() ? x.First().Type : IfcType.IFCTYPEOBJECT

                    }).ToList();

                return props;
            }

            return new List<ElementPropertySet>();
        }

        /// <summary>
        /// Describes each material label in the product's collection as one property set; a product
        /// without materials gives an empty list.
        /// </summary>
        public List<ElementPropertySet> BuildMaterials(int productId)
        {
            var result = new List<ElementPropertySet>();

            if (ProductMaterials.TryGetValue(productId, out var material))
            {
                foreach (var mat in material)
                {
                    // A label that is not a material selection becomes null and falls through the
                    // switch, producing a set with no name and no properties.
                    var prop = Model.Instances[mat] as IIfcMaterialSelect;
                    result.Add(GetExacaMaterialProperties(prop));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one property set for a material, layer, profile or constituent. Layers, profiles
        /// and constituents add their own values and then the underlying material's values to the
        /// same array, so the material's name, colour and properties appear inside the layer's set.
        /// Example: an unnamed layer with label 42 is titled "Material Layer [Entity Id = 42]".
        /// </summary>
        public ElementPropertySet GetExacaMaterialProperties(IIfcMaterialSelect materialSelect)
        {
            var result = new ElementPropertySet();
            var properties = new List<ElementProperty>();

            switch (materialSelect)
            {
                case IIfcMaterial ifcMaterial:
                    result.Name = "Material";
                    result.Type = IfcType.IFCMATERIAL;
                    FillMaterialProperties(ifcMaterial, properties);
                    break;

                case IIfcMaterialLayer ifcMaterialLayer:
                    result.Name = $"Material Layer {ifcMaterialLayer.Name ?? $"[Entity Id = {ifcMaterialLayer.EntityLabel}]"}";
                    result.Type = IfcType.IFCMATERIALLAYER;
                    (DValue value, var _) = PropertiesContext.GetIfcValueWithTypeName(ifcMaterialLayer.LayerThickness);
                    // Layer thickness is always listed, with the length unit; priority and the
                    // ventilation flag are listed only when set.
                    properties.Add(new ElementProperty
                    {
                        Name = nameof(ifcMaterialLayer.LayerThickness),
                        Value = value,
                        Unit = UnitsContext.GetUnitByTypeName(nameof(IfcLengthMeasure))
                    });

                    if (ifcMaterialLayer.Priority.HasValue)
                    {
                        (DValue pVal, var _) = PropertiesContext.GetIfcValueWithTypeName(ifcMaterialLayer.Priority);
                        properties.Add(new ElementProperty
                        {
                            Name = nameof(ifcMaterialLayer.Priority),
                            Value = pVal
                        });
                    }

                    if (ifcMaterialLayer.IsVentilated.HasValue)
                    {
                        (DValue pVal, var _) = PropertiesContext.GetIfcValueWithTypeName(ifcMaterialLayer.IsVentilated);
                        properties.Add(new ElementProperty
                        {
                            Name = nameof(ifcMaterialLayer.IsVentilated),
                            Value = pVal
                        });
                    }

                    if (ifcMaterialLayer.Material != null)
                    {
                        FillMaterialProperties(ifcMaterialLayer.Material, properties);
                    }

                    break;

                case IIfcMaterialProfile ifcMaterialProfile:
                    result.Name = $"Material Profile {ifcMaterialProfile.Name}";
                    result.Type = IfcType.IFCMATERIALPROFILE;

                    if (ifcMaterialProfile.Priority.HasValue)
                    {
                        (DValue pVal, var _) = PropertiesContext.GetIfcValueWithTypeName(ifcMaterialProfile.Priority);
                        properties.Add(new ElementProperty
                        {
                            Name = nameof(ifcMaterialProfile.Priority),
                            Value = pVal
                        });
                    }

                    if (ifcMaterialProfile.Material != null)
                    {
                        FillMaterialProperties(ifcMaterialProfile.Material, properties);
                    }

                    break;

                case IIfcMaterialConstituent ifcMaterialConstituent:
                    result.Name = $"Material Constituent {ifcMaterialConstituent.Name}";
                    result.Type = IfcType.IFCMATERIALCONSTITUENT;

                    if (ifcMaterialConstituent.Fraction.HasValue)
                    {
                        (DValue pVal, var _) = PropertiesContext.GetIfcValueWithTypeName(ifcMaterialConstituent.Fraction);
                        properties.Add(new ElementProperty
                        {
                            Name = nameof(ifcMaterialConstituent.Fraction),
                            Value = pVal
                        });
                    }

                    var mat = ifcMaterialConstituent.Material;

                    if (mat != null)
                    {
                        FillMaterialProperties(mat, properties);
                    }

                    break;
            }

            result.Properties = properties.ToArray();


            return result;
        }

        /// <summary>
        /// Appends the material's name (an empty string when missing), its description and category
        /// when present, its single-value properties, and a hex colour when MaterialToStyleMap
        /// points at a surface style. Properties that are not single values, or whose value
        /// converts to null, are skipped, and a property without a unit gets unit 0.
        /// </summary>
        private void FillMaterialProperties(IIfcMaterial material, ICollection<ElementProperty> properties)
        {
            properties.Add(new ElementProperty
            {
                Name = nameof(material.Name),
                Value = material.Name.Value?.ToString() ?? string.Empty
            });

            if (material.Description.HasValue)
            {
                properties.Add(new ElementProperty
                {
                    Name = nameof(material.Description),
                    Value = material.Description.Value.ToString()
                });
            }

            if (material.Category.HasValue)
            {
                properties.Add(new ElementProperty
                {
                    Name = nameof(material.Category),
                    Value = material.Category.Value.ToString()
                });
            }

            //gets the internal material properties
            if (MaterialProperties.TryGetValue(material.EntityLabel, out var properties1))
            {
                foreach (var materialProperty in properties1)
                {
                    if (!(Model.Instances[materialProperty] is IIfcPropertySingleValue prop))
                    {
                        continue;
                    }

                    var pValue = PropertiesContext.GetIfcValueWithTypeName(prop.NominalValue).Result;

                    if (pValue == null)
                    {
                        continue;
                    }

                    properties.Add(new ElementProperty
                    {
                        Name = prop.Name,
                        Value = pValue,
                        Unit = prop.Unit != null ? UnitsContext.GetUnitByInstance(prop.Unit) : (short)0
                    });
                }
            }

            if (MaterialToStyleMap.TryGetValue(material.EntityLabel, out var id))
            {
                if (Model.Instances[id] is IIfcSurfaceStyle style)
                {
                    properties.Add(new ElementProperty
                    {
                        Name = "Color",
                        Value = style.ToMaterialColor().ToHex()
                    });
                }
            }
        }

        /// <summary>
        /// Adds the labels of the relation's property set definitions to each related object's
        /// entry, creating the entry when needed.
        /// </summary>
        private void BuildPropertiesRelationshipIndex(IIfcRelDefinesByProperties pRel)
        {
            var ids = pRel.RelatingPropertyDefinition.PropertySetDefinitions.Select(x => x.EntityLabel).ToList();

            foreach (var mainId in pRel.RelatedObjects)
            {
                if (!ProductToPropertyMap.TryGetValue(mainId.EntityLabel, out var hs))
                {
                    hs = new HashSet<int>();
                    ProductToPropertyMap[mainId.EntityLabel] = hs;
                }

                hs.UnionWith(ids);
            }
        }

        /// <summary>
        /// Adds the type's property sets to every object of that type, in the same map as
        /// occurrence sets; a type without property sets changes nothing.
        /// </summary>
        private void BuildPropertiesRelationshipIndexByTypes(IIfcRelDefinesByType pRel)
        {
            var type = pRel.RelatingType;

            if (!type.HasPropertySets.Any())
            {
                return;
            }

            var ids = type.HasPropertySets.Select(x => x.EntityLabel).ToList();

            foreach (var mainId in pRel.RelatedObjects)
            {
                if (!ProductToPropertyMap.TryGetValue(mainId.EntityLabel, out var hs))
                {
                    hs = new HashSet<int>();
                    ProductToPropertyMap[mainId.EntityLabel] = hs;
                }

                hs.UnionWith(ids);
            }
        }

        //-----   relation ---------
        private void BuildSpacialStructureIndex(IIfcRelContainedInSpatialStructure rel)
        {
            if (rel.RelatingStructure == null)
            {
                return;
            }

            // An element's parent becomes the spatial structure that contains it. GetRelationships
            // handles relations in enumeration order, so a later relation that also sets this
            // child overwrites the entry.
            foreach (var item in rel.RelatedElements.OfType<IIfcObject>())
            {
                ChildToParentHierarchy[item.GlobalId] = rel.RelatingStructure.GlobalId;
            }
        }

        /// <summary>
        /// Records aggregated children under the parent's label in Decomposes and sets each child's
        /// parent; a relation without a parent is skipped entirely.
        /// </summary>
        private void BuildAggregationsIndex(IIfcRelAggregates rel)
        {
            if (rel.RelatingObject == null)
            {
                return;
            }

            if (!Decomposes.ContainsKey(rel.RelatingObject.EntityLabel))
            {
                Decomposes[rel.RelatingObject.EntityLabel] = new HashSet<int>();
            }
            var set = Decomposes[rel.RelatingObject.EntityLabel];

            foreach (var item in rel.RelatedObjects.OfType<IIfcObject>())
            {
                ChildToParentHierarchy[item.GlobalId] = rel.RelatingObject.GlobalId;

                set.Add(item.EntityLabel);
            }
        }

        /// <summary>
        /// Declared objects take the declaring context as their parent.
        /// </summary>
        private void BuildDeclarationsIndex(IIfcRelDeclares rel)
        {
            foreach (var item in rel.RelatedDefinitions.OfType<IIfcObject>())
            {
                ChildToParentHierarchy[item.GlobalId] = rel.RelatingContext.GlobalId;
            }
        }

        /// <summary>
        /// Objects assigned to a control take that control as their parent.
        /// </summary>
        private void BuildAssignmentIndex(IIfcRelAssignsToControl rel)
        {
            foreach (var item in rel.RelatedObjects.OfType<IIfcObject>())
            {
                ChildToParentHierarchy[item.GlobalId] = rel.RelatingControl.GlobalId;
            }
        }

        /// <summary>
        /// Nested objects take the nesting object as their parent.
        /// </summary>
        private void BuildNestingIndex(IIfcRelNests rel)
        {
            foreach (var item in rel.RelatedObjects.OfType<IIfcObject>())
            {
                ChildToParentHierarchy[item.GlobalId] = rel.RelatingObject.GlobalId;
            }
        }

        /// <summary>
        /// Coverings are listed under the covered element and take it as their parent.
        /// </summary>
        private void BuildCoveringsIndex(IIfcRelCoversBldgElements rel)
        {
            if (!Coverings.ContainsKey(rel.RelatingBuildingElement.EntityLabel))
            {
                Coverings[rel.RelatingBuildingElement.EntityLabel] = new HashSet<int>();
            }
            var set = Coverings[rel.RelatingBuildingElement.EntityLabel];

            foreach (var item in rel.RelatedCoverings.OfType<IIfcCovering>())
            {
                ChildToParentHierarchy[item.GlobalId] = rel.RelatingBuildingElement.GlobalId;

                set.Add(item.EntityLabel);
            }
        }

        /// <summary>
        /// Lists ports under the element they belong to and makes that element the port's parent; a
        /// relation without an element is logged and skipped.
        /// </summary>
        private void BuildPortConnectionIndex(IIfcRelConnectsPortToElement rel)
        {
            if (rel.RelatedElement == null)
            {
                _logger.Error($"IIfcRelConnectsPortToElement for entity={rel.EntityLabel}, relation cannot be NULL");
                return;
            }

            if (!Ports.ContainsKey(rel.RelatedElement.EntityLabel))
            {
                Ports[rel.RelatedElement.EntityLabel] = new HashSet<int>();
            }

            Ports[rel.RelatedElement.EntityLabel].Add(rel.RelatingPort.EntityLabel);

            ChildToParentHierarchy[rel.RelatingPort.GlobalId] = rel.RelatedElement.GlobalId;
        }

        /// <summary>
        /// Keyed by the related element, listing the relating elements connected to it.
        /// </summary>
        private void BuildConnectionsIndex(IIfcRelConnectsElements rel)
        {
            if (!Connections.ContainsKey(rel.RelatedElement.EntityLabel))
            {
                Connections[rel.RelatedElement.EntityLabel] = new HashSet<int>();
            }

            Connections[rel.RelatedElement.EntityLabel].Add(rel.RelatingElement.EntityLabel);
        }

        /// <summary>
        /// Keyed by the related element, listing the elements that realize its connections; several
        /// relations for one element are merged.
        /// </summary>
        private void BuildConnectionWithRealizationIndex(IIfcRelConnectsWithRealizingElements rel)
        {
            if (!ConnectionsWithRealization.ContainsKey(rel.RelatedElement.EntityLabel))
            {
                ConnectionsWithRealization[rel.RelatedElement.EntityLabel] = new HashSet<int>();
            }

            var entityLabel = rel.RelatedElement.EntityLabel;
            ConnectionsWithRealization[entityLabel].UnionWith(rel.RealizingElements.Select(x => x.EntityLabel));
        }

        /// <summary>
        /// Keyed by the relating element, listing the structural members connected to it, from
        /// IFC2x3 structural relations.
        /// </summary>
        private void BuildStructuralConnectionIndex(IfcRelConnectsStructuralElement rel)
        {
            if (!StructuralConnections.ContainsKey(rel.RelatingElement.EntityLabel))
            {
                StructuralConnections[rel.RelatingElement.EntityLabel] = new HashSet<int>();
            }

            StructuralConnections[rel.RelatingElement.EntityLabel].Add(rel.RelatedStructuralMember.EntityLabel);
        }

        /// <summary>
        /// Links a filling element, such as a door, to every element its opening affects, and makes
        /// the first of them its parent. Example: opening #20 affects {11, 12, 10} and door #30
        /// fills it, so ElementsFillRelations[30] = {11, 12, 10}, and the door's parent is the
        /// GlobalId of whichever element the set enumerates first. An opening with no affected
        /// elements leaves an empty entry and the parent unchanged.
        /// </summary>
        private void BuildFillsElement(IIfcRelFillsElement pRelFills)
        {
            var element = pRelFills.RelatedBuildingElement;
            var opening = pRelFills.RelatingOpeningElement;

            if (opening == null)
            {
                return;
            }

            if (!ElementsFillRelations.ContainsKey(element.EntityLabel))
            {
                ElementsFillRelations[element.EntityLabel] = new HashSet<int>();
            }
            var set = ElementsFillRelations[element.EntityLabel];

            if (OpeningsToElements.TryGetValue(opening.EntityLabel, out var items) && items.Any())
            {
                set.UnionWith(items);

                if (Model.Instances[items.First()] is IIfcProduct v)
                {
                    ChildToParentHierarchy[element.GlobalId] = v.GlobalId;
                }
            }
        }

        /// <summary>
        /// Makes the opening a child of the element it voids; when the host is missing, the error
        /// goes to ProductIdsAndParseErrors instead.
        /// </summary>
        private void BuildFillVoidsIndex(IIfcRelVoidsElement rel)
        {
            if (rel.RelatedOpeningElement == null)
            {
                return;
            }

            var child = rel.RelatedOpeningElement;
            var parent = rel.RelatingBuildingElement;

            if (parent == null)
            {
                ProductIdsAndParseErrors[rel.RelatedOpeningElement.EntityLabel] = "Could not connect opening element to building element";
                return;
            }

            ChildToParentHierarchy[child.GlobalId] = parent.GlobalId;
        }

        /// <summary>
        /// Sends each relationship to the builder for its kind and ignores other kinds. Each
        /// builder writes its own map, but most also write ChildToParentHierarchy, so the relation
        /// enumerated last decides a child's parent.
        /// </summary>
        private void GetRelationships()
        {
            foreach (var parserRel in Model.Instances.OfType<IIfcRelationship>(true))
            {
                switch (parserRel)
                {
                    case IIfcRelDefinesByProperties ifcRelDefinesByProperties:
                        BuildPropertiesRelationshipIndex(ifcRelDefinesByProperties);
                        break;
                    case IIfcRelDefinesByType ifcRelDefinesByType:
                        BuildPropertiesRelationshipIndexByTypes(ifcRelDefinesByType);
                        break;
                    case IIfcRelContainedInSpatialStructure relContainedInSpatialStructure:
                        BuildSpacialStructureIndex(relContainedInSpatialStructure);
                        break;
                    case IIfcRelAggregates ifcPRelAggregates:
                        BuildAggregationsIndex(ifcPRelAggregates);
                        break;
                    case IIfcRelDeclares relDeclares:
                        BuildDeclarationsIndex(relDeclares);
                        break;
                    case IIfcRelAssignsToControl relAssignsToControl:
                        BuildAssignmentIndex(relAssignsToControl);
                        break;
                    case IIfcRelNests relNests:
                        BuildNestingIndex(relNests);
                        break;
                    case IIfcRelCoversBldgElements coversBldgElements:
                        BuildCoveringsIndex(coversBldgElements);
                        break;
                    case IIfcRelConnectsPortToElement relConnectsPortToElement:
                        BuildPortConnectionIndex(relConnectsPortToElement);
                        break;
                    // This case must come before IIfcRelConnectsElements because it is a subtype
                    // of it; C# rejects a case that an earlier case already covers.
                    case IIfcRelConnectsWithRealizingElements ifcPConnectionWithRealization:
                        BuildConnectionWithRealizationIndex(ifcPConnectionWithRealization);
                        break;
                    case IIfcRelConnectsElements ifcPConnection:
                        BuildConnectionsIndex(ifcPConnection);
                        break;
                    case IIfcRelFillsElement ifcPRelFills:
                        BuildFillsElement(ifcPRelFills);
                        break;
                    case IIfcRelVoidsElement ifcPRelVoids:
                        BuildFillVoidsIndex(ifcPRelVoids);
                        break;
                    case IfcRelConnectsStructuralElement ifcPConnectionStructural:
                        BuildStructuralConnectionIndex(ifcPConnectionStructural);
                        break;
                }
            }
        }

        /// <summary>
        /// Collects the labels of every process and every work control.
        /// </summary>
        private void GetTaskIds()
        {
            foreach (var process in Model.Instances.OfType<IIfcProcess>(true))
            {
                TasksIds.Add(process.EntityLabel);
            }

            foreach (var element in Model.Instances.OfType<IIfcWorkControl>(true))
            {
                TasksIds.Add(element.EntityLabel);
            }
        }

        /// <summary>
        /// Makes two passes over all products. The first fills property data, counts parentless
        /// products, tracks storeys that contain grids, and sorts each product into grids,
        /// structural products, products with body geometry, or none of these. The second indexes
        /// each product and rejects duplicate GlobalIds. Finally, ProductIdsToCreate is set to the
        /// products with geometry.
        /// </summary>
        private void GetProductShapeIds()
        {
            foreach (var product in Model.Instances.OfType<IIfcProduct>(true))
            {
                GetPropertiesMap(product);

                // A product is parentless when no relation gave it a parent; such products are
                // later placed under the Others node.
                if (!ChildToParentHierarchy.TryGetValue(product.GlobalId, out var val) || val == null)
                {
                    //We cannot use standard tree is we have element without Parent, so we need to use virtua "Others node"
                    _nodeWithoutParents++;
                }

                // Only storeys that have an elevation and directly contain a grid lower
                // MinElevationWithGrids.
                if (product is IIfcBuildingStorey bldgStory)
                {
                    if (bldgStory.Elevation.HasValue)
                    {
                        if (bldgStory.ContainsElements.SelectMany(x => x.RelatedElements).Any(x => x is IIfcGrid))
                        {
                            MinElevationWithGrids = Math.Min(MinElevationWithGrids, bldgStory.Elevation.Value);
                        }
                    }
                }

                //Grids needed for later index creation
                if (product is IIfcGrid)
                {
                    // Grids are kept out of the geometry and structural lists; BuildGridObject
                    // handles them.
                    GridsIds.Add(product.EntityLabel);
                    continue;
                }

                // if there is no Shape Defined create Structural Product
                var productRepresentation = product.Representation?.Representations;

                // Products with no representation at all are created as structural nodes.
                if (productRepresentation == null)
                {
                    StructuredIdsToCreate.Add(product.EntityLabel);
                    continue;
                }

                // Keeps only body representations that belong to an accepted context.
                var filtered = productRepresentation
                   .Where(r => IsInContext(Contexts, r)
                               && r.IsBodyRepresentation())
                   .ToList();

                //for IIfcElementAssembly in IFC4 representation could be in IIfcElementAssembly itself or in underlying items
                if (product is IIfcElementAssembly && !filtered.Any())
                {
                    StructuredIdsToCreate.Add(product.EntityLabel);
                    continue;
                }

                if (product is IIfcSite && !filtered.Any())
                {
                    StructuredIdsToCreate.Add(product.EntityLabel);
                    continue;
                }

                // A product whose representations are all 2D becomes structural. A product with
                // some other non-body representation is left out of both lists, although its
                // properties and hierarchy were already recorded.
                if (!filtered.Any())
                {
                    //it may contain 2D profiles
                    var is2D = productRepresentation.All(r => r.Is2DRepresentation());

                    if (is2D)
                    {
                        StructuredIdsToCreate.Add(product.EntityLabel);
                    }

                    continue;
                }

                // The entry is created even if no item passes below. A product whose body holds
                // only geometric sets or non-body mapped items is therefore still listed for
                // creation, with an empty item list.
                ProductShapeIdsToRepresentationsMap[product.EntityLabel] = new List<(int, int)>();

                ProductGlobalIdToEntityId[product.GlobalId] = product.EntityLabel;

                foreach (var openingRepresentation in filtered)
                {
                    IIfcGeometricRepresentationContext contextOfItems = null;

                    if (openingRepresentation is IIfcShapeRepresentation shapeRepresentation)
                    {
                        contextOfItems = shapeRepresentation.ContextOfItems as IIfcGeometricRepresentationContext;
                    }

                    var items = openingRepresentation.Items.Where(i => !(i is IIfcGeometricSet));

                    foreach (var item in items)
                    {
                        if (item is IIfcMappedItem mappedItem)
                        {
                            ProcessMappedItem(mappedItem, product.EntityLabel);
                        }
                        else
                        {

                            // -1 marks an item used directly rather than through a mapped item;
                            // GetMappedTransformation then gives identity.
                            ProductShapeIdsToRepresentationsMap[product.EntityLabel].Add((item.EntityLabel, -1));
                            if (contextOfItems != null)
                            {
                                _geometricItemToGeometricContextMap[item.EntityLabel] = contextOfItems.EntityLabel;
                            }
                        }
                    }
                }
            }

            // This second pass runs after the first, so every property and hierarchy entry exists
            // before products are indexed and compared.
            var productsByGlobalId = new Dictionary<IfcGloballyUniqueId, IIfcProduct>();

            foreach (var product in Model.Instances.OfType<IIfcProduct>(true))
            {
                IndexIfcObject(product);

                // A product may not reuse the project's GlobalId.
                if (Project.GlobalId == product.GlobalId)
                {
                    throw new InvalidOperationException($"Invalid IFC: entity with GlobalId {product.GlobalId} is not unique (#{product.EntityLabel}, #{Project.EntityLabel})");
                }

                // A repeated GlobalId is tolerated only when the two products compare equal. Both
                // sides read from this context, and the hierarchy check looks up the same GlobalId
                // key for both, so only attributes, placement, styles and geometry can tell them
                // apart.
                if (productsByGlobalId.TryGetValue(product.GlobalId, out var existingProduct)
                    && !ProductsAreEqual(product, existingProduct, this, this))
                {
                    throw new InvalidOperationException($"Invalid IFC: entity with GlobalId {product.GlobalId} is not unique (#{product.EntityLabel}, #{existingProduct.EntityLabel})");
                }

                productsByGlobalId[product.GlobalId] = product;
            }

            ProductIdsToCreate = ProductShapeIdsToRepresentationsMap.Keys.ToList();
        }

        /// <summary>
        /// Records the body items behind a mapped item for a product, recursing through nested
        /// mapped items. Each item is paired with the label of the mapped item that directly
        /// contains it, so an item two levels down is paired with the inner mapped item, not the
        /// outer one. A mapped representation that is not a body is ignored along with everything
        /// beneath it, and its context is not checked with IsInContext.
        /// </summary>
        private void ProcessMappedItem(IIfcMappedItem mappedItem, int productId)
        {
            if (!mappedItem.MappingSource.MappedRepresentation.IsBodyRepresentation())
            {
                return;
            }

            var representation = mappedItem.MappingSource.MappedRepresentation;

            IIfcGeometricRepresentationContext contextOfItems = null;

            if (representation is IIfcShapeRepresentation shapeRepresentation)
            {
                contextOfItems = shapeRepresentation.ContextOfItems as IIfcGeometricRepresentationContext;
            }

            foreach (var innerItem in representation.Items)
            {
                if (innerItem is IIfcMappedItem mappedItemInner)
                {
                    ProcessMappedItem(mappedItemInner, productId);
                    continue;
                }

                if (innerItem == null || innerItem is IIfcGeometricSet)
                {
                    continue;
                }

                var shapeId = innerItem.EntityLabel;

                // An item reached through several mapped items keeps only the last one here, since
                // the map holds one value per item.
                MappedItemToRepresentationMap[shapeId] = mappedItem.EntityLabel;

                // Also creates the product's entry when the product is not yet in the map.
                if (ProductShapeIdsToRepresentationsMap.ContainsKey(productId))
                {
                    ProductShapeIdsToRepresentationsMap[productId].Add((shapeId, mappedItem.EntityLabel));
                }
                else
                {
                    ProductShapeIdsToRepresentationsMap[productId] = new List<(int, int)> { (shapeId, mappedItem.EntityLabel) };
                }

                if (contextOfItems != null)
                {
                    _geometricItemToGeometricContextMap[innerItem.EntityLabel] = contextOfItems.EntityLabel;
                }
            }
        }

        /// <summary>
        /// Keys every product with geometry and every structural product by GlobalId. IfcProductKey
        /// equality ignores the label, so sets built here compare two models by GlobalId.
        /// </summary>
        private HashSet<IfcProductKey> GetProductIds()
        {
            var productMap = new HashSet<IfcProductKey>(ProductShapeIdsToRepresentationsMap.Keys.Select(x => new IfcProductKey(((IIfcProduct)Model.Instances[x]).GlobalId, x)));
            var structuralProducts = StructuredIdsToCreate.Select(x => new IfcProductKey(((IIfcProduct)Model.Instances[x]).GlobalId, x));
            productMap.UnionWith(structuralProducts);
            return productMap;
        }

        /// <summary>
        /// Keys grids the same way.
        /// </summary>
        private HashSet<IfcProductKey> GetGridIds()
        {
            return new HashSet<IfcProductKey>(GridsIds.Select(x => new IfcProductKey(((IIfcProduct)Model.Instances[x]).GlobalId, x)));
        }

        public IIfcProduct GetProductById(int entityLabel)
        {
            return Model.Instances[entityLabel] as IIfcProduct;
        }

        /// <summary>
        /// Compares this context, built from a newer model, with one built from an older model, and
        /// replaces the full create lists with only the differences. Products present only here, or
        /// present in both models but unequal, go into ProductIdsToCreate. Products present only in
        /// the old model, removed grids, and a project whose GlobalId changed are added to
        /// oldContext.IdsToDelete. Both contexts must already be initialized.
        /// </summary>
        public void FindDifference(BimParsingContext oldContext)
        {
            // The project is written again only when attribute comparison reports changes or the
            // deep differ finds it unequal.
            WriteProject = false;
            ProductIdsToCreate.Clear();

            var objectDiffer = new IfcDeepObjectDiffer();
            var oldProject = oldContext.Project;

            var attributesCurrent = BimIfcAttributeReader.GetAttributesByType(Project, this, IgnoreEmptyProperties);
            var attributesOld = BimIfcAttributeReader.GetAttributesByType(oldProject, oldContext, IgnoreEmptyProperties);

            if (IfcNodeChangeAnalyzer.Compare(attributesCurrent.ToArray(), attributesOld.ToArray(), out var output))
            {
                if (output.Any())
                {
                    WriteProject = true;
                }
            }

            WriteProject = WriteProject || !objectDiffer.AreEqual(Project, oldProject);

            if (oldProject.GlobalId != Project.GlobalId)
            {
                oldContext.IdsToDelete.Add(oldProject.EntityLabel);
            }

            var currentProductIds = GetProductIds();
            var oldProductIds = oldContext.GetProductIds();

            // Except matches keys by GlobalId. The first result holds keys that exist only in the
            // current model, which go to ProductIdsToCreate; the second holds keys that exist only
            // in the old model, which are queued for deletion on the old context with their old
            // labels.
            var deletedProductIds = currentProductIds.Except(oldProductIds);
            var createdProductIds = oldProductIds.Except(currentProductIds);

            var currentGrids = GetGridIds();
            var oldGrids = oldContext.GetGridIds();

            // Only removed grids are handled; grids that are new in the current model are not
            // added to either list here.
            var deletedGrids = oldGrids.Except(currentGrids);

            oldContext.IdsToDelete.AddRange(createdProductIds.Select(x => x.EntityId));
            oldContext.IdsToDelete.AddRange(deletedGrids.Select(x => x.EntityId));

            ProductIdsToCreate.AddRange(deletedProductIds.Select(x => x.EntityId));

            // Intersect yields elements of the first set, so guid.EntityId is the product's label
            // in the current model.
            var modifiedAndCreatedProducts = currentProductIds.Intersect(oldProductIds);

            foreach (var guid in modifiedAndCreatedProducts)
            {
                // HashSet.TryGetValue returns the stored element equal to the probe, which
                // recovers each side's own label. Example: GlobalId G at #100 in the old model and
                // #250 here loads #100 from oldContext and #250 from this context, and #250 is
                // queued if the two differ.
                var newPresent = currentProductIds.TryGetValue(guid, out var valueNew);
                var oldPresent = oldProductIds.TryGetValue(guid, out var valueOld);

                if (newPresent && oldPresent)
                {
                    var oldProduct = oldContext.GetProductById(valueOld.EntityId);
                    var newProduct = GetProductById(valueNew.EntityId);

                    if (!ProductsAreEqual(newProduct, oldProduct, this, oldContext))
                    {
                        ProductIdsToCreate.Add(guid.EntityId);
                    }
                }
                else
                {
                    _logger.Warn($"Cant find one of EntityLabel - Old:{valueOld?.EntityId}, New:{valueNew?.EntityId}");
                }
            }

            // Structural products are not re-created after a diff; only the products listed above
            // are.
            StructuredIdsToCreate.Clear();
        }

        /// <summary>
        /// Compares two products across contexts, cheapest checks first, and returns false at the
        /// first difference: hierarchy parent, then attributes, placement, styles and geometry. The
        /// new product's parent is read from this context.
        /// </summary>
        private bool ProductsAreEqual(IIfcProduct newProduct, IIfcProduct oldProduct, BimParsingContext newContext,
            BimParsingContext oldContext)
        {
            var objectDiffer = new IfcDeepObjectDiffer();

            // Hierarchy
            oldContext.ChildToParentHierarchy.TryGetValue(oldProduct.GlobalId, out var oldChildParentHierarchy);
            ChildToParentHierarchy.TryGetValue(newProduct.GlobalId, out var newChildParentHierachy);

            // Compares parent GlobalIds; a product absent from both hierarchies has default values
            // on both sides and passes this check.
            if (oldChildParentHierarchy != newChildParentHierachy)
            {
                return false;
            }

            // Product attributes
            if (!objectDiffer.AreAttributesEqual(newProduct, oldProduct, this, oldContext).Equals(IfcDifferenceType.None))
            {
                return false;
            }

            // Placement
            var placementCurrent = BimPlacementTree.GetTransform(newProduct, this);
            var placementOld = BimPlacementTree.GetTransform(oldProduct, oldContext);

            // Placements are compared as computed transforms, each taken from its own context's
            // placement tree.
            if (!placementCurrent.Equals(placementOld))
            {
                return false;
            }

            // Material/color
            if (!objectDiffer.AreStylesEqual(newProduct, oldProduct, this, oldContext).Equals(IfcDifferenceType.None))
            {
                return false;
            }

            // Geometry
            if (!objectDiffer.AreGeometryEqual(newProduct, oldProduct, this, oldContext).Equals(IfcDifferenceType.None))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts IFC compound plane-angle components to decimal degrees: [0] degrees, [1]
        /// minutes, [2] seconds, and an optional [3] that is divided by 1000000 and added to the
        /// seconds. Example: {51, 30, 36, 500000} gives 51 + 30/60 + (36 + 0.5)/3600 ≈ 51.510139.
        /// Arrays shorter than three elements throw.
        /// </summary>
        private static double ConvertLatLonComponentsToDouble(long[] components)
        {
            var degs = (double)components[0];
            var mins = (double)components[1] / 60;
            var sign = components.Length > 3 ? components[3] : 0;
            var secs = ((double)components[2] + ((double)sign / 1000000.0)) / 3600;
            return degs + mins + secs;
        }

        /// <summary>
        /// Returns the parent GUID from the hierarchy when one is recorded, otherwise the GlobalId
        /// of the product's spatial container, otherwise the Others node GUID.
        /// </summary>
        public Guid GetParentGuid(string guid, IPersist ifcObject)
        {
            var product = ifcObject as IIfcProduct;
            IfcGloballyUniqueId? parentGuid;
            if (ChildToParentHierarchy.TryGetValue(guid, out var knownParent))
            {
                parentGuid = knownParent;
            }
            else
            {
                parentGuid = product?.IsContainedIn?.GlobalId;
            }

            return parentGuid.HasValue ? IfcGuid.FromIfcGuid(parentGuid.Value) : _othersNode.Guid;
        }

        /// <summary>
        /// Writes the object's common and attribute property sets to the search index; does nothing
        /// when there is no indexer.
        /// </summary>
        private void IndexIfcObject(IIfcRoot ifcObject)
        {
            if (_searchIndexer == null)
            {
                return;
            }

            var properties = GetPropertiesToIndex(ifcObject, out var elementId);
            _searchIndexer.IndexProperties(elementId, properties, PropertiesContext.PropertiesTypesCache);
        }

        /// <summary>
        /// Builds a common set of identity properties: model part id and name, the GlobalId in both
        /// forms, the name, the IFC type and the parent id. The attribute sets read for the object
        /// follow it. The parent id comes from GetParentGuid, so parentless objects point at the
        /// Others node.
        /// </summary>
        private IReadOnlyCollection<ElementPropertySet> GetPropertiesToIndex(IIfcRoot ifcObject, out Guid elementId)
        {
            var properties = new List<ElementProperty>();
            var globalId = ifcObject.GlobalId.ToString();
            elementId = IfcGuid.FromIfcGuid(globalId);

            properties.Add(new ElementProperty { Name = PropertyNames.ModelPartId, Value = _parsingArgs.ModelPartId });
            properties.Add(new ElementProperty { Name = PropertyNames.ModelPartName, Value = _parsingArgs.ModelPartName });
            properties.Add(new ElementProperty { Name = PropertyNames.GlobalId, Value = globalId });
            properties.Add(new ElementProperty { Name = PropertyNames.GlobalIdReadable, Value = elementId });
            properties.Add(new ElementProperty { Name = PropertyNames.Name, Value = ifcObject.Name.ToString() });
            properties.Add(new ElementProperty { Name = PropertyNames.Type, Value = ifcObject.ExpressType.ExpressName });
            properties.Add(new ElementProperty { Name = PropertyNames.ParentId, Value = GetParentGuid(globalId, ifcObject) });

            var commonPropertySet = new ElementPropertySet
            {
                Name = PropertyNames.CommonPropertiesCategory,
                Properties = properties.ToArray()
            };
            var result = new List<ElementPropertySet> { commonPropertySet };
            result.AddRange(BimIfcAttributeReader.GetAttributesByType(ifcObject, this, IgnoreEmptyProperties));
            return result;
        }

        /// <summary>
        /// Converts the hierarchy to GUID pairs for indexing, dropping entries whose parent is
        /// null, such as the project's.
        /// </summary>
        private IReadOnlyDictionary<Guid, Guid> HierarchyIfcGuidsToGuids()
        {
            return ChildToParentHierarchy
               .Where(x => x.Value.Value != null)
               .ToDictionary(
                    x => IfcGuid.FromIfcGuid(x.Key),
                    x => IfcGuid.FromIfcGuid(x.Value));
        }

        /// <summary>
        /// For each child, writes a PartOf property for every ancestor by following parent links
        /// until one has no parent entry. Example: door → wall → storey → building gives the door
        /// PartOf values for the wall, the storey and the building.
        /// </summary>
        public static void IndexContext(IModelPartSearchIndexer indexer, IReadOnlyDictionary<Guid, Guid> childToParentHierarchy)
        {
            foreach (var item in childToParentHierarchy)
            {
                var entityId = item.Key;
                var parentId = item.Value;
                var properties = new HashSet<ElementProperty> { GetPartOfElementProperty(parentId) };
                while (childToParentHierarchy.TryGetValue(parentId, out var newParentIdValue))
                {
                    properties.Add(GetPartOfElementProperty(newParentIdValue));
                    parentId = newParentIdValue;
                }

                var commonPropertySet = new ElementPropertySet
                {
                    Name = PropertyNames.CommonPropertiesCategory,
                    Properties = properties.ToArray()
                };
                var properyList = new List<ElementPropertySet> { commonPropertySet };
                indexer.IndexProperties(entityId, properyList);
            }
        }

        private static ElementProperty GetPartOfElementProperty(Guid parentIdValue)
        {
            return new ElementProperty { Name = PropertyNames.PartOf, Value = parentIdValue };
        }

        /// <summary>
        /// Does nothing without an indexer; otherwise indexes the ancestor chain of every hierarchy
        /// entry.
        /// </summary>
        public void BuildIndexContext()
        {
            if(_searchIndexer == null)
            {
                return;
            }

            IndexContext(_searchIndexer, HierarchyIfcGuidsToGuids());
        }

        /// <summary>
        /// Adds a single representation status property to an element's index entry; does nothing
        /// without an indexer.
        /// </summary>
        public void IndexRepresentationStatus(Guid elementId, string representationStatusValue)
        {
            if (_searchIndexer== null)
            {
                return;
            }

            var representationProperty = new ElementProperty { Name = PropertyNames.RepresentationStatus, Value = representationStatusValue };
            var commonPropertySet = new ElementPropertySet
            {
                Name = PropertyNames.CommonPropertiesCategory,
                Properties = new[] { representationProperty }
            };
            var result = new[] { commonPropertySet };
            _searchIndexer.IndexProperties(elementId, result);
        }

        /// <summary>
        /// Safe to call more than once. It disposes the indexer if it is disposable, then every
        /// solid still in FeaturesCache, and clears the cache. Model is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            (_searchIndexer as IDisposable)?.Dispose();

            foreach (var cachedFeature in FeaturesCache)
            {
                cachedFeature.Value.Dispose();
            }

            FeaturesCache.Clear();
            _disposed = true;
        }

        /// <summary>
        /// Key for the product sets in FindDifference. Equality and hashing use only the GlobalId,
        /// while EntityId carries the label from whichever model the key was built in.
        /// </summary>
        private class IfcProductKey
        {
            public bool Equals(IfcProductKey other)
            {
                if (ReferenceEquals(null, other))
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return Key.Equals(other.Key);
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                // Requires exactly the same runtime type, so an instance of a derived type never
                // equals a base instance.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((IfcProductKey)obj);
            }

            /// <summary>
            /// Must agree with Equals, so only Key feeds the hash.
            /// </summary>
            public override int GetHashCode()
            {
                return Key.GetHashCode();
            }

            public static bool operator ==(IfcProductKey left, IfcProductKey right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(IfcProductKey left, IfcProductKey right)
            {
                return !Equals(left, right);
            }

            public IfcProductKey(IfcGloballyUniqueId key, int entityId)
            {
                Key = key;
                EntityId = entityId;
            }

            public IfcGloballyUniqueId Key { get; set; }
            public int EntityId { get; set; }
        }

        /// <summary>
        /// One element/feature pair collected by GetOpeningsAndProjections before grouping.
        /// </summary>
        struct ElementWithFeature
        {
            internal IIfcElement Element;
            internal IIfcFeatureElement Feature;
        }
    }
}
