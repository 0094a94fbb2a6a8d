/*
 * Turns an IFC file into model-database nodes and geometry. Parse opens one model, builds an
 * indexing context and writes every node. ParseDelta opens the previous and the new file, lets the
 * new context diff itself against the old one, removes the old revision's objects by GUID and
 * writes only what the diff left to create. WriteNodes asks the context for each product's
 * properties, materials, parent and representation items; CreateGeometry and CreateFeatures then
 * pass those items to BimGeometryCreator. One tessellation creator, result cache and mesh GUID
 * generator serve every product of every parse on the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using Welletec.Pilot.BimUtils;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc
{
    /// <summary>
    /// The IFC parser of the BIM server: checks the file's schema, opens the model, builds the
    /// parsing context (hierarchy, relations, properties, materials, styles, search index) and
    /// writes the model's nodes into the model database: the project, the "Others" node when a
    /// product has no parent, the spatial structure and the products with their attributes and
    /// materials. A delta parse compares the new file with the previous one and writes only the
    /// changed products, removing those that are gone.
    /// </summary>
    public class BimIfcParser : IBimParser
    {
        public Guid SettingsSourceObjectId { get; set; }

        public MeshSimplificationParams MeshSimplificationParams { get; set; } = new MeshSimplificationParams();

        /// <summary>
        /// Handed to BimGeometryCreator for every representation item of every product.
        /// </summary>
        public BarSimplificationParams BarSimplificationParams { get; set; } = new BarSimplificationParams();

        /// <summary>
        /// Used only when a context is initialized, for both the old and the new model in a delta
        /// parse.
        /// </summary>
        public OptimizationParams OptimizationParams { get; set; } = new OptimizationParams();

        /// <summary>
        /// Handed to BimGeometryCreator with each item, next to BarSimplificationParams.
        /// </summary>
        public TessellationOptimizationParams TessellationOptimizationParams { get; set; } = new TessellationOptimizationParams();

        public string SaveMeshesDirectory { get; set; } = string.Empty;

        /// <summary>
        /// Created once per parser and reused for all items and products; it is never replaced.
        /// </summary>
        private readonly BimTessellationCreator _tessellationCreator = new BimTessellationCreator();

        /// <summary>
        /// The same instance goes to every geometry call for the parser's lifetime.
        /// </summary>
        private readonly IGeometryResultCache _geometryResultCache = new GeometryResultNoCaching();

        /// <summary>
        /// Shared by all geometry calls of this parser.
        /// </summary>
        private readonly IMeshGuidGenerator _meshGuidGenerator = new MeshGuidGenerator();

        public BimIfcParser()
        {
            // Runs in the constructor, so the engine is started before the first Parse or
            // ParseDelta on this instance.
            BimEngine.Start();
        }

        public void Parse(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger)
        {
            // Arguments of any other type are ignored: nothing is written, no error is raised and
            // no progress is reported.
            if (!(arguments is IfcParsingArguments args))
                return;

            progress?.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.FileLoading).WithProgress(0));
            // The usings dispose in reverse order, so the context is released before the store it
            // reads from; this context is built with indexing requested.
            using (var model = OpenModel(args.FilePath))
            using (var context = CreateContext(model, args, logger, true))
            {
                progress?.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.ModelCreate).WithProgress(0));
                WriteNodes(context, dataProvider, progress, logger);
            }
        }

        public void ParseDelta(ParsingArguments arguments, BimDataProvider dataProvider, BimProgress progress, IBimPathManager pathManager, ILog logger)
        {
            if (!(arguments is IfcParsingArguments args))
                return;

            progress?.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.FileLoading).WithProgress(0));
            // Both files pass the schema check in OpenModel, so an unsupported schema in either
            // throws before anything is removed or written.
            using (var oldModel = OpenModel(args.PreviousFilePath))
            using (var model = OpenModel(args.FilePath))
            using (var oldContext = CreateContext(oldModel, args, logger, false))
            using (var context = CreateContext(model, args, logger, true))
            {
                progress?.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.ModelCreate).WithProgress(0));
                // Must run before the removal and WriteNodes below: it fills
                // oldContext.IdsToDelete and narrows the new context's lists of ids to create.
                context.FindDifference(oldContext);

                // The old revision's entities that are gone or changed are removed by their ids.
                var removed = oldContext.IdsToDelete
                    .Select(id => oldModel.Instances[id])
                    .OfType<IIfcRoot>()
                    .Select(x => IfcGuid.FromIfcGuid(x.GlobalId))
                    .Distinct()
                    .ToList();
                // Distinct folds entity labels that share one GlobalId into one GUID, and entities
                // that are not IIfcRoot drop out; with nothing left no storage call is made.
                if (removed.Any())
                {
                    dataProvider.BimObjectStorage.RemoveObjects(removed);
                }

                WriteNodes(context, dataProvider, progress, logger);
            }
        }

        public void Dispose()
        {
        }

        private static IfcStore OpenModel(string path)
        {
            // The call returns error text rather than a version: null or empty means the file is
            // accepted, and any other text becomes the exception message.
            var schemaError = IfcSchemaValidator.GetSchemaVersion(path);
            if (!string.IsNullOrEmpty(schemaError))
            {
                throw new NotSupportedException(schemaError);
            }

            return IfcStore.Open(path);
        }

        private BimParsingContext CreateContext(IfcStore model, IfcParsingArguments args, ILog logger, bool needToIndex)
        {
            // The file processor names a new folder for the search index and removes it afterwards.
            needToIndex = needToIndex && !string.IsNullOrEmpty(args.IndexDirectory);
            // Directory.CreateDirectory does nothing when the folder already exists.
            if (needToIndex)
            {
                Directory.CreateDirectory(args.IndexDirectory);
            }

            var context = new BimParsingContext(model, args, logger, needToIndex);
            // On failure the half-built context is disposed before throwing, and a generic
            // InvalidOperationException stands in when Initialize gives no exception.
            if (!context.Initialize(true, OptimizationParams, out var exception))
            {
                context.Dispose();
                throw exception ?? new InvalidOperationException("The IFC parsing context was not initialized.");
            }

            return context;
        }

        /// <summary>
        /// Nodes are added in a fixed order: the project, the Others node, the spatial structure,
        /// then the products with their geometry; only the product loop reports progress or honours
        /// cancellation.
        /// </summary>
        private void WriteNodes(BimParsingContext context, BimDataProvider dataProvider, BimProgress progress, ILog logger)
        {
            var storage = dataProvider.BimObjectStorage;
            var project = context.Project;

            if (context.WriteProject)
            {
                // The project is the root of the tree: its parent GUID is Guid.Empty.
                storage.AddObject(CreateNode(context, project, Guid.Empty));
            }

            if (context.ShouldWriteOthers())
            {
                storage.AddObject(context.GetOthersNode());
            }

            // Distinct keeps an id listed twice from producing two nodes; ids that do not resolve
            // to an IIfcProduct are skipped.
            foreach (var id in context.StructuredIdsToCreate.Distinct())
            {
                if (context.GetProductById(id) is IIfcProduct structure)
                {
                    var node = CreateNode(context, structure, context.GetParentGuid(structure.GlobalId, structure));
                    // Only grids carry a GridObject; other structure nodes keep just their
                    // properties.
                    if (structure is IIfcGrid grid)
                    {
                        node.GridObject = context.BuildGridObject(grid, logger);
                    }

                    storage.AddObject(node);
                }
            }

            // Materialized once so Count is known for the percentage and ids are not resolved
            // twice.
            var products = context.ProductIdsToCreate.Distinct().ToList();
            for (var i = 0; i < products.Count; i++)
            {
                // Checked before each product; on cancel the nodes already added stay in storage
                // and no final progress is sent.
                if (progress != null && progress.Canceled)
                {
                    return;
                }

                if (!(context.GetProductById(products[i]) is IIfcProduct product))
                {
                    continue;
                }

                var node = CreateNode(context, product, context.GetParentGuid(product.GlobalId, product));
                // Material attributes are appended after the property attributes built in
                // CreateNode.
                node.Attributes = node.Attributes.Concat(context.BuildMaterials(product.EntityLabel)).ToArray();
                // Replaces the NO_REPRESENTATION that CreateNode sets; the string form and the
                // search index both take the combined status.
                node.RepresentationStatusFlag = CreateGeometry(context, product, node, dataProvider, logger);
                node.RepresentationStatus = node.RepresentationStatusFlag.ToString();
                context.IndexRepresentationStatus(node.Guid, node.RepresentationStatus);
                storage.AddObject(node);

                // Integer percentage: with 3 products the reports are 1*100/3 = 33, then 66, then
                // 100. Count is at least 1 inside the loop, so there is no division by zero.
                progress?.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.MeshCreate).WithProgress((i + 1) * 100 / products.Count));
            }
        }

        /// <summary>
        /// A product's geometry is made from its representation items by BimGeometryCreator, each
        /// item in its representation transform (the mapped item's, then the product's placement),
        /// with the solids of the openings and projections that cut the product; its tessellations go
        /// to the model database, its solids and meshes to the solid database. A product without
        /// items has no geometry. The statuses of the items are combined; a failure of the geometry
        /// kernel (not enabled without its licence, see BimEngine) is reported as the creator
        /// reports it.
        /// </summary>
        private IfcRepresentationStatus CreateGeometry(BimParsingContext context, IIfcProduct product, IfcNode node, BimDataProvider dataProvider, ILog logger)
        {
            // A product with no entry in the map, or an empty one, gets no geometry call at all.
            if (!context.ProductShapeIdsToRepresentationsMap.TryGetValue(product.EntityLabel, out var items) || !items.Any())
            {
                return IfcRepresentationStatus.NO_REPRESENTATION;
            }

            // A parse error recorded by the context wins over geometry: it is logged and no item
            // is built.
            if (context.ProductIdsAndParseErrors.TryGetValue(product.EntityLabel, out var error))
            {
                logger?.Warn($"#{product.EntityLabel} {product.GlobalId}: {error}");
                return IfcRepresentationStatus.IFC_PARSING_ERROR;
            }

            // The match is case-insensitive on the EXPRESS type name, and any name outside IfcType
            // falls back to IFCTYPEOBJECT.
            var productType = Enum.TryParse<IfcType>(product.ExpressType.Name, true, out var type) ? type : IfcType.IFCTYPEOBJECT;
            // Built once per product and handed to every item, so each item is cut by the same
            // openings and projections.
            var features = CreateFeatures(context, product, logger);
            // One compensation object is shared by all items of the product.
            var meshCompensation = new MeshCompensationData();
            // Each item's status is OR-ed in, so the result keeps every flag that any item
            // reported.
            var status = IfcRepresentationStatus.SUCCESS;
            foreach (var entityId in items)
            {
                // Entries that do not resolve to a representation item are skipped without
                // changing the status.
                if (!(context.Model.Instances[entityId.itemId] is IIfcRepresentationItem item))
                {
                    continue;
                }

                try
                {
                    var transform = context.GetRepresentationTransform(entityId, product);
                    var result = BimGeometryCreator.CreateRepresentationGeomertry(item, transform, meshCompensation, node.Guid, productType, node.Revision,
                        dataProvider.BimObjectStorage, dataProvider.BimSolidStorage, context, null, BarSimplificationParams, _tessellationCreator,
                        TessellationOptimizationParams, _geometryResultCache, logger, _meshGuidGenerator, features);
                    if (result.Status != IfcRepresentationStatus.SUCCESS)
                    {
                        logger?.Warn($"#{product.EntityLabel} {product.GlobalId}: item #{item.EntityLabel} {result.Status} {string.Join(", ", result.StatusDetails)}");
                    }

                    status |= result.Status;
                }
                catch (Exception e)
                {
                    logger?.Error($"#{product.EntityLabel} {product.GlobalId}: item #{item.EntityLabel}: {e.Message}");
                    status |= IfcRepresentationStatus.C3D_EXEPTION;
                }
            }

            return status;
        }

        /// <summary>
        /// The solids of the openings and projections of a product, each in its own representation
        /// transform; a feature whose solid cannot be made is left out (the product is then not cut
        /// by it).
        /// </summary>
        private static List<BimSolidInfo> CreateFeatures(BimParsingContext context, IIfcProduct product, ILog logger)
        {
            var features = new List<BimSolidInfo>();
            // A product with no openings or projections gets an empty list, which is never null.
            if (!context.OpeningsAndProjections.TryGetValue(product.EntityLabel, out var featureIds))
            {
                return features;
            }

            foreach (var featureId in featureIds)
            {
                // A feature is skipped when it is not a product or has no representation items.
                if (!(context.Model.Instances[featureId] is IIfcProduct feature) ||
                    !context.ProductShapeIdsToRepresentationsMap.TryGetValue(featureId, out var featureItems))
                {
                    continue;
                }

                foreach (var entityId in featureItems)
                {
                    if (!(context.Model.Instances[entityId.itemId] is IIfcRepresentationItem item))
                    {
                        continue;
                    }

                    try
                    {
                        var solidInfo = BimGeometryCreator.CreateSolidInfo(featureId, item, context.GetRepresentationTransform(entityId, feature), context, logger);
                        // A null solid adds nothing, so the product is not cut by that item.
                        if (solidInfo != null)
                        {
                            features.Add(solidInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        logger?.Warn($"#{product.EntityLabel} {product.GlobalId}: feature #{featureId} is not subtracted: {e.Message}");
                    }
                }
            }

            return features;
        }

        private static IfcNode CreateNode(BimParsingContext context, IIfcProduct product, Guid parentGuid)
        {
            // The list always holds exactly one type, with IFCTYPEOBJECT for names outside
            // IfcType.
            var types = Enum.TryParse<IfcType>(product.ExpressType.Name, true, out var type)
                ? new List<IfcType> { type }
                : new List<IfcType> { IfcType.IFCTYPEOBJECT };

            // The status starts as NO_REPRESENTATION; WriteNodes overwrites it for products, while
            // structure nodes keep it.
            return new IfcNode
            {
                Guid = IfcGuid.FromIfcGuid(product.GlobalId),
                ParentGuid = parentGuid,
                Name = product.Name.ToString(),
                Type = product.ExpressType.ExpressName,
                RepresentationTypeEnum = types,
                RepresentationStatusFlag = IfcRepresentationStatus.NO_REPRESENTATION,
                RepresentationStatus = IfcRepresentationStatus.NO_REPRESENTATION.ToString(),
                MeshesProperties = new Dictionary<Guid, List<MeshProperties>>(),
                Attributes = context.BuildProperties(product.EntityLabel, context.IgnoreEmptyProperties).ToArray()
            };
        }

        /// <summary>
        /// Project overload: the type is always IFCTYPEOBJECT and the node is otherwise built like
        /// a product node.
        /// </summary>
        private static IfcNode CreateNode(BimParsingContext context, IIfcProject project, Guid parentGuid)
        {
            return new IfcNode
            {
                Guid = IfcGuid.FromIfcGuid(project.GlobalId),
                ParentGuid = parentGuid,
                Name = project.Name.ToString(),
                Type = project.ExpressType.ExpressName,
                RepresentationTypeEnum = new List<IfcType> { IfcType.IFCTYPEOBJECT },
                RepresentationStatusFlag = IfcRepresentationStatus.NO_REPRESENTATION,
                RepresentationStatus = IfcRepresentationStatus.NO_REPRESENTATION.ToString(),
                MeshesProperties = new Dictionary<Guid, List<MeshProperties>>(),
                Attributes = context.BuildProperties(project.EntityLabel, context.IgnoreEmptyProperties).ToArray()
            };
        }
    }
}
