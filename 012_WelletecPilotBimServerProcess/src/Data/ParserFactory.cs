/*
 * Creates parsers for a changed model file. For IFC files it first chooses whose parser settings
 * to read. Normally this is the change's coordination model, but if the IFC object has a relation
 * of type System, it is the target of the first such relation. It then builds an IfcParserWrapper
 * and applies mesh simplification, reinforcing bar simplification, optimization, tessellation
 * optimization and solid checking settings before returning it.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.Data
{
    class ParserFactory : IParserFactory
    {
        private readonly ISettingsReader _settingsReader;
        /// <summary>
        /// Passed with the mesh simplification parameters to each new IFC parser.
        /// </summary>
        private readonly string _saveMeshesDirectory;

        public ParserFactory(ISettingsReader settingsReader, string saveMeshesDirectory)
        {
            _settingsReader = settingsReader;
            _saveMeshesDirectory = saveMeshesDirectory;
        }


        public IIfcParser GetNewIfcParser(IFileChangeInfo fileChangeInfo)
        {
            var coordinationModelGuid = fileChangeInfo.CoordinationModel.Id;
            var file = fileChangeInfo.IfcObject;
            // When several System relations exist, only the first one decides the settings source.
            if (file.Relations.Any(r => r.Type == RelationType.System))
            {
                coordinationModelGuid = file.Relations.FirstOrDefault(r => r.Type == RelationType.System).TargetId;
            }
            var parserSettings = _settingsReader.ReadParserSettings(coordinationModelGuid);
            // Service settings are read without an id, so solid checking is the same for every
            // model.
            var serviceSettings = _settingsReader.ReadServiceSettings();
            var parser = new IfcParserWrapper
            {
                SettingsSourceObjectId = parserSettings.SettingsSource
            };
            parser.SetMeshSimplificationParams(parserSettings.MeshProcessorSettings.ToMeshSimplificationParams(), _saveMeshesDirectory);
            var optimizationSettings = parserSettings.OptimizationSettings;
            parser.SetReinforcingBarSimplification(optimizationSettings.ProfileOptimizationSettings.ToBarSimplificationParams());
            {
                var optimizationParams = optimizationSettings.ToOptimizationParams();
                parser.SetOptimizationParams(optimizationParams);
                parser.SetTessellationOptimizationParams(optimizationSettings.TessellationOptimizationSettings.ToTessellationOptimizationParams());
            }
            parser.SetCheckSolids(serviceSettings.CheckSolidsWhenParsingModel);
            return parser;
        }

        /// <summary>
        /// Returns a fresh wrapper on each call; no settings are applied to it.
        /// </summary>
        public IPointCloudParser GetNewPointCloudParser(IFileChangeInfo fileChangeInfo)
        {
            var coordinationModelGuid = fileChangeInfo.CoordinationModel.Id;
            var file = fileChangeInfo.IfcObject;
            if (file.Relations.Any(r => r.Type == RelationType.System))
            {
                coordinationModelGuid = file.Relations.FirstOrDefault(r => r.Type == RelationType.System).TargetId;
            }
            return new PointCloudParserWrapper();
        }
    }
}
