/*
 * Loads one IFC model revision into lookup tables keyed by entity label or GlobalId, then answers
 * queries about geometry items, transforms, colours, units, properties and materials, and works
 * out which products changed against an older revision. Initialize must run first: it picks the
 * geometric representation contexts, derives the precision and placement tree, and then runs a
 * fixed series of indexing passes that fill the shared dictionaries. Later passes and the public
 * queries read what earlier passes wrote; for example, property building needs the relationship
 * and unit tables. FindDifference compares two initialized contexts, filling ProductIdsToCreate on
 * this one and IdsToDelete on the old one. Feature solids are shared through a reference-counted
 * cache, and Dispose releases whatever is still held in it.
 */
using Xbim.Ifc2x3.Interfaces;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc.IfcParsingContext;

using log4net;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.Metadata;
using Xbim.Ifc;
using Xbim.Ifc4;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.PresentationDefinitionResource;
using Xbim.Ifc4.PresentationOrganizationResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.SharedBldgElements;
using Xbim.Ifc4.UtilityResource;
using Xbim.Tessellator;
using Xbim.IO.Memory;
using IfcTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.Bim.ParserIfc.IfcAttributes;
using Welletec.Pilot.Bim.ParserIfc.IfcStyling;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimServer.ParserIfc.IfcDiffer;
using Welletec.Pilot.DataClasses;
using NetC3D_PInv;

/// <summary>
/// The basic class holding the information about the last revision of the model being processed.
/// </summary>
public class BimParsingContext : IDisposable
{
    /// <summary>
    /// Set by Dispose so that the cached solids are disposed at most once, even when Dispose is
    /// called repeatedly.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Instance logger given to the constructor, used for initialization failures and diff reports;
    /// the static LogInfo and LogWarning helpers write to the global Serilog logger instead.
    /// </summary>
    private readonly ILog _logger;

    /// <summary>
    /// Initializes and returns a <see cref="IfcRepresentationContextCollection"/> with Body Representations defined that match the specified parameters
    /// </summary>
    /// <param name="model"></param>
    /// <param name="contextType"></param>
    /// <param name="requiredContextIdentifier"></param>
    /// <returns></returns>
    public static IfcRepresentationContextCollection InitContext(IModel model, string contextType = "model",
        string requiredContextIdentifier = null)
    {
        // Picks contexts in falling-back stages. First it tries sub-contexts and their parents
        // whose ContextType matches contextType or "design", narrowed by identifier when one is
        // required. Next it tries any geometric context of type design or model. Last it takes
        // every geometric context. The returned collection is empty only when the model has no
        // geometric representation context at all.
        var contexts = new IfcRepresentationContextCollection();

        // At this point the candidates are only sub-contexts; their distinct parent contexts are
        // appended next, so a top-level context with no sub-context is not a candidate in this
        // first stage.
        var parentCntext = new List<IIfcGeometricRepresentationContext>();
        parentCntext.AddRange(model.Instances.OfType<IIfcGeometricRepresentationSubContext>());
        var parentCntextFiltered = parentCntext.OfType<IIfcGeometricRepresentationSubContext>()
            .Select(x => x.ParentContext).Distinct().ToList();
        parentCntext.AddRange(parentCntextFiltered);

        // The comparison ignores case, so "Model", "MODEL" and "model" all match; "design" is
        // accepted alongside whatever contextType the caller asked for.
        List<IIfcGeometricRepresentationContext> modelContexts = parentCntext.Where(c =>
                String.Compare(c.ContextType, contextType, true) == 0 ||
                String.Compare(c.ContextType, "design", true) == 0)
            .ToList();
        if (requiredContextIdentifier != null)
        {
            if (modelContexts.Any())
            {
                // This is a substring test in one direction: the lowered required identifier must
                // contain the context's lowered identifier. So a required "Body" matches a context
                // identified "body", and also one identified "Bod".
                var modelContextsWithIdentifiers = modelContexts
                    .Where(c => c.ContextIdentifier.HasValue && requiredContextIdentifier.ToLower()
                        .Contains(c.ContextIdentifier.Value.ToString().ToLower())).ToList();
                // If no context passes the identifier filter, the unfiltered type matches are kept
                // rather than leaving the list empty.
                if (modelContextsWithIdentifiers.Any())
                {
                    modelContexts = modelContextsWithIdentifiers;
                }
            }
        }

        // switch to old behaviour of just getting all Model contexts
        if (!modelContexts.Any())
        {
            // Second stage searches every geometric context in the model, not only sub-contexts
            // and their parents, and ignores the contextType argument in favour of "design" or
            // "model".
            modelContexts = model.Instances.OfType<IIfcGeometricRepresentationContext>()
                .Where(c =>
                    String.Compare(c.ContextType, "design", true) == 0 ||
                    String.Compare(c.ContextType, "model", true) == 0)
                .ToList();
            if (modelContexts.Any())
            {
                LogInfo(typeof(BimParsingContext),
                    "Unable to find any Geometric Representation contexts with Context Type = {0} and Context Identifier = {1}, using Context Type = 'Design' instead. NB This does not comply with IFC 2x3 or greater, the schema is {2}",
                    contextType, requiredContextIdentifier, string.Join(",", model.Header.FileSchema.Schemas));
            }
            else
            {
                // Last stage accepts any geometric context whatever its type, so geometry can
                // still be matched in files that use other type names.
                modelContexts = model.Instances.OfType<IIfcGeometricRepresentationContext>().ToList();
                if (modelContexts.Any())
                {
                    // Concatenates each context type followed by a space, giving a message like
                    // "Plan Model "; the trailing space is trimmed when logged.
                    var contextTypeList = modelContexts.Aggregate("", (current, ctxt) => current + (ctxt.ContextType + " "));
                    // When every context type is null or blank, "$" is logged in place of an empty
                    // list.
                    if (string.IsNullOrWhiteSpace(contextTypeList)) contextTypeList = "$"; 
                    LogInfo(typeof(BimParsingContext),
                        "Unable to find any Geometric Representation contexts with Context Type = {0} and Context Identifier = {1}, using  available Context Types '{2}'. NB This does not comply with IFC 2x2 or greater",
                        contextType, requiredContextIdentifier, contextTypeList.TrimEnd(' '));
                }
                else
                {
                    LogWarning(typeof(BimParsingContext),
                        "Unable to find any Geometric Representation contexts in this file, it is illegal and does not comply with IFC 2x2 or greater");
                }
            }
        }

        // An empty collection is returned here; IsInContext treats an empty collection as
        // accepting every representation.
        if (!modelContexts.Any())
        {
            return contexts;
        }

        // Each chosen context is added individually; IsInContext later tests membership by the
        // context's entity label.
        foreach (var ctxt in modelContexts)
        {
            contexts.Add(ctxt);
        }
        return contexts;
    }

    /// <summary>
    /// Formats the message with string.Format, then logs it at Information level. An IPersistEntity
    /// argument adds its entity label and type name to the line; any other object contributes only
    /// the name of its runtime type.
    /// </summary>
    static void LogInfo(object entity, string format, params object[] args)
    {
        var str = string.Format(format, args);
        if (entity is IPersistEntity entityLabel)
            Serilog.Log.Logger.Information("GeomScene: #{entityLabel}={entityType} [{message}]", entityLabel.EntityLabel, entityLabel.GetType().Name, str);
        else
            Serilog.Log.Logger.Information("GeomScene: {entityType} [{message}]", entity.GetType().Name, str);
    }

    /// <summary>
    /// Same formatting as LogInfo, written at Warning level.
    /// </summary>
    static void LogWarning(object entity, string format, params object[] args)
    {
        var str = string.Format(format, args);
        if (entity is IPersistEntity entityLabel)
            Serilog.Log.Logger.Warning("GeomScene: #{entityLabel}={entityType} [{message}]", entityLabel.EntityLabel, entityLabel.GetType().Name, str);
        else
            Serilog.Log.Logger.Warning("GeomScene: {entityType} [{message}]", entity.GetType().Name, str);
    }

    /// <summary>
    /// Decides whether a representation's geometry should be used. An empty collection accepts
    /// everything. A representation with no ContextOfItems is rejected and logged. Otherwise the
    /// representation is accepted only if its context's label was added by InitContext, so a
    /// representation in a sub-context passes only if that sub-context itself was chosen.
    /// </summary>
    public static bool IsInContext(IfcRepresentationContextCollection contexts, IIfcRepresentation r)
    {
        if (!contexts.Any())
            return true;
        if (r.ContextOfItems == null)
        {
            LogWarning(r, "No Context found for this representation");
            return false;
        }
        return contexts.Contains(r.ContextOfItems.EntityLabel);
    }

    /// <summary>
    /// Filled while FillObjectData processes an IfcSite: true north from the chosen model context,
    /// the site placement offsets, and latitude, longitude and altitude. BuildProjectProperties
    /// reads the true north values from it.
    /// </summary>
    internal GeoData GeoData { get; set; } = new GeoData();
    /// <summary>
    /// Starts at zero. It takes the first processed site's placement offsets and is replaced by the
    /// first processed building's offsets; once a building has set it, sites no longer change it.
    /// </summary>
    internal VirtualOrigin VirtualOrigin { get; set; } = new VirtualOrigin();
    /// <summary>
    /// Starts at double.MaxValue so the first storey elevation always replaces it; it stays
    /// MaxValue when no storey has an elevation. BuildGridObject keeps only grids on a storey at
    /// this elevation.
    /// </summary>
    internal double MinElevation { get; set; } = double.MaxValue;
    /// <summary>
    /// Labels of every process and work control in the model, collected by GetTaskIds.
    /// </summary>
    internal HashSet<int> TasksIds { get; private set; } = new HashSet<int>();
    /// <summary>
    /// Labels of grids found by GetProductShapeIds. Grids skip shape processing; FindDifference
    /// compares these sets by label to find deleted grids.
    /// </summary>
    internal HashSet<int> GridsIds { get; private set; } = new HashSet<int>();
    /// <summary>
    /// Child GlobalId to parent GlobalId, built from many relationship kinds, with the project
    /// stored as the root whose parent is null. When a child appears in several relationships, the
    /// one enumerated last wins.
    /// </summary>
    internal Dictionary<IfcGloballyUniqueId, IfcGloballyUniqueId> ChildToParentHierarchy { get; } = new Dictionary<IfcGloballyUniqueId, IfcGloballyUniqueId>();
    /// <summary>
    /// IfcUnitEnum to Entity label
    /// </summary>
    internal Dictionary<IfcUnitEnum, int> NamedUnitCollection { get; private set; } = new Dictionary<IfcUnitEnum, int>();
    /// <summary>
    /// Product GlobalId to labels of property set definitions from both instance and type
    /// relationships. Lists are only appended to, so a label can occur more than once.
    /// </summary>
    internal Dictionary<IfcGloballyUniqueId, List<int>> ProductToPropertyMap { get; } = new Dictionary<IfcGloballyUniqueId, List<int>>();
    /// <summary>
    /// Element label to the labels of the openings and projections acting on it, including features
    /// inherited from the element's aggregating host. Built by GetOpeningsAndProjections.
    /// </summary>
    internal Dictionary<int, List<int>> OpeningsAndProjections { get; private set; } = new Dictionary<int, List<int>>();
    /// <summary>
    /// Aggregating object label to the labels of its child objects.
    /// </summary>
    internal Dictionary<int, List<int>> Decomposes { get; } = new Dictionary<int, List<int>>();
    /// <summary>
    /// Building element label to the labels of its coverings.
    /// </summary>
    internal Dictionary<int, List<int>> Coverings { get; } = new Dictionary<int, List<int>>();
    /// <summary>
    /// Related element label to the labels of the relating elements it is connected to; repeated
    /// connections are kept as duplicates.
    /// </summary>
    internal Dictionary<int, List<int>> Connections { get; } = new Dictionary<int, List<int>>();
    /// <summary>
    /// Element label to the labels of the ports connected to it.
    /// </summary>
    internal Dictionary<int, List<int>> Ports { get; } = new Dictionary<int, List<int>>();
    /// <summary>
    /// Related element label to the labels of the elements realizing its connections.
    /// </summary>
    internal Dictionary<int, List<int>> ConnectionsWithRealization { get; } = new Dictionary<int, List<int>>();
    /// <summary>
    /// Structural element label to the labels of its connected structural members.
    /// </summary>
    internal Dictionary<int, List<int>> StructuralConnections { get; } = new Dictionary<int, List<int>>();
    /// <summary>
    /// Label of an item found inside a mapped representation to the label of the mapped item that
    /// directly holds it. With nested mapping, the innermost mapped item is stored. When several
    /// mapped items share an item, the last one processed wins.
    /// </summary>
    internal Dictionary<int, int> MappedItemToRepresentationMap { get; } = new Dictionary<int, int>();
    /// <summary>
    /// Product label to its geometry items as pairs of item label and mapped item label; the second
    /// value is -1 when the item sits directly in the product's body representation.
    /// </summary>
    internal Dictionary<int, List<Tuple<int, int>>> ProductShapeIdsToRepresentationsMap { get; } = new Dictionary<int, List<Tuple<int, int>>>();
    /// <summary>
    /// Filled only for products that have at least one body representation in the chosen contexts.
    /// </summary>
    internal Dictionary<IfcGloballyUniqueId, int> ProductGlobalIdToEntityId { get; } = new Dictionary<IfcGloballyUniqueId, int>();
    /// <summary>
    /// products with body representations that have to be created, proxies or products with no body
    /// </summary>
    public List<int> StructuredIdsToCreate { get; set; } = new List<int>();
    /// <summary>
    /// products with body representations that have to be created, without proxies
    /// </summary>
    public List<int> ProductIdsToCreate { get; set; } = new List<int>();
    /// <summary>
    /// Filled on the older context by the newer context's FindDifference, holding labels from the
    /// old model that no longer exist.
    /// </summary>
    public List<int> IdsToDelete { get; set; } = new List<int>();


    /// <summary>
    /// IfcRepresentationItem to IfcPresentationStyle
    /// </summary>
    internal Dictionary<int, int> SurfaceStyles { get; private set; } = new Dictionary<int, int>();

    /// <summary>
    /// IfcRepresentationItem to IfcPresentationStyle withContext
    /// </summary>
    internal Dictionary<Tuple<int, int>, int> SurfaceStylesWithContext { get; private set; } = new Dictionary<Tuple<int, int>, int>();
    /// <summary>
    /// IfcObject to Material List
    /// </summary>
    internal Dictionary<int, BimStylesCollection> ProductMaterials
    {
        // ProductMaterials maps each product to the collection built from its
        // IfcRelAssociatesMaterial. A later association for the same product replaces the earlier
        // one, and every product of one association shares the same collection instance.
        get; private set;
    } = new Dictionary<int, BimStylesCollection>();

    /// <summary>
    /// IfcMaterial* to IfcPresentationStyle
    /// </summary>
    internal Dictionary<int, int> MaterialToStyleMap { get; private set; } = new Dictionary<int, int>();
    /// <summary>
    /// IfcMaterial to List<IfcMaterialProperties>
    /// </summary>
    internal Dictionary<int, List<int>> MaterialProperties { get; private set; } = new Dictionary<int, List<int>>();

    /// <summary>
    /// Tessellated item label to the indexed colour map applied to it; a later map for the same
    /// item replaces an earlier one.
    /// </summary>
    internal Dictionary<int, IIfcIndexedColourMap> TessellationToIndexedColourMap { get; private set; } =
        new Dictionary<int, IIfcIndexedColourMap>();

    /// <summary>
    /// Shared with BimPlacementTree.GetMappedTransformation so that mapped item transforms are
    /// computed once per key.
    /// </summary>
    internal Dictionary<int, XbimMatrix3D> TransformationCache { get; } = new Dictionary<int, XbimMatrix3D>();
    /// <summary>
    /// Feature label to a solid that is kept only while more than one element still needs that
    /// feature; see AddCache and TryGetCache. Solids still held here are disposed by Dispose.
    /// </summary>
    internal Dictionary<int, Net.MbSolid> FeaturesCache { get; } = new Dictionary<int, Net.MbSolid>();
    /// <summary>
    /// Feature label to the number of element and feature pairs that reference it, set by
    /// GetOpeningsAndProjections and counted down by TryGetCache.
    /// </summary>
    internal Dictionary<int, int> OpeningsCounters { get; private set; } = new Dictionary<int, int>();
    internal HashSet<Guid> MeshCache { get; private set; } = new HashSet<Guid>();
    /// <summary>
    /// Product label to a flat list of properties taken from property sets, quantity sets and
    /// entity attributes; BuildProperties groups this list by property set name.
    /// </summary>
    internal Dictionary<int, List<PropertyItem>> PropertiesMap = new Dictionary<int, List<PropertyItem>>();

    /// <summary>
    /// Only stores its arguments; no parsing happens until Initialize is called.
    /// </summary>
    public BimParsingContext(IModel model, DateTime revision, ILog logger)
    {
        Model = model;
        Revision = revision;
        _logger = logger;
    }

    /// <summary>
    /// The model all entity labels in this context refer to; labels from another context's model
    /// must not be resolved here.
    /// </summary>
    public IModel Model { get; set; }
    /// <summary>
    /// Set by Initialize to the first IfcProject found; null until then.
    /// </summary>
    internal IIfcProject Project { get; set; }
    /// <summary>
    /// Contexts chosen by Initialize for the "model" type. They filter body representations and
    /// supply true north for sites.
    /// </summary>
    private IfcRepresentationContextCollection Contexts { get; set; }
    /// <summary>
    /// Built in Initialize with the adjustWcs flag.
    /// </summary>
    internal BimPlacementTree PlacementTree { get; private set; }
    internal BimTessellationCreator TessellationCreator { get; private set; }
    internal DateTime Revision { get; }
    /// <summary>
    /// Copied from the optimization parameters in Initialize.
    /// </summary>
    internal bool FillWindowsByDefault { get; set; }
    /// <summary>
    /// Stays true for a first load; FindDifference clears it and sets it again only when the
    /// project differs from the old one.
    /// </summary>
    internal bool WriteProject { get; set; } = true;
    /// <summary>
    /// skip empty attributes during parsing
    /// </summary>
    internal bool IgnoreEmptyProperties { get; set; } = true;

    /// <summary>
    /// Model precision divided by the length-to-millimetres conversion factor.
    /// </summary>
    internal double PRECISION { get; set; } = 1e-6;
    /// <summary>
    /// Returns the value computed in Initialize; before Initialize it is the default 1e-6.
    /// </summary>
    public double GetPrecision()
    {
        return PRECISION;
    }

    /// <summary>
    /// Returns true when every step succeeds. A missing project, or any exception, returns false
    /// with ex set; exceptions are also logged. Dictionaries already filled before a failure keep
    /// their partial contents.
    /// </summary>
    public bool Initialize(bool adjustWcs, OptimizationParams optimizationParams, out Exception ex)
    {
        ex = null;
        try
        {
            // Contexts must be chosen before GetProductShapeIds, which filters body
            // representations through them, and before sites are processed for true north.
            Contexts = InitContext(Model, "model");

            // Converts the model precision into millimetre terms. A metre model with precision
            // 1e-5 gives 1e-5 / (1 * 1000) = 1e-8; a millimetre model, with conversion factor
            // 0.001, gives 1e-5 / 1 = 1e-5.
            PRECISION = Model.ModelFactors.Precision / (Model.ModelFactors.LengthToMetresConversionFactor * 1000);
            // The tessellation creator receives the precision, so it is created only after the
            // precision is computed.
            TessellationCreator = new BimTessellationCreator(PRECISION);

            IgnoreEmptyProperties = optimizationParams.IgnoreEmptyAttributes;
            FillWindowsByDefault = optimizationParams.FillWindowMaterialByDefault;

            // Built before the indexing passes that follow.
            PlacementTree = new BimPlacementTree(Model, adjustWcs);

            // Only the first project is used; the units and the hierarchy root both come from it.
            Project = Model.Instances.FirstOrDefault<IIfcProject>();
            if (Project == null)
            {
                ex = new InvalidOperationException("IfcProject is missing");
                return false;
            }

            // Makes the project the hierarchy root with a null parent. A later relationship
            // listing the project as a child would replace this entry.
            ChildToParentHierarchy[Project.GlobalId] = null;

            // The order of these passes matters. Units and relationships must exist before
            // GetProductShapeIds, which builds properties per product, reads ProductToPropertyMap
            // and looks up default units.
            GetUnits();
            GetRelationships();
            GetTaskIds();
            GetOpeningsAndProjections();
            GetProductMaterialsAndStyles();
            // GetRepresentationStyles inserts with Add, so it runs while SurfaceStyles is still
            // empty. GetMaterialTable, which runs after it, writes with the indexer and may
            // overwrite those entries.
            GetRepresentationStyles();
            GetMaterialPropertiesMap();
            GetMaterialTable();
            // Also fills PropertiesMap, MinElevation, GridsIds and StructuredIdsToCreate as it
            // walks the products.
            GetProductShapeIds();
            GetIndexedColourMaps();

            return true;
        }
        catch (Exception e)
        {
            // The exception is also passed back to the caller; whatever was indexed before it
            // stays in place.
            ex = e;
            _logger.Error("Unexpected failure during context initialization", e);
            return false;
        }
    }

    /// <summary>
    /// Resolves the definition labels stored for the product. Each label is cast with as, so the
    /// list has one entry per stored label and null where the instance is not a property set, such
    /// as an element quantity. An unknown GlobalId gives an empty list.
    /// </summary>
    public List<IIfcPropertySet> GetProductProperties(IfcGloballyUniqueId id)
    {
        if (!ProductToPropertyMap.ContainsKey(id))
        {
            return new List<IIfcPropertySet>();
        }

        return ProductToPropertyMap[id].Select(x => Model.Instances[x] as IIfcPropertySet).ToList();
    }

    /// <summary>
    /// Factor from model length units to millimetres: 1 for a millimetre model and 1000 for a metre
    /// model.
    /// </summary>
    public double GetScaleFactor()
    {
        return Model.ModelFactors.LengthToMetresConversionFactor * 1000;
    }

    /// <summary>
    /// Flattens a grid's axes into GridObject data. Returns null for a grid that is not contained
    /// in any structure, or whose containing storey's elevation is not MinElevation. It therefore
    /// depends on GetProductShapeIds having computed MinElevation.
    /// </summary>
    public GridObject BuildGridObject(IIfcGrid grid)
    {
        if (grid?.ContainedInStructure == null)
            return null;

        // Only the first containing structure that is a storey counts. A grid contained only in a
        // site or building gives null here and is kept.
        var structure = grid.ContainedInStructure.Select(x => x.RelatingStructure).FirstOrDefault(x => x is IIfcBuildingStorey) as IIfcBuildingStorey;
        if (structure != null && structure.Elevation.HasValue)
        {
            // The difference is compared against double.Epsilon, so in practice the elevations
            // must be exactly equal.
            if (Math.Abs(structure.Elevation.Value - MinElevation) > double.Epsilon)
                return null;
        }

        var gridObject = new GridObject
        {
            GridAxes = new List<GridAxis>(),
        };
        // U, V and W axes are concatenated in that order, skipping null entries.
        var axis = new List<IIfcGridAxis>();
        axis.AddRange(grid.UAxes.Where(x => x != null));
        axis.AddRange(grid.VAxes.Where(x => x != null));
        axis.AddRange(grid.WAxes.Where(x => x != null));
        foreach (var axe in axis)
        {
            // Id is the axis's entity label; an axis with no tag gets the label "L".
            var newAxe = new GridAxis
            {
                Id = axe.EntityLabel,
                Label = axe.AxisTag ?? "L",
            };
            // A polyline is always typed Line whatever its point count. Data holds every
            // coordinate of every point in turn, so 2D points (0,0) and (10,0) give [0, 0, 10, 0].
            if(axe.AxisCurve is IIfcPolyline polyLine)
            {
                newAxe.Type = GridAxis.AxisType.Line;
                var data = new List<float>();
                foreach (var point in polyLine.Points)
                {
                    foreach (var coordinate in point.Coordinates)
                    {
                        data.Add((float)(double)coordinate.Value);
                    }
                }
                newAxe.Data = data.ToArray();
            }

            // Handled only when the indexed curve uses a 2D point list: two points give Line and
            // more give Polyline, with Data flattened the same way as for polylines.
            if(axe.AxisCurve is IIfcIndexedPolyCurve indexedPolyCurve && indexedPolyCurve.Points is IIfcCartesianPointList2D pointList2D)
            {
                newAxe.Type = pointList2D.CoordList.Count > 2 ? GridAxis.AxisType.Polyline : GridAxis.AxisType.Line;
                var data = new List<float>();
                foreach (var coords in pointList2D.CoordList)
                {
                    foreach (var coordinate in coords)
                    {
                        data.Add((float)(double)coordinate.Value);
                    }
                }
                newAxe.Data = data.ToArray();
            }

            // A circle is typed Arc. Data is [centre x, centre y, radius] only when its position
            // is a 2D placement; otherwise Data is left unset.
            if(axe.AxisCurve is IIfcCircle circle)
            {
                newAxe.Type = GridAxis.AxisType.Arc;
                if (circle.Position is IIfcAxis2Placement2D axis2Placement2D)
                {
                    var data = new List<float>();
                    foreach (var location in axis2Placement2D.Location.Coordinates)
                    {
                        data.Add((float)(double)location.Value);
                    }
                    data.Add((float)(double)circle.Radius.Value);
                    newAxe.Data = data.ToArray();
                }
            }

            // Axes with other curve kinds are still added, carrying only their Id and Label.
            gridObject.GridAxes.Add(newAxe);
        }

        return gridObject;
    }
    #region Helps
    /// <summary>
    /// Maps each named unit's UnitType to its label. ToDictionary throws on two units with the same
    /// UnitType; Initialize catches that and reports failure.
    /// </summary>
    private void GetUnits()
    {
        NamedUnitCollection = Project.UnitsInContext.Units.OfType<IIfcNamedUnit>().ToDictionary(x => x.UnitType, y => y.EntityLabel);
    }

    /// <summary>
    /// Returns the packed code of the project's default unit for the type, or 0 when the project
    /// defines no unit of that type.
    /// </summary>
    public short GetUnitByType(IfcUnitEnum type)
    {
        if (NamedUnitCollection.TryGetValue(type, out var instance))
        {
            var unit = Model.Instances[instance] as IIfcUnit;
            return GetUnitByInstance(unit);
        }
        return 0;
    }

    /// <summary>
    /// Packs a unit into a short: the unit code goes in the high byte and the SI prefix code in the
    /// low byte. Conversion-based and derived units carry no prefix. Named units that are neither
    /// SI nor conversion-based, and any unit of another kind, give 0.
    /// </summary>
    public short GetUnitByInstance(IIfcUnit unit)
    {
        if (unit is IIfcNamedUnit)
        {
            var ifcUnit = unit as IIfcSIUnit;
            if (ifcUnit != null)
            {
                // A missing prefix becomes 0.
                var siUnitPrefix = ifcUnit.Prefix.HasValue ? (short)BimUnitHelper.getPrefix(ifcUnit.Prefix.Value) : (short)0;
                // Because & binds tighter than |, the prefix is masked to its low 8 bits before
                // being ORed in. Unit code 3 with prefix code 2 gives (3 << 8) | 2 = 770.
                return (short)((short)BimUnitHelper.getUnit(ifcUnit.Name) << 8 | siUnitPrefix & 255);
            }

            var derivedUnit = unit as IIfcConversionBasedUnit;
            if (derivedUnit != null)
            {
                // The unit is looked up by the conversion unit's name text.
                return (short)((short)BimUnitHelper.getUnit((string)derivedUnit.Name.Value) << 8);
            }
            return 0;
        }
        var ifcDerivedUnit = unit as IIfcDerivedUnit;
        if (ifcDerivedUnit != null)
        {
            // Derived units are looked up by their UnitType rather than by name.
            return (short)((short)BimUnitHelper.getUnit(ifcDerivedUnit.UnitType) << 8);
        }
        return 0;
    }

    /// <summary>
    /// Returns a duplicate of the cached solid, so the caller owns what it gets and the cached copy
    /// stays intact. Each hit counts the feature's counter down; at zero the counter and the cache
    /// entry are both removed. Starting from 2, one hit leaves 1 and a second hit removes the
    /// entry. A miss returns null and changes nothing.
    /// </summary>
    public Net.MbSolid TryGetCache(int featureId)
    {

        Net.MbSolid result = null;
        if (FeaturesCache.TryGetValue(featureId, out var openingSolid))
        {
            // The duplicate is downcast to a solid before being wrapped as a new object.
            result = Net.MbSolid.CreateByNative(openingSolid.Duplicate(null).Downcast(Net.CstTypes.st_Solid), false);
            if (OpeningsCounters.TryGetValue(featureId, out int count))
            {
                count--;
                if (count == 0)
                {
                    OpeningsCounters.Remove(featureId);
                    FeaturesCache.Remove(featureId);
                }
                else
                {
                    OpeningsCounters[featureId] = count;
                }
            }
            
        }
        return result;
    }

    /// <summary>
    /// Stores the solid only when more than one element and feature pair still references the
    /// feature; the cache then owns it until Dispose. Otherwise the counter is dropped, so later
    /// TryGetCache calls miss at once and the caller keeps ownership. Storing again for the same
    /// feature replaces the previous solid.
    /// </summary>
    public void AddCache(int featureId, Net.MbSolid solid)
    {
        if (OpeningsCounters.TryGetValue(featureId, out int count) && count > 1)
        {
            FeaturesCache[featureId] = solid;
        }
        else
        {
            OpeningsCounters.Remove(featureId);
        }
    }

    /// <summary>
    /// Item2 of the key is the mapped item label, or -1 for a direct item, which yields the
    /// identity. The mapped item transform is multiplied by the product placement, in that order.
    /// </summary>
    public XbimMatrix3D GetRepresentationTransform(Tuple<int, int> entityId, IIfcProduct product)
    {
        var ifcTransform = BimPlacementTree.GetTransform(product, this);
        XbimMatrix3D mappedTransform = GetMappedTransformation(entityId.Item2);
        var mult = XbimMatrix3D.Multiply(mappedTransform, ifcTransform);
        return mult;
    }

    /// <summary>
    /// Tries the item's own style first, including styles reached through mapped items. Next it
    /// tries the style mapped to the product's material collection. If neither gives a colour, it
    /// falls back to a standard colour for the product's IFC type name.
    /// </summary>
    public uint GetIfcColor(int representationId, IIfcProduct product)
    {
        var style = GetRepresentationStyle(representationId, product.EntityLabel);
        if (style != null)
            return style.ToMaterialColor().ToUint();

        // Needs a non-empty material collection whose GetStyle result has an entry in
        // MaterialToStyleMap that resolves to a surface style.
        if (ProductMaterials.TryGetValue(product.EntityLabel, out var list) && list.Any() &&
            MaterialToStyleMap.TryGetValue(list.GetStyle(), out int surfaceStyle) &&
            Model.Instances[surfaceStyle] is IIfcSurfaceStyle productStyle)
        {
            return productStyle.ToMaterialColor().ToUint();
        }

        return BimIfcColors.ToUint(BimIfcColors.GetStandardColor(product.ExpressType.ExpressName));
    }

    /// <summary>
    /// The branches are exclusive. If the item has a direct SurfaceStyles entry that is not a
    /// surface style, the mapped item branches are not tried and null is returned. Otherwise it
    /// tries the style of the mapped item itself, and then a product-specific style keyed by
    /// (product label, mapped item label), which GetMaterialTable sets for material constituents.
    /// </summary>
    private IIfcSurfaceStyle GetRepresentationStyle(int representationId, int productId)
    {
        if (SurfaceStyles.TryGetValue(representationId, out int entityId))
        {
            if (Model.Instances[entityId] is IIfcSurfaceStyle entity)
                return entity;
        }
        else if (MappedItemToRepresentationMap.TryGetValue(representationId, out int repId)
            && SurfaceStyles.TryGetValue(repId, out int entityRepId))
        {
            if (Model.Instances[entityRepId] is IIfcSurfaceStyle entityRepStyle)
                return entityRepStyle;
        }
        else if (MappedItemToRepresentationMap.TryGetValue(representationId, out int repIdWithContext)
                 && SurfaceStylesWithContext.TryGetValue(new Tuple<int, int>(productId, repIdWithContext), out int surfaceStyleWithContext)
                 && Model.Instances[surfaceStyleWithContext] is IIfcSurfaceStyle entityRepStyleWithContext)
        {
            return entityRepStyleWithContext;
        }

        return null;
    }

    /// <summary>
    /// Non-positive labels, which includes the -1 marker for direct items, mean no mapping and give
    /// the identity.
    /// </summary>
    private XbimMatrix3D GetMappedTransformation(int mappedId)
    {
        if (mappedId <= 0)
        {
            return XbimMatrix3D.Identity;
        }

        var mapped = Model.Instances[mappedId] as IIfcMappedItem;
        return BimPlacementTree.GetMappedTransformation(mapped, TransformationCache);
    }

    /// <summary>
    /// Pairs every voided or projected element with its feature, and gives the same feature to each
    /// element aggregated under that host. For example, if wall #10 aggregates #11 and #12 and is
    /// voided by opening #20, the pairs are (#11,#20), (#12,#20) and (#10,#20).
    /// OpeningsAndProjections then maps each of 10, 11 and 12 to [20], and OpeningsCounters[20] is
    /// 3.
    /// </summary>
    private void GetOpeningsAndProjections()
    {
        // The HashSet-backed multi-value dictionary stores a repeated aggregate child only once
        // per parent.
        var aggregatesDict = XbimMultiValueDictionary<IIfcObjectDefinition, IIfcObjectDefinition>.Create<HashSet<IIfcObjectDefinition>>();
        foreach (var aggregates in Model.Instances.OfType<IIfcRelAggregates>())
        {
            foreach (var aggChild in aggregates.RelatedObjects)
            {
                aggregatesDict.Add(aggregates.RelatingObject, aggChild);
            }
        }

        // openings
        var openingProjectionsList = new List<ElementWithFeature>();
        
        // Only void relations where both the host and the opening have a representation are used.
        foreach (var openingRelation in Model.Instances.OfType<IIfcRelVoidsElement>().Where(r => r.RelatingBuildingElement != null 
                                                                                             && ((IIfcProduct)r.RelatingBuildingElement).Representation != null 
                                                                                             && r.RelatedOpeningElement != null 
                                                                                             && ((IIfcProduct)r.RelatedOpeningElement).Representation != null).ToList())
        {
            // Only direct children are added, one aggregation level deep, and only those that are
            // elements.
            if (aggregatesDict.TryGetValue(openingRelation.RelatingBuildingElement, out var children))
            {
                openingProjectionsList.AddRange(children.OfType<IIfcElement>()
                    .Select(childElement => new ElementWithFeature
                    {
                        Element = childElement,
                        Feature = openingRelation.RelatedOpeningElement
                    }));
            }

            openingProjectionsList.Add(new ElementWithFeature
            {
                Element = openingRelation.RelatingBuildingElement,
                Feature = openingRelation.RelatedOpeningElement
            });
        }

        // projections
        foreach (var projectionRelation in Model.Instances.OfType<IIfcRelProjectsElement>().Where(r => ((IIfcProduct)r.RelatingElement).Representation != null && ((IIfcProduct)r.RelatedFeatureElement).Representation != null).ToList())
        {
            // Projections inherit to aggregate children exactly as openings do.
            if (aggregatesDict.TryGetValue(projectionRelation.RelatingElement, out var children))
            {
                openingProjectionsList.AddRange(children.OfType<IIfcElement>()
                    .Select(childElement => new ElementWithFeature
                    {
                        Element = childElement,
                        Feature = projectionRelation.RelatedFeatureElement
                    }));
            }

            openingProjectionsList.Add(new ElementWithFeature
            {
                Element = projectionRelation.RelatingElement,
                Feature = projectionRelation.RelatedFeatureElement
            });
        }

        // Grouping is by element reference; a feature is listed twice for an element if the same
        // pair occurs twice.
        OpeningsAndProjections = openingProjectionsList
            .GroupBy(x => x.Element, y => y.Feature)
            .ToDictionary(group => group.Key.EntityLabel, group => group.Select(y => y.EntityLabel).ToList());

        // The counter counts pairs rather than distinct elements; it is the number of uses that
        // TryGetCache counts down.
        OpeningsCounters = openingProjectionsList.GroupBy(y => y.Feature, x => x.Element)
            .ToDictionary(group => group.Key.EntityLabel, group => group.Select(y => y.EntityLabel).Count());
    }

    /// <summary>
    /// Assigns presentation styles to materials, layers, profiles and constituents. The name route
    /// matches a named presentation style when the material has no representation of its own. The
    /// representation route uses the single style found in the material's definition
    /// representation. Constituents whose name matches a shape aspect also get per-product styles
    /// for that aspect's items.
    /// </summary>
    private void GetMaterialTable()
    {
        var ifcMaterialDefinitions = Model.Instances.OfType<IIfcMaterialDefinition>();
        //styles
        var namedStyles = Model.Instances.OfType<IIfcPresentationStyle>().Where(x => x.Name.HasValue).GroupBy(x => x.Name).ToDictionary(x => x.Key, y => y.First().EntityLabel);
        // Groups shape aspects by name and gathers every item of every representation of those
        // aspects. The sequences are evaluated lazily each time they are enumerated.
        var namedAspects = Model.Instances.OfType<IIfcShapeAspect>().Where(x => x.Name.HasValue).GroupBy(x => x.Name).ToDictionary(x => x.Key, y => y.SelectMany(z => z.ShapeRepresentations.SelectMany(x => x.Items)));

        // Maps the target to the style of the same name. When a shape aspect shares that name too,
        // every item of those aspects gets the style in SurfaceStyles, replacing any style found
        // earlier.
        bool SetStyleByNameLocal(string name, int targetId)
        {
            if (name != null && namedStyles.TryGetValue(new IfcLabel(name), out var styleId))
            {
                MaterialToStyleMap[targetId] = styleId;
            }
            if (name != null && namedStyles.TryGetValue(new IfcLabel(name), out var style)
                                  && namedAspects.TryGetValue(new IfcLabel(name), out var representationItems))
            {
                foreach (var representationItem in representationItems) // could be a single item or represent a whole product
                {
                    SurfaceStyles[representationItem.EntityLabel] = style;
                }
            }
            return false;
        }

        // Assigns a style only when exactly one style entry is found. No entries, or several,
        // including the same style reached twice, leave the target unmapped.
        void SetStyleByRepresentationLocal(int targetId, IEnumerable<IIfcMaterialDefinitionRepresentation> ifcMaterialDefinitions)
        {
            var styles = FindMaterialStyles(ifcMaterialDefinitions);
            if (styles.Count == 1)
                MaterialToStyleMap[targetId] = styles.First();
        }

        // For each item of the matching aspects and each product associated with the constituent,
        // records the single style under the key (product label, item label) in
        // SurfaceStylesWithContext.
        void SetStyleByAspectRepresentationLocal(IIfcMaterialConstituent ifcMaterial, IEnumerable<IIfcRepresentationItem> aspectRepres, IEnumerable<IIfcMaterialDefinitionRepresentation> ifcMaterialDefinitions)
        {
            var styles = FindMaterialStyles(ifcMaterialDefinitions);
            // Products come from the constituent set's associations when it has any, otherwise
            // from the constituent's own.
            var products = GetRelatedProduct(ifcMaterial);
            if (styles.Count == 1)
            {
                foreach (var asRep in aspectRepres)
                {
                    foreach (var prodId in products)
                    {
                        var productWithMapItemKey = new Tuple<int, int>(prodId, asRep.EntityLabel);
                        if (!SurfaceStylesWithContext.TryGetValue(productWithMapItemKey, out var style)
                            || style != styles.First())
                        {
                            SurfaceStylesWithContext[productWithMapItemKey] = styles.First();
                        }
                    }
                }
            }
        }

        foreach (var materialDefinition in ifcMaterialDefinitions)
        {
            switch (materialDefinition)
            {
                case IIfcMaterial material:
                    // The name route is used only when the material has no representation;
                    // otherwise the representation route decides.
                    if (material.Name != null && !material.HasRepresentation.Any())
                    {
                        SetStyleByNameLocal(material.Name, material.EntityLabel);
                    }
                    else
                    {
                        SetStyleByRepresentationLocal(material.EntityLabel, material.HasRepresentation);
                    }

                    break;
                case IIfcMaterialProfile profile:
                    // Uses the name route when the profile has a name and its material is null or
                    // has no representation. In the other branch a null material gives an empty
                    // representation list, so nothing is assigned.
                    if (profile.Name.HasValue && !(profile.Material?.HasRepresentation.Any() ?? false))
                    {
                        SetStyleByNameLocal(profile.Name.Value, profile.EntityLabel);
                    }
                    else
                    {
                        SetStyleByRepresentationLocal(profile.EntityLabel, profile.Material?.HasRepresentation ?? Array.Empty<IIfcMaterialDefinitionRepresentation>());
                    }

                    break;
                case IIfcMaterialConstituent constituent:
                    // A constituent may go through the aspect route and then also through the name
                    // or representation route below, so it can get both item styles and a material
                    // style.
                    if (constituent.Name.HasValue && namedAspects.TryGetValue(constituent.Name, out var repres))
                    {
                        SetStyleByAspectRepresentationLocal(constituent, repres, constituent.Material.HasRepresentation);
                    }
                    if (constituent.Name.HasValue && !constituent.Material.HasRepresentation.Any())
                    {
                        SetStyleByNameLocal(constituent.Name.Value, constituent.EntityLabel);
                    }
                    else
                    {
                        SetStyleByRepresentationLocal(constituent.EntityLabel, constituent.Material.HasRepresentation);
                    }

                    break;
                case IIfcMaterialLayer layer:
                    if (layer.Name.HasValue && !(layer.Material?.HasRepresentation.Any() ?? false))
                    {
                        SetStyleByNameLocal(layer.Name.Value, layer.EntityLabel);
                    }
                    else
                    {
                        SetStyleByRepresentationLocal(layer.EntityLabel, layer.Material?.HasRepresentation ?? Array.Empty<IIfcMaterialDefinitionRepresentation>());
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Maps each material's label to the labels of its extended properties, appending when the same
    /// material has several property objects. A property object of any other kind still creates an
    /// empty entry for its material.
    /// </summary>
    private void GetMaterialPropertiesMap()
    {
        foreach (var materialProperties in Model.Instances.OfType<IIfcMaterialProperties>())
        {
            if (materialProperties.Material != null)
            {
                if (!MaterialProperties.ContainsKey(materialProperties.Material.EntityLabel))
                {
                    MaterialProperties[materialProperties.Material.EntityLabel] = new List<int>();
                }

                var list = MaterialProperties[materialProperties.Material.EntityLabel];
                // The IFC2x3 extended material properties form is checked before the IFC4 extended
                // properties form.
                if (materialProperties is IIfcExtendedMaterialProperties extended)
                {
                    list.AddRange(extended.ExtendedProperties.Select(x => x.EntityLabel));
                }
                else if (materialProperties is IIfcExtendedProperties extendedProperties)
                {
                    list.AddRange(extendedProperties.Properties.Select(x => x.EntityLabel));
                }
            }
        }
    }

    /// <summary>
    /// Groups styled items by the item they style and takes the first surface style found across
    /// all of their styles. Items whose styles hold no surface style get no entry.
    /// </summary>
    private void GetRepresentationStyles()
    {
        foreach (var styledItems in Model.Instances.OfType<IIfcStyledItem>()
                     .Where(s => s.Item is not null)
                     .GroupBy(s => s.Item.EntityLabel))
        {
            var entityLabel = styledItems.Key;
            // The sequence is lazy; FirstOrDefault evaluates only as far as the first surface
            // style.
            var styles = styledItems.SelectMany(st => st.Styles.SelectMany(s => s.SurfaceStyles));

            var style = styles.FirstOrDefault();
            if (style is not null)
                SurfaceStyles.Add(entityLabel, style.EntityLabel);
        }
    }

    /// <summary>
    /// Indexes colour maps by the label of the tessellated item they are mapped to.
    /// </summary>
    private void GetIndexedColourMaps()
    {
        var styles = Model.Instances.OfType<IIfcIndexedColourMap>().Where(s => s.MappedTo is not null);
        foreach (var map in styles)
            TessellationToIndexedColourMap[map.MappedTo.EntityLabel] = map;
    }

    /// <summary>
    /// Prefers products associated with the constituent's set; falls back to the constituent's own
    /// associations. The result can be empty.
    /// </summary>
    private static List<int> GetRelatedProduct(IIfcMaterialConstituent material)
    {
        if (material.ToMaterialConstituentSet != null && material.ToMaterialConstituentSet.AssociatedTo.Any())
            return material.ToMaterialConstituentSet.AssociatedTo.SelectMany(x => x.RelatedObjects).Select(x => x.EntityLabel)
                .ToList();

        return material.AssociatedTo.SelectMany(x => x.RelatedObjects).Select(x => x.EntityLabel).ToList();
    }

    /// <summary>
    /// Collects the labels of presentation styles found on styled items of styled representations,
    /// including styles wrapped in IFC2x3 presentation style assignments. Duplicates are kept, and
    /// callers rely on the count.
    /// </summary>
    private static List<int> FindMaterialStyles(IEnumerable<IIfcMaterialDefinitionRepresentation> ifcMaterialDefinitions)
    {
        var result = new List<int>();
        var bimStyles = ifcMaterialDefinitions.SelectMany(x => x.Representations)
            .OfType<IIfcStyledRepresentation>()
            .SelectMany(x => x.Items)
            .OfType<IIfcStyledItem>()
            .SelectMany(x => x.Styles);
        foreach (var bimStyle in bimStyles)
        {
            if (bimStyle is IIfcPresentationStyle style)
            {
                result.Add(style.EntityLabel);
            }
            else if (bimStyle is IIfcPresentationStyleAssignment assignment)
            {
                foreach (var presStyle in assignment.Styles)
                {
                    if (presStyle is IIfcPresentationStyle ifcStyle)
                    {
                        result.Add(ifcStyle.EntityLabel);
                    }    
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Builds ProductMaterials from every material association; objects that are not products are
    /// skipped.
    /// </summary>
    public void GetProductMaterialsAndStyles()
    {
        foreach (var materialAssociation in Model.Instances.OfType<IIfcRelAssociatesMaterial>())
        {
            var styles = FindMaterials(materialAssociation.RelatingMaterial);
            foreach (var product in materialAssociation.RelatedObjects)
            {
                if (product is IIfcProduct ifcProduct)
                {
                    ProductMaterials[ifcProduct.EntityLabel] = styles;
                }
            }
        }
    }
    
    /// <summary>
    /// A single layer, profile or constituent stores its material's label. Sets store the labels of
    /// their layers, profiles or constituents rather than the materials, and usages are followed to
    /// their set. Any other selection gives an empty collection. BuildMaterials later resolves
    /// these labels again.
    /// </summary>
    private static BimStylesCollection FindMaterials(IIfcMaterialSelect materialSelect)
    {
        switch (materialSelect)
        {
            case IIfcMaterialConstituent sel:
                return new BimConstituentStyles {sel.Material.EntityLabel};
            case IIfcMaterialLayer sel:
                return new BimLayeredStyles {sel.Material.EntityLabel};
            case IIfcMaterialProfile sel:
                return new BimProfileStyles {sel.Material.EntityLabel};
            case IIfcMaterial material:
                return new BimStylesCollection {material.EntityLabel};
            case IIfcMaterialConstituentSet set:
                return new BimConstituentStyles(set.MaterialConstituents.Select(x => x.EntityLabel));
            case IIfcMaterialProfileSet set:
                return new BimProfileStyles(set.MaterialProfiles.Select(x => x.EntityLabel));
            case IIfcMaterialLayerSet set:
                return new BimLayeredStyles(set.MaterialLayers.Select(x => x.EntityLabel));
            case IIfcMaterialLayerSetUsage set:
                return new BimLayeredStyles(set.ForLayerSet.MaterialLayers.Select(x => x.EntityLabel));
            case IIfcMaterialProfileSetUsage set:
                return new BimProfileStyles(set.ForProfileSet.MaterialProfiles.Select(x => x.EntityLabel));
            default:
                // Unhandled material kinds give an empty collection, which GetIfcColor skips
                // because of its Any check.
                return new BimStylesCollection();
        }
    }
    
    #endregion

    #region Properties

    /// <summary>
    /// Fills PropertiesMap for one product from its property sets and quantity sets, and then from
    /// its attributes. attrsName collects every name already used, so that the site-derived entries
    /// added in FillObjectData are skipped when a set already supplied a property of the same name;
    /// that is why the attributes come last.
    /// </summary>
    private void GetPropertiesMap(IIfcProduct product)
    {
        var attrsName = new HashSet<string>();
        if (ProductToPropertyMap.TryGetValue(product.GlobalId, out var productPropertiesRelsIds))
        {
            foreach (var id in productPropertiesRelsIds)
            {
                var item = Model.Instances[id];
                switch (item)
                {
                    case IIfcPropertySet pSet:
                    {
                        FillPropertyData(product, pSet, attrsName);

                        break;
                    }
                    case IIfcElementQuantity quantityPset:
                        FillQuantityData(product, quantityPset, attrsName);
                        break;
                }
            }
        }

        //get object attributes (include other types for extracting and inheritance)
        FillObjectData(product, attrsName);
    }

    /// <summary>
    /// Builds three sets for the project. The first holds its attributes, filtered as in
    /// FillObjectData. The second holds true north X and Y from GeoData, which is set only when a
    /// site with a suitable context was processed. The third holds the file header's schema, view
    /// definition and creating application. Compound plane angles are written as their decimal
    /// value.
    /// </summary>
    public List<ElementPropertySet> BuildProjectProperties(IIfcProject project, bool ignoreEmpty = true)
    {
        var properties = new List<ElementPropertySet>();
        var projectPset = new ElementPropertySet { Name = "Pset_ElementInformation" };
        var projectAttributesProps = new List<ElementProperty>();
        var projectType = project.ExpressType;
        if (projectType.Properties.Any())
        {
            foreach (var valueType in projectType.Properties.Values)
            {
                // Attribute names are compared in lower case against the ignore list.
                if (BimIfcAttributeReader.AttributesToIgnore.Contains(valueType.Name.ToLower()) ||
                    valueType.EntityAttribute.EntityType != EntityAttributeType.None)
                    continue;

                var propertyValue = valueType.PropertyInfo.GetValue(project, null);
                if (ignoreEmpty && propertyValue is null)
                    continue;

                projectAttributesProps.Add(new ElementProperty { Name = valueType.PropertyInfo.Name, Value = propertyValue is IfcCompoundPlaneAngleMeasure measure ? measure.AsDouble.ToString() : propertyValue?.ToString() });
            }
        }
        projectPset.Properties = projectAttributesProps.ToArray();
        properties.Add(projectPset);


        // The array always has two slots; they stay null when GeoData is null.
        var trueNorthPset = new ElementPropertySet { Name = "TrueNorth" };
        trueNorthPset.Properties = new ElementProperty[2];
        if (GeoData != null)
        {
            trueNorthPset.Properties[0] = new ElementProperty { Name = "X", Value = GeoData.TrueNorthX.ToString() };
            trueNorthPset.Properties[1] = new ElementProperty { Name = "Y", Value = GeoData.TrueNorthY.ToString() };
        }
        properties.Add(trueNorthPset);

        var fileInfo = new ElementPropertySet { Name = "Pset_FileInformation", Properties = new ElementProperty[3] };
        fileInfo.Properties[0] = new ElementProperty { Name = "Ifc schema", Value = Model.Header.SchemaVersion.ToString() };
        fileInfo.Properties[1] = new ElementProperty { Name = "View definition", Value = Model.Header.ModelViewDefinition.ToString() };
        fileInfo.Properties[2] = new ElementProperty { Name = "Created from", Value = Model.Header.CreatingApplication.ToString() };
        properties.Add(fileInfo);
        return properties;
    }

    /// <summary>
    /// Groups the product's stored items into property sets by set name. When ignoreEmpty is set,
    /// items whose value is null are dropped, and each set takes its Type from its first item. A
    /// product that was never mapped, such as a feature element skipped by GetProductShapeIds,
    /// gives an empty list.
    /// </summary>
    public List<ElementPropertySet> BuildProperties(int productId, bool ignoreEmpty = true)
    {
        if (PropertiesMap.TryGetValue(productId, out var properties))
        {
            return properties.GroupBy(x => x.PropertySetName).Select(x => new ElementPropertySet
            {
                Name = x.Key,
                Properties = x.Where(z => !ignoreEmpty || z.Value.Value != null).Select(y => new ElementProperty { Name = y.Name, Value = y.Value ?? string.Empty, Unit = y.Uint })
                    .ToArray(),
                Type = x.Any() ? x.First().Type : IfcType.IfcLabel,
            }).ToList();
        }
        return new List<ElementPropertySet>();
    }

    /// <summary>
    /// Produces one material set for each label in the product's material collection, so a layer
    /// set gives one set per layer.
    /// </summary>
    public List<ElementPropertySet> BuildMaterials(int productId)
    {
        var materialPsets = new List<ElementPropertySet>();
        if (ProductMaterials.TryGetValue(productId, out var styles))
        {
            foreach (var matId in styles)
            {
                var mat = Model.Instances[matId] as IIfcMaterialSelect;
                materialPsets.Add(GetExacaMaterialProperties(mat));
            }
        }
        return materialPsets;
    }

    /// <summary>
    /// Names and types the set by material kind and fills it with that kind's properties. A
    /// selection of any other kind gives a set with no name, the default type and no properties.
    /// </summary>
    public ElementPropertySet GetExacaMaterialProperties(IIfcMaterialSelect materialSelect)
    {
        var materialPset = new ElementPropertySet();
        var materialProperties = new List<ElementProperty>();
        switch (materialSelect)
        {
            case IIfcMaterial material:
            {
                materialPset.Name = $"Material";
                materialPset.Type = IfcType.IfcMaterial;
                FillMaterialProperties(material, materialProperties);
                break;
            }
            case IIfcMaterialLayer layer:
            {
                // The layer's name follows the prefix, so a layer named Brick gives "Material
                // Layer Brick".
                materialPset.Name = $"{"Material Layer"} {layer.Name}";
                materialPset.Type = IfcType.IfcMaterialLayer;
                // Thickness carries the project's default length unit, or 0 when the project
                // defines none.
                materialProperties.Add(new ElementProperty { Name = "LayerThickness", Value = layer.LayerThickness.Value.ToString(), Unit = GetUnitByType(IfcUnitEnum.LENGTHUNIT) });
                if (layer.Priority.HasValue)
                {
                    materialProperties.Add(new ElementProperty { Name = "Priority", Value = layer.Priority.Value.ToString() });
                }

                if (layer.IsVentilated.HasValue)
                {
                    materialProperties.Add(new ElementProperty { Name = "IsVentilated", Value = layer.IsVentilated.Value.ToString() });
                }
                if (layer.Material is { } layerMaterial)
                {
                    FillMaterialProperties(layerMaterial, materialProperties);
                }

                break;
            }
            case IIfcMaterialProfile profile:
            {
                materialPset.Name = $"{"Material Profile"} {profile.Name}";
                materialPset.Type = IfcType.IfcMaterialProfile;
                if (profile.Priority.HasValue)
                {
                    materialProperties.Add(new ElementProperty { Name = "Priority", Value = profile.Priority.Value.ToString() });
                }
                FillMaterialProperties(profile.Material, materialProperties);
                break;
            }
            case IIfcMaterialConstituent constituent:
            {
                materialPset.Name = $"{"Material Constituent"} {constituent.Name}";
                materialPset.Type = IfcType.IfcMaterialConstituent;
                if (constituent.Fraction.HasValue)
                {
                    materialProperties.Add(new ElementProperty { Name = "Fraction", Value = constituent.Fraction.Value.ToString() });
                }

                FillMaterialProperties(constituent.Material, materialProperties);
                break;
            }
        }

        materialPset.Properties = materialProperties.ToArray();
        return materialPset;
    }

    /// <summary>
    /// Adds the material's name, description, category and single-valued extended properties, then
    /// its colour as hex. The extended properties come from GetMaterialPropertiesMap and the colour
    /// from GetMaterialTable, so both must have run. Only the material's own label is looked up; a
    /// style mapped to a layer or profile label is not used here.
    /// </summary>
    private void FillMaterialProperties(IIfcMaterial material, ICollection<ElementProperty> properties)
    {
        properties.Add(new ElementProperty { Name = "Name", Value = material.Name.Value.ToString() });
        if (material.Description.HasValue)
        {
            properties.Add(new ElementProperty { Name = "Description", Value = material.Description.Value.ToString() });
        }

        if (material.Category.HasValue)
        {
            properties.Add(new ElementProperty { Name = "Category", Value = material.Category.Value.ToString() });
        }

        if (MaterialProperties.TryGetValue(material.EntityLabel, out var materialPropertiesIds))
        {
            foreach (var id in materialPropertiesIds)
            {
                // Only single-valued properties with a non-null value are added; each property's
                // own unit is used, or 0 when it has none.
                if (Model.Instances[id] is IIfcPropertySingleValue singleValue && singleValue.NominalValue.Value != null)
                {
                    properties.Add(new ElementProperty { Name = singleValue.Name, Value = singleValue.NominalValue.Value.ToString(), Unit = singleValue.Unit == null ? (short)0 : GetUnitByInstance(singleValue.Unit) });
                }
            }
        }


        if (MaterialToStyleMap.TryGetValue(material.EntityLabel, out var matStyleId))
        {
            if (Model.Instances[matStyleId] is IIfcSurfaceStyle matStyle)
            {
                properties.Add(new ElementProperty { Name = "Color", Value = matStyle.ToMaterialColor().ToHex() });
            }
        }
    }

    /// <summary>
    /// Adds the product's attributes and its defining type name to Pset_ElementInformation. For a
    /// site it also records geographic data, placement offsets and the virtual origin; for a
    /// building it may replace the virtual origin.
    /// </summary>
    private void FillObjectData(IIfcProduct product, HashSet<string> attrsNameCache)
    {
        if (product == null)
        {
            return;
        }

        if (!PropertiesMap.ContainsKey(product.EntityLabel))
        {
            PropertiesMap[product.EntityLabel] = new List<PropertyItem>();
        }

        var dict = PropertiesMap[product.EntityLabel];
        var expressType = product.ExpressType;

        foreach (var valueType in expressType.Properties.Values)
        {
            // Attributes on the ignore list, matched in lower case, are skipped, as are attributes
            // whose EntityType is not None.
            if (BimIfcAttributeReader.AttributesToIgnore.Contains(valueType.Name.ToLower()) ||
                valueType.EntityAttribute.EntityType != EntityAttributeType.None)
                continue;
                    
            var propertyValue = valueType.PropertyInfo.GetValue(product, null);

            // When empty properties are kept, a null attribute is stored with an empty string
            // value.
            if (propertyValue is null && IgnoreEmptyProperties)
                continue;

            // Only stored attributes are recorded as used names.
            attrsNameCache.Add(valueType.PropertyInfo.Name);

            dict.Add(new PropertyItem
            {
                Name = valueType.PropertyInfo.Name,
                Value = propertyValue is IfcCompoundPlaneAngleMeasure measure ? measure.AsDouble : propertyValue?.ToString() ?? string.Empty,
                PropertySetName = "Pset_ElementInformation"
            });
        }

        // Only the first type relationship is considered.
        var definingType = product?.IsTypedBy.FirstOrDefault()?.RelatingType;
        if (definingType != null)
        {
            dict.Add(new PropertyItem
            {
                Name = "Defining Type",
                Value = definingType.Name?.ToString() ?? string.Empty,
                PropertySetName = "Pset_ElementInformation",
            });
        }

        if (product is IIfcSite site)
        {
            // True north is taken from any chosen context whose identifier text is exactly "Model"
            // and which is three-dimensional; if several match, the last one wins.
            foreach (var context in Contexts)
            {
                if (context is IIfcGeometricRepresentationContext geoCtx)
                {

                    if (geoCtx.ContextIdentifier?.ToString() == "Model")
                    {
                        if ((long)geoCtx.CoordinateSpaceDimension.Value == 3 &&
                            geoCtx.TrueNorth != null)
                        {
                            GeoData.SetTrueNorthX(geoCtx.TrueNorth.X);
                            GeoData.SetTrueNorthY(geoCtx.TrueNorth.Y);
                        }
                    }
                }
            }

            // The site's placement offsets become GeoData's origin offsets and the X, Y and Z
            // entries below.
            var siteOffsetMatrix = BimPlacementTree.GetTransform(site, this);

            GeoData.SetOriginOffsetX(siteOffsetMatrix.OffsetX);
            GeoData.SetOriginOffsetY(siteOffsetMatrix.OffsetY);
            GeoData.SetOriginOffsetZ(siteOffsetMatrix.OffsetZ);
                    

            if (site.RefLatitude.HasValue && !(attrsNameCache.Contains("RefLatitude")))
            {
                // The compound angle's components are converted to decimal degrees; see
                // ConvertLatLonComponentsToDouble.
                var lat = ConvertLatLonComponentsToDouble(site.RefLatitude.Value.ToArray());
                dict.Add(new PropertyItem
                {
                    Name = "RefLatitude",
                    Value = lat,
                    PropertySetName = "Pset_ElementInformation",
                });
                GeoData.SetLatitude(lat);
            }

            if (site.RefLongitude.HasValue && !(attrsNameCache.Contains("RefLongitude")))
            {
                var lon = ConvertLatLonComponentsToDouble(site.RefLongitude.Value.ToArray());
                dict.Add(new PropertyItem
                {
                    Name = "RefLongitude",
                    Value = lon,
                    PropertySetName = "Pset_ElementInformation",
                });
                GeoData.SetLongitude(lon);
            }

            // The elevation is stored with the project's default length unit.
            if (site.RefElevation.HasValue && !(attrsNameCache.Contains("RefElevation")))
            {
                var alt = site.RefElevation;
                dict.Add(new PropertyItem
                {
                    Name = "RefElevation",
                    Value = (double)(alt ?? 0),
                    PropertySetName = "Pset_ElementInformation",
                    Uint = GetUnitByType(IfcUnitEnum.LENGTHUNIT),
                });
                GeoData.SetAltitude((double)alt);
            }


            // X, Y and Z go into Pset_GeometryInformation, unless a property set or attribute
            // already used the name.
            if (!(attrsNameCache.Contains("X")))
            {
                dict.Add(new PropertyItem
                {
                    Name = "X",
                    Value = siteOffsetMatrix.OffsetX,
                    PropertySetName = "Pset_GeometryInformation",
                    Uint = GetUnitByType(IfcUnitEnum.LENGTHUNIT),
                });
            }

            if (!(attrsNameCache.Contains("Y")))
            {
                dict.Add(new PropertyItem
                {
                    Name = "Y",
                    Value = siteOffsetMatrix.OffsetY,
                    PropertySetName = "Pset_GeometryInformation",
                    Uint = GetUnitByType(IfcUnitEnum.LENGTHUNIT),
                });
            }

            if (!(attrsNameCache.Contains("Z")))
            {
                dict.Add(new PropertyItem
                {
                    Name = "Z",
                    Value = siteOffsetMatrix.OffsetZ,
                    PropertySetName = "Pset_GeometryInformation",
                    Uint = GetUnitByType(IfcUnitEnum.LENGTHUNIT),
                });
            }

            // Only the first site counts, and only while no building has set the origin; its
            // offsets are added to the zero starting point. For example, a site at (100, 200, 0)
            // sets the origin to (100, 200, 0), and a building at (105, 210, 3) processed later
            // replaces it. If a building comes first in enumeration, sites are ignored.
            if (!VirtualOrigin.HasSite && !VirtualOrigin.HasBuilding)
            {
                VirtualOrigin.X = VirtualOrigin.X + siteOffsetMatrix.OffsetX;
                VirtualOrigin.Y = VirtualOrigin.Y + siteOffsetMatrix.OffsetY;
                VirtualOrigin.Z = VirtualOrigin.Z + siteOffsetMatrix.OffsetZ;
                VirtualOrigin.HasSite = true;
            }
        }

        if (product is IIfcBuilding building)
        {
            var buildingTransform = BimPlacementTree.GetTransform(building, this);
            // Only the first building processed sets the origin.
            if (!VirtualOrigin.HasBuilding)
            {
                VirtualOrigin.X = buildingTransform.OffsetX;
                VirtualOrigin.Y = buildingTransform.OffsetY;
                VirtualOrigin.Z = buildingTransform.OffsetZ;
                VirtualOrigin.HasBuilding = true;
            }
        }
    }

    /// <summary>
    /// Creates the product's list on first use and appends the property set's items to it.
    /// </summary>
    private void FillPropertyData(IIfcProduct product, IIfcPropertySet pSet, HashSet<string> attrsNameCache)
    {
        if (product == null)
        {
            return;
        }

        if (!PropertiesMap.ContainsKey(product.EntityLabel))
        {
            PropertiesMap[product.EntityLabel] = new List<PropertyItem>();
        }

        var dict = PropertiesMap[product.EntityLabel];
        AddPropertySet(pSet, dict, attrsNameCache);
    }

    /// <summary>
    /// Reads the set in three passes: single values, then single values one level inside complex
    /// properties, then enumerated values. The stored order therefore follows property kind, not
    /// file order. Other property kinds are skipped.
    /// </summary>
    private void AddPropertySet(IIfcPropertySet pSet, ICollection<PropertyItem> properties, HashSet<string> attrsNameCache)
    {
        if (pSet == null)
        {
            return;
        }

        foreach (var item in pSet.HasProperties.OfType<IIfcPropertySingleValue>())
        {
            attrsNameCache.Add(item.Name);
            AddProperty(item, pSet.Name, properties);
        }

        foreach (var complexProperty in pSet.HasProperties.OfType<IIfcComplexProperty>())
        {
            foreach (var item in complexProperty.HasProperties.OfType<IIfcPropertySingleValue>())
            {
                // The complex property's name, not each inner item's name, is recorded as used.
                attrsNameCache.Add(complexProperty.Name);
                // The set name gets the complex property's name appended, such as "Pset_WallCommon
                // / Layer".
                AddProperty(item, $"{pSet.Name} / {complexProperty.Name}", properties);
            }
        }

        foreach (var item in pSet.HasProperties.OfType<IIfcPropertyEnumeratedValue>())
        {
            attrsNameCache.Add(item.Name);
            AddProperty(item, pSet.Name, properties);
        }
    }

    /// <summary>
    /// Stores the non-null enumeration values as an array of their string forms.
    /// </summary>
    private void AddProperty(IIfcPropertyEnumeratedValue item, string groupName, ICollection<PropertyItem> properties)
    {
        var valueList = new List<object>();
        foreach (var value in item.EnumerationValues)
        {
            if (value != null)
                valueList.Add(GetBimPropertyValue(value));
        }

        properties.Add(new PropertyItem
        {
            PropertySetName = groupName,
            Name = item.Name,
            Value = valueList.Select(x => x.ToString()).ToArray(),
        });
    }

    private void AddProperty(IIfcPropertySingleValue item, string groupName, ICollection<PropertyItem> properties)
    {
        properties.Add(new PropertyItem
        {
            PropertySetName = groupName,
            Name = item.Name,
            Value = GetBimPropertyValue(item.NominalValue),
        });
    }

    /// <summary>
    /// Creates the product's list on first use and appends the quantity set's items to it.
    /// </summary>
    private void FillQuantityData(IIfcProduct product, IIfcElementQuantity pSet, HashSet<string> attrsNameCache)
    {
        if (product == null)
        {
            return;
        }

        if (!PropertiesMap.ContainsKey(product.EntityLabel))
        {
            PropertiesMap[product.EntityLabel] = new List<PropertyItem>();
        }

        var dict = PropertiesMap[product.EntityLabel];
        AddQuantityPSet(pSet, dict, attrsNameCache);
    }

    private void AddQuantityPSet(IIfcElementQuantity pSet, ICollection<PropertyItem> properties, HashSet<string> attrsNameCache)
    {
        if (pSet == null)
        {
            return;
        }

        // Only physical simple quantities are read; complex quantities are skipped.
        foreach (var item in pSet.Quantities.OfType<IIfcPhysicalSimpleQuantity>())
        {
            attrsNameCache.Add(item.Name);
            properties.Add(GetPropertyWithUnit(item, pSet.Name));
        }
    }

    /// <summary>
    /// Uses the quantity's own unit when it has one, otherwise the project default for its kind.
    /// Counts carry unit 0, and every quantity is typed IfcReal.
    /// </summary>
    private PropertyItem GetPropertyWithUnit(IIfcPhysicalSimpleQuantity quantity, string group)
    {
        short uint_ = 0;
        var name = quantity.Name;
        var value = new DValue();

        switch (quantity)
        {
            case IIfcQuantityArea area:
                value = GetBimPropertyValue(area.AreaValue);
                uint_ = area.Unit != null
                    ? GetUnitByInstance(area.Unit)
                    : GetUnitByType(IfcUnitEnum.AREAUNIT);

                break;
            case IIfcQuantityCount count:
                value = GetBimPropertyValue(count.CountValue);
                break;
            case IIfcQuantityLength length:
                value = GetBimPropertyValue(length.LengthValue);
                uint_ = length.Unit != null
                    ? GetUnitByInstance(length.Unit)
                    : GetUnitByType(IfcUnitEnum.LENGTHUNIT);
                break;
            case IIfcQuantityTime time:
                value = GetBimPropertyValue(time.TimeValue);
                uint_ = time.Unit != null
                    ? GetUnitByInstance(time.Unit)
                    : GetUnitByType(IfcUnitEnum.TIMEUNIT);

                break;
            case IIfcQuantityVolume volume:
                value = GetBimPropertyValue(volume.VolumeValue);
                uint_ = volume.Unit != null
                    ? GetUnitByInstance(volume.Unit)
                    : GetUnitByType(IfcUnitEnum.VOLUMEUNIT);
                break;
            case IIfcQuantityWeight weight:
                value = GetBimPropertyValue(weight.WeightValue);
                uint_ = weight.Unit != null
                    ? GetUnitByInstance(weight.Unit)
                    : GetUnitByType(IfcUnitEnum.MASSUNIT);
                break;
        }

        return new PropertyItem
        {
            Name = name,
            Value = value,
            PropertySetName = group,
            Uint = uint_,
            Type = IfcType.IfcReal,
        };
    }

    /// <summary>
    /// The first matching branch wins, in the order written. Numbers and reals are rounded to four
    /// decimals, so 2.345678 becomes 2.3457. A null value gives an empty result, and anything
    /// unmatched is stored as the text of its underlying value.
    /// </summary>
    private DValue GetBimPropertyValue(IIfcValue value, bool ignoreEmpty = true)
    {
        var result = new DValue();

        if (value == null)
            return result;

        if (value is IExpressBinaryType binaryType)
        {
            result.Value = binaryType.Value.ToString();
        }
        else if (value is IExpressBooleanType type)
        {
            result.BoolValue = type.Value;
        }
        else if (value is IExpressLogicalType logicalType)
        {
            result.BoolValue = logicalType.Value;
        }
        else if (value is IExpressIntegerType integerType)
        {
            result.IntValue = integerType.Value;
        }
        else if (value is IExpressNumberType xbimNumberType)
        {
            result.DoubleValue = Math.Round(xbimNumberType.Value, 4);
        }
        else if (value is IExpressRealType realType)
        {
            result.DoubleValue = Math.Round(realType.Value, 4);
        }
        else if (value is IExpressStringType stringType)
        {
            result.StrValue = stringType.Value;
        }
        else
        {
            result.StrValue = ((IExpressValueType)value).Value?.ToString();
        }

        return result;
    }

    /// <summary>
    /// Appends the relation's definition labels to each related object. A new object gets its own
    /// list, so later appends never change another object's list.
    /// </summary>
    private void BuildPropertiesRelationshipIndex(IIfcRelDefinesByProperties pRel)
    {
        foreach (var product in pRel.RelatedObjects.OfType<IIfcObject>())
        {
            if (ProductToPropertyMap.ContainsKey(product.GlobalId))
            {
                ProductToPropertyMap[product.GlobalId].AddRange(pRel.RelatingPropertyDefinition.PropertySetDefinitions.Select(x => x.EntityLabel));
                continue;
            }
            ProductToPropertyMap[product.GlobalId] = pRel.RelatingPropertyDefinition.PropertySetDefinitions.Select(x => x.EntityLabel).ToList();
        }
    }

    /// <summary>
    /// Adds the type's property set labels to every object typed by it, after any labels already
    /// stored. A type without property sets adds nothing.
    /// </summary>
    private void BuildPropertiesRelationshipIndexByTypes(IIfcRelDefinesByType pRel)
    {
        var type = pRel.RelatingType;
        if (!type.HasPropertySets.Any())
            return;
        var allDefinitionIds = type.HasPropertySets.Select(x => x.EntityLabel).ToList();
        foreach (var product in pRel.RelatedObjects.OfType<IIfcObject>())
        {
            // When TryAdd succeeds, a copy of the type's label list is stored, so later AddRange
            // calls for that product change only its own list.
            if (ProductToPropertyMap.TryAdd(product.GlobalId, allDefinitionIds.ToList()))
                continue;

            ProductToPropertyMap[product.GlobalId].AddRange(allDefinitionIds);
        }
    }

    /// <summary>
    /// Each contained element's parent becomes the spatial structure holding it.
    /// </summary>
    private void BuildSpacialStructureIndex(IIfcRelContainedInSpatialStructure rel)
    {
        foreach (var product in rel.RelatedElements.OfType<IIfcObject>())
        {
            ChildToParentHierarchy[product.GlobalId] = rel.RelatingStructure.GlobalId;
        }
    }

    /// <summary>
    /// Records aggregation children and makes the aggregating object their parent. The child list
    /// entry is created even when no related object is an IIfcObject.
    /// </summary>
    private void BuildAggregationsIndex(IIfcRelAggregates rel)
    {
        if (!Decomposes.ContainsKey(rel.RelatingObject.EntityLabel))
        {
            Decomposes[rel.RelatingObject.EntityLabel] = new List<int>();
        }

        var list = Decomposes[rel.RelatingObject.EntityLabel];
        foreach (var product in rel.RelatedObjects.OfType<IIfcObject>())
        {
            ChildToParentHierarchy[product.GlobalId] = rel.RelatingObject.GlobalId;
            list.Add(product.EntityLabel);
        }
    }

    /// <summary>
    /// Objects declared in a context get that context as parent.
    /// </summary>
    private void BuildDeclarationsIndex(IIfcRelDeclares rel)
    {
        foreach (var product in rel.RelatedDefinitions.OfType<IIfcObject>())
        {
            ChildToParentHierarchy[product.GlobalId] = rel.RelatingContext.GlobalId;
        }
    }

    /// <summary>
    /// Objects assigned to a control get the control as parent.
    /// </summary>
    private void BuildAssignmentIndex(IIfcRelAssignsToControl rel)
    {
        foreach (var product in rel.RelatedObjects.OfType<IIfcObject>())
        {
            ChildToParentHierarchy[product.GlobalId] = rel.RelatingControl.GlobalId;
        }
    }



    /// <summary>
    /// Nested objects get the nesting object as parent.
    /// </summary>
    private void BuildNestingIndex(IIfcRelNests rel)
    {
        foreach (var product in rel.RelatedObjects.OfType<IIfcObject>())
        {
            ChildToParentHierarchy[product.GlobalId] = rel.RelatingObject.GlobalId;
        }
    }

    /// <summary>
    /// Coverings get the covered element as parent in the hierarchy.
    /// </summary>
    private void BuildCoveringsIndex(IIfcRelCoversBldgElements rel)
    {
        if (!Coverings.ContainsKey(rel.RelatingBuildingElement.EntityLabel))
        {
            Coverings[rel.RelatingBuildingElement.EntityLabel] = new List<int>();
        }

        var list = Coverings[rel.RelatingBuildingElement.EntityLabel];
        foreach (var product in rel.RelatedCoverings.OfType<IIfcCovering>())
        {
            ChildToParentHierarchy[product.GlobalId] = rel.RelatingBuildingElement.GlobalId;
            list.Add(product.EntityLabel);
        }
    }

    /// <summary>
    /// Records the port under its element and makes the element the port's parent. A relation with
    /// no element is logged and skipped.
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
            Ports[rel.RelatedElement.EntityLabel] = new List<int>();
        }
        Ports[rel.RelatedElement.EntityLabel].Add(rel.RelatingPort.EntityLabel);
        ChildToParentHierarchy[rel.RelatingPort.GlobalId] = rel.RelatedElement.GlobalId;
    }

    /// <summary>
    /// Keyed by the related element; the relating element is appended, and repeated connections are
    /// kept.
    /// </summary>
    private void BuildConnectionsIndex(IIfcRelConnectsElements rel)
    {
        if (!Connections.ContainsKey(rel.RelatedElement.EntityLabel))
        {
            Connections[rel.RelatedElement.EntityLabel] = new List<int>();
        }

        Connections[rel.RelatedElement.EntityLabel].Add(rel.RelatingElement.EntityLabel);
    }

    /// <summary>
    /// Keyed by the related element; the labels of all realizing elements are appended.
    /// </summary>
    private void BuildConnectionWithRealizationIndex(IIfcRelConnectsWithRealizingElements rel)
    {
        if (!ConnectionsWithRealization.ContainsKey(rel.RelatedElement.EntityLabel))
        {
            ConnectionsWithRealization[rel.RelatedElement.EntityLabel] = new List<int>();
        }

        ConnectionsWithRealization[rel.RelatedElement.EntityLabel].AddRange(rel.RealizingElements.Select(x => x.EntityLabel));
    }

    /// <summary>
    /// Keyed by the relating element; the structural member is appended.
    /// </summary>
    private void BuildStructuralConnectionIndex(IIfcRelConnectsStructuralElement rel)
    {
        if (!StructuralConnections.ContainsKey(rel.RelatingElement.EntityLabel))
        {
            StructuralConnections[rel.RelatingElement.EntityLabel] = new List<int>();
        }

        StructuralConnections[rel.RelatingElement.EntityLabel].Add(rel.RelatedStructuralMember.EntityLabel);
    }
    /// <summary>
    /// Sends each relationship to the builder for its kind; kinds not listed are ignored. A
    /// realizing-elements connection also matches IIfcRelConnectsElements, so its case comes first
    /// and such relations go only to ConnectionsWithRealization.
    /// </summary>
    private void GetRelationships()
    {
        foreach (var relation in Model.Instances.OfType<IIfcRelationship>(true))
        {
            switch (relation)
            {
                case IIfcRelDefinesByProperties rel:
                    BuildPropertiesRelationshipIndex(rel);
                    break;
                case IIfcRelDefinesByType relType:
                    BuildPropertiesRelationshipIndexByTypes(relType);
                    break;
                case IIfcRelContainedInSpatialStructure rel:
                    BuildSpacialStructureIndex(rel);
                    break;
                case IIfcRelAggregates rel:
                    BuildAggregationsIndex(rel);
                    break;
                case IIfcRelDeclares rel:
                    BuildDeclarationsIndex(rel);
                    break;
                case IIfcRelAssignsToControl rel:
                    BuildAssignmentIndex(rel);
                    break;
                case IIfcRelNests rel:
                    BuildNestingIndex(rel);
                    break;
                case IIfcRelCoversBldgElements rel:
                    BuildCoveringsIndex(rel);
                    break;
                case IIfcRelConnectsPortToElement rel:
                    BuildPortConnectionIndex(rel);
                    break;
                case IIfcRelConnectsWithRealizingElements rel:
                    BuildConnectionWithRealizationIndex(rel);
                    break;
                case IIfcRelConnectsElements rel:
                    BuildConnectionsIndex(rel);
                    break;
                case IIfcRelConnectsStructuralElement rel:
                    BuildStructuralConnectionIndex(rel);
                    break;
            }
        }
    }

    /// <summary>
    /// Collects the labels of every process and work control into TasksIds.
    /// </summary>
    private void GetTaskIds()
    {
        foreach (var process in Model.Instances.OfType<IIfcProcess>(true))
        {
            TasksIds.Add(process.EntityLabel);
        }

        foreach (var control in Model.Instances.OfType<IIfcWorkControl>(true))
        {
            TasksIds.Add(control.EntityLabel);
        }
    }

    /// <summary>
    /// Walks every product. A duplicate GlobalId throws, which Initialize reports as failure.
    /// Feature elements are skipped entirely. Every other product gets its properties built.
    /// Storeys update MinElevation, and grids are recorded and skipped. Products without
    /// representations, and assemblies without a body, become structured items; products with body
    /// representations get their geometry items listed.
    /// </summary>
    private void GetProductShapeIds()
    {
        var visitedGuids = new HashSet<IfcGloballyUniqueId>();
        foreach (var product in Model.Instances.OfType<IIfcProduct>(true))
        {
            // Check for duplicate GlobalId
            if (!visitedGuids.Add(product.GlobalId))
                throw new InvalidOperationException($"Invalid IFC: entity with GlobalId {product.GlobalId} is not unique");

            // Feature elements get neither properties nor shapes here; they are applied through
            // their host elements.
            if (product is IIfcFeatureElement)
                continue; //ignore should be set on parents

            GetPropertiesMap(product);

            // The elevation is kept only when it is lower than every earlier one.
            if (product is IIfcBuildingStorey storey)
            {
                if (storey.Elevation.HasValue)
                    MinElevation = Math.Min(MinElevation, (double)storey.Elevation.Value);
            }

            if (product is IIfcGrid grid)
            {
                GridsIds.Add(grid.EntityLabel);
                continue;
            }
            
            // Check without body representation
            var bodyRepresentations = product.Representation?.Representations?.Where(r => IsInContext(Contexts, r) && r.IsBodyRepresentation()).ToList();
            // A product without representations becomes a structured item. A product that has
            // representations but no body, and is not an assembly, ends up in neither list.
            if (product.Representation?.Representations == null)
            {
                
                StructuredIdsToCreate.Add(product.EntityLabel);
                continue;
            }

            // element assemblies without a body are created as structure
            if ((product is IIfcElementAssembly) &&
                (bodyRepresentations == null || !bodyRepresentations.Any()))
            {
                // An assembly without a body is also skipped by the check that follows, so it
                // appears only in the structured list.
                StructuredIdsToCreate.Add(product.EntityLabel);
            }

            // Process products with body and representation
            if (bodyRepresentations == null || !bodyRepresentations.Any())
            {
                continue;
            }

            // The entry is created before any items are added. If every item is a geometric set,
            // or a mapped item yields nothing, the product still appears with an empty list.
            ProductShapeIdsToRepresentationsMap[product.EntityLabel] =
                new List<Tuple<int, int>>();
            ProductGlobalIdToEntityId[product.GlobalId] = product.EntityLabel;
            foreach (var representation in bodyRepresentations)
            {
                // Geometric sets are left out of the shape items.
                foreach (var item in representation.Items.Where(i => !(i is IIfcGeometricSet)))
                {
                    if (item is IIfcMappedItem mappedItem)
                    {
                        ProcessMappedItem(mappedItem, product.EntityLabel);
                        continue;
                    }

                    // -1 marks an item placed directly in the product's representation.
                    ProductShapeIdsToRepresentationsMap[product.EntityLabel].Add(new Tuple<int, int>(item.EntityLabel,-1));
                }
            }
        }

        // Every product with an entry in the shape map, including one with an empty list, becomes
        // a product to create.
        ProductIdsToCreate = ProductShapeIdsToRepresentationsMap.Keys.ToList();
    }

    /// <summary>
    /// Follows mapped items through their source representations, recursing into nested mapped
    /// items. Each leaf item is recorded with the mapped item that directly holds it, both in the
    /// product's list and in MappedItemToRepresentationMap. A mapping whose source representation
    /// is not a body is ignored.
    /// </summary>
    private void ProcessMappedItem(IIfcMappedItem mappedItem, int productId)
    {
        if (!mappedItem.MappingSource.MappedRepresentation.IsBodyRepresentation())
        {
            return;
        }

        foreach (var mapItem in mappedItem.MappingSource.MappedRepresentation.Items)
        {
            if (mapItem is IIfcMappedItem mapMappedItem)
            {
                ProcessMappedItem(mapMappedItem, productId);
                continue;
            }

            if (mapItem == null || mapItem is IIfcGeometricSet)
            {
                continue;
            }

            var entityLabel = mapItem.EntityLabel;
            // The same leaf item reached through several mapped items keeps only the last mapped
            // item here, while the product's list gets one pair for each.
            MappedItemToRepresentationMap[entityLabel] = mappedItem.EntityLabel;
            if (ProductShapeIdsToRepresentationsMap.ContainsKey(productId))
            {
                ProductShapeIdsToRepresentationsMap[productId].Add(new Tuple<int, int>(entityLabel, mappedItem.EntityLabel));
            }
            else
            {
                ProductShapeIdsToRepresentationsMap[productId] = new List<Tuple<int, int>>{new (entityLabel, mappedItem.EntityLabel)};
            }
        }
    }

    /// <summary>
    /// Keys compare by GlobalId only, so a product present in both the shape map and the structured
    /// list appears once, with the label from the shape map added first.
    /// </summary>
    private HashSet<IfcProductKey> GetProductIds()
    {
        var io = new HashSet<IfcProductKey>(ProductShapeIdsToRepresentationsMap.Keys.Select(x => new IfcProductKey(((IIfcProduct)Model.Instances[x]).GlobalId, x)));
        var structued = StructuredIdsToCreate.Select(x => new IfcProductKey(((IIfcProduct)Model.Instances[x]).GlobalId, x));
        io.UnionWith(structued);

        return io;
    }

    public IIfcProduct GetProductById(int entityLabel)
    {
        return Model.Instances[entityLabel] as IIfcProduct;
    }

    /// <summary>
    /// Call this on the new context with the old one after both have been initialized. For example,
    /// if the old model has A(#5) and B(#6) and the new model has A(#7) and C(#8), then #8 is
    /// created, #6 goes to the old context's IdsToDelete, and A is checked step by step. The first
    /// difference found queues #7 for creation.
    /// </summary>
    public void FindDifference(BimParsingContext oldContext)
    {
        // WriteProject and ProductIdsToCreate are reset and rebuilt from the comparison alone.
        WriteProject = false;
        ProductIdsToCreate.Clear();
        var re = new IfcDeepObjectDiffer();

        var newProject = Project;
        var oldProject = oldContext.Project;
        var projectProperties = BuildProjectProperties(newProject);
        var oldProjectProperties = oldContext.BuildProjectProperties(oldProject);
        // The project must be written again when its property sets differ or when the deep object
        // comparison finds a difference.
        if (IfcNodeChangeAnalyzer.Compare(projectProperties.ToArray(), oldProjectProperties.ToArray(), out var diffSets)
            && diffSets.Any())
        {
            WriteProject = true;
        }
        WriteProject = WriteProject || !re.AreEqual(newProject, oldProject);
        // A changed project GlobalId makes the old project a deletion.
        if (oldProject.GlobalId != newProject.GlobalId)
            oldContext.IdsToDelete.Add(oldProject.EntityLabel);

        var thisProductIds = GetProductIds();
        var oldProductIds = oldContext.GetProductIds();
        // Except compares GlobalIds, so a product whose label changed but whose GlobalId stayed is
        // treated as existing in both revisions.
        var toCreate = thisProductIds.Except(oldProductIds);
        var toDelete = oldProductIds.Except(thisProductIds);
        var thisGridsIds = GridsIds;
        // Grids are compared by entity label: an old grid label missing from the new set is
        // deleted. New grids are not added to the products to create.
        var gridsToDelete = oldContext.GridsIds.Except(thisGridsIds);
        oldContext.IdsToDelete.AddRange(toDelete.Select(x => x.EntityId)); //removed in a new model
        oldContext.IdsToDelete.AddRange(gridsToDelete); //removed in a new model

        ProductIdsToCreate.AddRange(toCreate.Select(x => x.EntityId)); // new model new ids

        // Intersect yields keys from this context; TryGetValue then fetches the matching key from
        // each set, so each side uses its own entity label.
        foreach (var entityId in thisProductIds.Intersect(oldProductIds))
        {
            // The non-short-circuit & makes both lookups run, so both out values are assigned
            // before being used.
            if (thisProductIds.TryGetValue(entityId, out var item) & oldProductIds.TryGetValue(entityId, out var old))
            {
                var oldProduct = oldContext.GetProductById(old.EntityId);
                var product = GetProductById(item.EntityId);
                // A change of parent counts as a difference only when both revisions have a parent
                // recorded.
                if (oldContext.ChildToParentHierarchy.TryGetValue(oldProduct.GlobalId, out var oldParent)
                    && ChildToParentHierarchy.TryGetValue(product.GlobalId, out var parent)
                    && oldParent != parent)
                {
                    var log = _logger;
                    log.Info($"Found hierarchy diff between products with id {product.GlobalId}");
                    ProductIdsToCreate.Add(entityId.EntityId);
                    continue;
                }

                // The checks run in a fixed order: hierarchy, attributes, placement, styles,
                // geometry. The first difference queues the product and skips the rest.
                var diffType = re.AreAttributesEqual(product, oldProduct, this, oldContext);
                if (diffType != IfcDifferenceType.NoDifference)
                {
                    var log = _logger;
                    log.Info($"Found {diffType} between products with id {product.GlobalId}");
                    ProductIdsToCreate.Add(entityId.EntityId);
                    continue;
                }

                var ifcTransform = BimPlacementTree.GetTransform(product, this);
                var ifcOldTransform = BimPlacementTree.GetTransform(oldProduct, oldContext);

                // Placements must match exactly; any change in the matrix counts as a placement
                // difference.
                if (!ifcTransform.Equals(ifcOldTransform))
                {
                    var log = _logger;
                    log.Info($"Found {IfcDifferenceType.PlacementDifference} between products with id {product.GlobalId}");
                    ProductIdsToCreate.Add(entityId.EntityId);
                    continue;
                }


                diffType = re.AreStylesEqual(product, oldProduct, this, oldContext);
                if (diffType != IfcDifferenceType.NoDifference)
                {
                    var log = _logger;
                    log.Info($"Found {diffType} between products with id {product.GlobalId}");
                    ProductIdsToCreate.Add(entityId.EntityId);
                    continue;
                }

                diffType = re.AreGeometryEqual(product, oldProduct, this, oldContext);
                if (diffType != IfcDifferenceType.NoDifference)
                {
                    var log = _logger;
                    log.Info($"Found {diffType} between products with id {product.GlobalId}");
                    ProductIdsToCreate.Add(entityId.EntityId);
                }
            }
            else
            {
                var log = _logger;
                log.Warn($"Cant find one of EntityLabel - Old:{old?.EntityId}, New:{item?.EntityId}");
            }
        }
        // Structured items are cleared after a diff; changed and new structured products have
        // already been moved into ProductIdsToCreate.
        StructuredIdsToCreate.Clear();
    }
    #endregion

    /// <summary>
    /// Converts Ifc Composite lat and lon fields to decimal.
    /// </summary>
    /// <param name="components">e.g. Latitude as defined at Ifc Site</param>
    /// <returns>Coordinate in decimal format.</returns>
    private static double ConvertLatLonComponentsToDouble(long[] components)
    {
        // Expects at least degrees, minutes and seconds. For example, [52, 30, 36] gives 52 +
        // 30/60 + 36/3600 = 52.51. IFC stores every component with the same sign, so [-52, -30,
        // -36] gives -52.51.
        double wholePart = components[0];
        double fractionalPart1 = components[1] / 60.0;
        // The fourth component is millionths of a second, divided by 1000000 before seconds are
        // turned into degrees, so 500000 adds 0.5 seconds.
        long fractionalPart2 = components.Length > 3 ? components[3] : 0;
        double fractionalPart3 = (components[2] + (fractionalPart2 / 1000000.0)) / 3600.0;

        return wholePart + fractionalPart1 + fractionalPart3;
    }

    /// <summary>
    /// Disposes every solid still held in the feature cache, then marks the context disposed so
    /// that a second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        foreach (var cached in FeaturesCache)
        {
            cached.Value.Dispose();
        }

        FeaturesCache.Clear();
        _disposed = true;
    }

    
    /// <summary>
    /// Represents information about a property defined in an IFC schema.
    /// </summary>
    internal class PropertyItem
    {
        /// <summary>
        /// The name of the property.
        /// </summary>
        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// The value of the property.
        /// </summary>
        public DValue Value { get; set; }


        /// <summary>
        /// The value's text form, used by equality and hashing.
        /// </summary>
        private string StrValue => Value?.ToString();
        /// <summary>
        /// The unit of measurement for the property, if any.
        /// </summary>
        public short Uint { get; set; } = (short)0;

        /// <summary>
        /// The name of the property set the property belongs to.
        /// </summary>
        public string PropertySetName { get; set; } = String.Empty;

        /// <summary>
        /// The type of the property as defined in the IFC schema.
        /// </summary>
        public IfcType Type { get; set; } = IfcType.IfcLabel;

        #region Overrides of Object

        /// <inheritdoc/>
        public bool Equals(PropertyItem other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two items are equal when name, value text, set name and unit match; Type is not
            // compared.
            return Name.Equals(other.Name) && StrValue.Equals(other.StrValue) && PropertySetName.Equals(other.PropertySetName) && Uint == other.Uint;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PropertyItem)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same four fields that Equals compares, multiplying by 397 between
                // them, so equal items hash equally.
                var hashCode = Name.GetHashCode();
                hashCode = (hashCode * 397) ^ StrValue.GetHashCode();
                hashCode = (hashCode * 397) ^ PropertySetName.GetHashCode();
                hashCode = (hashCode * 397) ^ Uint.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Determines whether two properties are equal. Equivalent to calling <see cref="Equals(object)"/>.
        /// </summary>
        /// <param name="left">The left hand side of the <paramref name="left"/> == <paramref name="right"/> operator.</param>
        /// <param name="right">The right hand side of the <paramref name="left"/> == <paramref name="right"/> operator.</param>
        /// <returns><see langword="true"/> if the two values are equal; <see langword="false"/> otherwise.</returns>
        public static bool operator ==(PropertyItem left, PropertyItem right)
        {
            // The static object.Equals handles null operands and otherwise calls the
            // Equals(object) override.
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether two properties are not equal. Equivalent to calling <see cref="Equals(object)"/> and inverting the result.
        /// </summary>
        /// <param name="left">The left hand side of the <paramref name="left"/> != <paramref name="right"/> operator.</param>
        /// <param name="right">The right hand side of the <paramref name="left"/> != <paramref name="right"/> operator.</param>
        /// <returns><see langword="true"/> if the two values are not equal; <see langword="false"/> otherwise.</returns>
        public static bool operator !=(PropertyItem left, PropertyItem right)
        {
            return !Equals(left, right);
        }

        #endregion
    }

    /// <summary>
    /// A set wrapper for the product key &lt;guid, entity id&gt;.
    /// </summary>
    private class IfcProductKey
    {
        #region Overrides of Object

        /// <inheritdoc/>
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

            // Equality uses only the GlobalId and ignores EntityId, so the same product matches
            // across revisions whose labels differ.
            return Key.Equals(other.Key);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((IfcProductKey)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Hashes only the GlobalId, consistent with Equals.
            return Key.GetHashCode();
        }

        /// <summary>
        /// Determines whether two products are equal. Equivalent to calling <see cref="Equals(object)"/>.
        /// </summary>
        /// <param name="left">The left hand side of the <paramref name="left"/> == <paramref name="right"/> operator.</param>
        /// <param name="right">The right hand side of the <paramref name="left"/> == <paramref name="right"/> operator.</param>
        /// <returns><see langword="true"/> if the two values are equal; <see langword="false"/> otherwise.</returns>
        public static bool operator ==(IfcProductKey left, IfcProductKey right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Determines whether two products are not equal. Equivalent to calling <see cref="Equals(object)"/> and inverting the result.
        /// </summary>
        /// <param name="left">The left hand side of the <paramref name="left"/> != <paramref name="right"/> operator.</param>
        /// <param name="right">The right hand side of the <paramref name="left"/> != <paramref name="right"/> operator.</param>
        /// <returns><see langword="true"/> if the two values are not equal; <see langword="false"/> otherwise.</returns>
        public static bool operator !=(IfcProductKey left, IfcProductKey right)
        {
            return !Equals(left, right);
        }

        #endregion

        /// <summary>
        /// Initialize a key.
        /// </summary>
        /// <param name="key">Ifc GUID.</param>
        /// <param name="entityId">Ifc ID.</param>
        public IfcProductKey(IfcGloballyUniqueId key, int entityId)
        {
            Key = key;
            EntityId = entityId;
        }

        /// <summary>
        /// Product identificator.
        /// </summary>
        public IfcGloballyUniqueId Key { get; set; }

        /// <summary>
        /// Ifc identificator.
        /// </summary>
        public int EntityId { get; set; }
    }

    /// <summary>
    /// Pairs an element with an opening or projection feature; used only to build
    /// OpeningsAndProjections and OpeningsCounters.
    /// </summary>
    private struct ElementWithFeature
    {
        internal IIfcElement Element;
        internal IIfcFeatureElement Feature;
    }

}
