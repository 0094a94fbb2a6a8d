/*
 * Builds a model checker folder from a parsed IDS document in one pass. Each specification becomes
 * an analytic schema inside a folder that the model checker service creates. All of the search
 * sets point at one new search set folder id, which is only recorded in the import state and is
 * not created here. The import state is passed by reference, so a caller can reuse one state
 * across several imports or get a new one back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK.Builders;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using Xbim.InformationSpecifications;

namespace Welletec.Pilot.BimIds
{
    /// <summary>
    /// Turns an IDS document into a folder of new analytic schemas, one a specification: its
    /// applicability facets make one search set (all of them must match), each requirement facet a
    /// search set of its own with the facet's cardinality. The search sets are imported ones: they
    /// go into a new search set folder recorded in the import state, and are stored when the journal
    /// is saved.
    /// </summary>
    public static class BimIdsParserWrapper
    {
        public static BimModelCheckerAnalyticSchemaFolder Parse(Xids xids, string name, Guid rootSearchFolderId, Guid rootNodeId,
            IBimModelCheckerService modelCheckerService, IBimModelCheckerCommandSource commandSource, ref IdsImportState importState)
        {
            // A null state is replaced by a new one and handed back through ref, so the caller
            // keeps the record of the folder made by this call.
            if (importState == null)
                importState = new IdsImportState();

            // Each call adds a new entry under a fresh id, so importing the same file twice
            // records two folders, both with the given name and parent.
            var searchSetFolderId = Guid.NewGuid();
            importState.Folders[searchSetFolderId] = (name, rootSearchFolderId);

            var serializer = new SearchSetSerializer();
            var folder = modelCheckerService.CreateAnalyticSchemaFolder(Guid.NewGuid(), rootNodeId, name, true);
            foreach (var specification in xids.AllSpecifications())
            {
                // A specification without a name takes the import's name, so its schema and search
                // sets are all named after the file's import.
                var specificationName = specification.Name ?? name;
                var schema = modelCheckerService.CreateAnalyticSchema(Guid.NewGuid(), folder.Id, specificationName,
                    specification.Description ?? string.Empty, -1, -1, true);

                // All applicability facets go into one And builder, so an element must match every
                // facet to be in scope. ParseFacet gets no requirement options here.
                var applicabilityBuilder = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.And);
                foreach (var facet in specification.Applicability.Facets)
                    BimIdsParser.ParseFacet(facet, null, applicabilityBuilder);
                // The applicability search set always gets Expected, whatever the document says.
                var applicabilities = new List<BimModelCheckerSearchItem>
                {
                    modelCheckerService.CreateModelCheckSearchSet(Guid.NewGuid(), searchSetFolderId, specificationName,
                        serializer.SerializeToJson(applicabilityBuilder.Build()), null, null, commandSource, BimCardinality.Expected, true)
                };

                var requirements = new List<BimModelCheckerSearchItem>();
                // Requirement facets are counted from 1 to name their search sets: a specification
                // 'Walls' with two requirements gives 'Walls (1)' and 'Walls (2)'.
                var number = 0;
                foreach (var facet in specification.Requirement.Facets)
                {
                    number++;
                    // Takes the first option whose RelatedFacet == facet. With none, options is
                    // null, the facet is parsed without options, and its cardinality falls back to
                    // Expected.
                    var options = specification.Requirement.RequirementOptions.FirstOrDefault(o => o.RelatedFacet == facet);
                    var requirementBuilder = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.And);
                    BimIdsParser.ParseFacet(facet, options, requirementBuilder);
                    requirements.Add(modelCheckerService.CreateModelCheckSearchSet(Guid.NewGuid(), searchSetFolderId, $"{specificationName} ({number})",
                        serializer.SerializeToJson(requirementBuilder.Build()), null, null, commandSource, ToBimCardinality(options), true));
                }

                schema.FillRequirenments(applicabilities, requirements);
                folder.AddItem(schema);
            }

            // A document with no specifications gives an empty folder, yet its search set folder
            // is still recorded in the import state.
            return folder;
        }

        private static BimCardinality ToBimCardinality(RequirementCardinalityOptions options)
        {
            // A null options, Expected, or any other value not listed falls to the default and
            // gives Expected. Only Prohibited and Optional map to their own values.
            switch (options?.RelatedFacetCardinality)
            {
                case Cardinality.Prohibited:
                    return BimCardinality.Prohibited;
                case Cardinality.Optional:
                    return BimCardinality.Optional;
                default:
                    return BimCardinality.Expected;
            }
        }
    }
}
