/*
 * Sets IgnoreIndex on further attributes, reusing the lookup helpers and the model part list from
 * S20241206_IgnoreIndex. It flags transformation, optimization and mesh processor settings on each
 * model part type, the two settings attributes on the coordination model, the search request on
 * search sets and node visibility on view points. Absent or deleted types and absent attributes
 * are skipped. The version is raised and the metadata saved on every run.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    /// <summary>
    /// Declared as a non-static class, although every member is static.
    /// </summary>
    public class S20241209_IgnoreIndex2
    {
        public const string BIM_OBJECT_ATTRIBUTE_NODES_VISIBILITY = "nodesVisibility";
        public const string BIM_TRANSFORMATION_ATTRIBUTE = "bim_transformation";
        public const string BIM_OPTIMIZATION_SETTINGS_ATTRIBUTE = "bim_optimization_settings";
        public const string BIM_MESH_PROCESSOR_SETTINGS_ATTRIBUTE = "bim_mesh_processor_settings";
        public const string BIM_SEARCH_REQUEST_ATTRIBUTE = "searchRequest";
        
        public const string BIM_COORDINATION_MODEL = "bim_coordinationModel";
        public const string BIM_SEARCH_SET = "bim_searchSet";  

        public static int Version => 20241209;

        public static async Task UpdateAsync(Func<Task<DMetadata>> metadataSelector, Func<DMetadata, Task> metadataUpdater)
        {
            var metaData = await metadataSelector() ?? throw new Exception("Failed to read metadata.");

            // The same three model part names, in the same order as in the earlier script.
            foreach (var modelPart in S20241206_IgnoreIndex.AllModelParts())
            {
                S20241206_IgnoreIndex.SetIgnore(metaData, modelPart, BIM_TRANSFORMATION_ATTRIBUTE);
                S20241206_IgnoreIndex.SetIgnore(metaData, modelPart, BIM_OPTIMIZATION_SETTINGS_ATTRIBUTE);
                S20241206_IgnoreIndex.SetIgnore(metaData, modelPart, BIM_MESH_PROCESSOR_SETTINGS_ATTRIBUTE);
            }

            // The coordination model gets only the two settings attributes, not the
            // transformation.
            S20241206_IgnoreIndex.SetIgnore(metaData, BIM_COORDINATION_MODEL, BIM_OPTIMIZATION_SETTINGS_ATTRIBUTE);
            S20241206_IgnoreIndex.SetIgnore(metaData, BIM_COORDINATION_MODEL, BIM_MESH_PROCESSOR_SETTINGS_ATTRIBUTE);

            S20241206_IgnoreIndex.SetIgnore(metaData, BIM_SEARCH_SET, BIM_SEARCH_REQUEST_ATTRIBUTE);

            // The view point type name comes from the earlier script's public constant.
            S20241206_IgnoreIndex.SetIgnore(metaData, S20241206_IgnoreIndex.BIM_VIEW_POINT, BIM_OBJECT_ATTRIBUTE_NODES_VISIBILITY);
            
            metaData.Version++;
            await metadataUpdater(metaData);
        }
    }
}
