/*
 * Reads and stores BIM processing settings that are kept as serialized attributes on objects in
 * the data source. On construction it makes sure a global settings object exists, creating it with
 * default common, optimization and mesh processor settings when it is absent. Per-object settings
 * are resolved by walking from the target object up through its parents until an object of a
 * coordination model, model part folder or model part type carries the requested attribute.
 * Reaching a coordination model without that attribute, or running out of parents, falls back to
 * the global object. Per-extension file processor commands are stored as prefixed attributes on
 * the global object.
 */
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    public class SettingsReader: ISettingsReader
    {
        private readonly IDataSource _dataSource;
        private readonly IServiceSettingsProvider _serviceSettingsProvider;
        private readonly IParsingSettingsSerializer _settingsSerializer;
        private readonly INType _globalSettingsType;
        private readonly IEnumerable<INType> _modelPartTypes;
        private readonly INType _coordinationModelType;
        private readonly INType _modelPartFolderType;
        public SettingsReader(IDataSource dataSource, IServiceSettingsProvider serviceSettingsProvider)
        {
            _dataSource = dataSource;
            _serviceSettingsProvider = serviceSettingsProvider;
            _settingsSerializer = new ParsingSettingsSerializer();
            // Types are resolved once here, and FindSettingsStorage compares object type ids
            // against them on every lookup.
            _globalSettingsType = _dataSource.GetType("bim_settings");
            _coordinationModelType = _dataSource.GetType("bim_coordinationModel");
            _modelPartFolderType = _dataSource.GetType("bim_modelPartFolder");
            _modelPartTypes = _dataSource.GetTypes(BimSystemTypeNames.AllModelParts());
            // This call runs last because it needs _globalSettingsType and _settingsSerializer to
            // be assigned already.
            InitGlobalSettings();
        }

        public ServiceSettings ReadServiceSettings()
        {
            return _serviceSettingsProvider.GetSettings();
        }

        public void SaveServiceSettings(ServiceSettings settings)
        {
            _serviceSettingsProvider.SaveSettings(settings);
        }

        public CommonSettings ReadCommonSettings()
        {
            var settingsSource = _dataSource.GetObject(BimGlobalSettings.SettingsObjectId);
            // The search starts at the global object, whose type matches none of the tested types
            // and whose parent is empty when created here, so the search ends on the global object
            // itself.
            var (obj, _) = FindSettingsStorage(settingsSource, "bim_common_settings");
            return _settingsSerializer?
                .DeserializeCommon(obj.Attributes["bim_common_settings"].StrValue);
        }
        
        public MeshProcessorSettings ReadMeshProcessorSettings(Guid targetObjectId)
        {

            var targetObject = _dataSource.GetObject(targetObjectId);
            var (obj, _) = FindSettingsStorage(targetObject, "bim_mesh_processor_settings");
            return _settingsSerializer?
                .DeserializeMesh(obj.Attributes["bim_mesh_processor_settings"].StrValue);
        }

        public OptimizationSettings ReadOptimizationSettings(Guid targetObjectId)
        {

            var targetObject = _dataSource.GetObject(targetObjectId);
            var (obj, _) = FindSettingsStorage(targetObject, "bim_optimization_settings");
            return _settingsSerializer?
                .DeserializeOptimization(obj.Attributes["bim_optimization_settings"].StrValue);
        }

        public ParserSettings ReadParserSettings(Guid targetObjectId)
        {
            ParserSettings parserSettings = new ParserSettings();
            var targetObject = _dataSource.GetObject(targetObjectId);
            var (meshSettingsObject, meshSettingsSource) = FindSettingsStorage(targetObject, "bim_mesh_processor_settings");
            parserSettings.MeshProcessorSettings = _settingsSerializer
                .DeserializeMesh(meshSettingsObject.Attributes["bim_mesh_processor_settings"].StrValue);
            var (optimizationSettingsObject, optimizationSettingsSource) = FindSettingsStorage(targetObject, "bim_optimization_settings");
            parserSettings.OptimizationSettings = _settingsSerializer
                .DeserializeOptimization(optimizationSettingsObject.Attributes["bim_optimization_settings"].StrValue);
            // The more specific source is chosen by enum order: Global 0, CoordinationModel 1,
            // ModelPart 2, ModelPartFolder 3. For example, mesh settings from a model part (2) and
            // optimization settings from global (0) give the model part's id. On a tie, the
            // optimization source's id is used.
            parserSettings.SettingsSource = meshSettingsSource > optimizationSettingsSource ? meshSettingsObject.Id : optimizationSettingsObject.Id;
            return parserSettings;
        }

        public async Task RegisterFileProcessorAsync(string fileExt, string commandName)
        {
            var globalSettingsObject = _dataSource.GetObject(BimGlobalSettings.SettingsObjectId);
            var m = _dataSource.GetModifier();
            // The attribute name is the prefix followed by the extension, and the change set is
            // applied and awaited before the method returns.
            m.EditObject(globalSettingsObject)
                .SetAttribute(BimGlobalSettings.FileSettingsAttributePrefix + fileExt, commandName);
            var changeId = m.Apply();
            await _dataSource.WaitChangeSetAsync(changeId);
        }

        public string GetFileProcessor(string fileExt)
        {
            var globalSettingsObject = _dataSource.GetObject(BimGlobalSettings.SettingsObjectId);
            var isFofFileProcessorDefined = globalSettingsObject.Attributes.TryGetValue(
                BimGlobalSettings.FileSettingsAttributePrefix + fileExt,
                out DValue path);
            // Returns null when no processor is registered for the extension; otherwise the stored
            // DValue is converted with its string cast.
            return isFofFileProcessorDefined ? (string)path : null;
        }

        private void InitGlobalSettings()
        {
            var globalSettings = _dataSource.GetObject(BimGlobalSettings.SettingsObjectId);
            // An existing global object is left untouched, so stored settings are never replaced
            // by defaults.
            if (globalSettings != null)
                return;
            var builder = _dataSource.GetModifier();
            var settings = builder.CreateObject(BimGlobalSettings.SettingsObjectId, Guid.Empty, _globalSettingsType.Id);
            settings.SetAttribute("bim_common_settings",
                _settingsSerializer.Serialize(new CommonSettings().ToDefault()));
            settings.SetAttribute("bim_optimization_settings",
                _settingsSerializer.Serialize(new OptimizationSettings().ToDefault()));
            settings.SetAttribute("bim_mesh_processor_settings",
                _settingsSerializer.Serialize(new MeshProcessorSettings().ToDefault()));
            // Adds an Allow record with View level and no expiry, since DateTime.MaxValue is used
            // as the end date.
            settings.AddAccessRecord(0, AccessLevel.View, DateTime.MaxValue, AccessInheritance.InheritUntilSecret,
                                     AccessType.Allow);
            var changeId = builder.Apply();

            // This blocks synchronously on the change set because it runs from the constructor,
            // which cannot await.
            _dataSource.WaitChangeSetAsync(changeId).Wait();
        }

        private enum SourceType
        {
            Global,
            CoordinationModel,
            ModelPart,
            ModelPartFolder,
        }
        private (INObject, SourceType) FindSettingsStorage(INObject child, string attributeName)
        {
            // The global object is the default and is returned unchanged when child is null or no
            // matching ancestor is found.
            SourceType sourceType = SourceType.Global;
            INObject source = _dataSource.GetObject(BimGlobalSettings.SettingsObjectId);

            if (child == null)
                return (source, sourceType);

            // Although a queue is used, each step enqueues at most one parent, so the search is a
            // straight walk up the parent chain.
            var queue = new Queue<INObject>();
            queue.Enqueue(child);
            while (queue.Any())
            {
                var current = queue.Dequeue();
                if (TryFindSource(queue, current, attributeName, ref sourceType, ref source))
                    break;
            }
            return (source, sourceType);
        }

        private bool TryFindSource(Queue<INObject> queue, INObject obj, string attributeName, ref SourceType type, ref INObject source)
        {
            // An object supplies settings only if it has the attribute and is of one of the three
            // recognised types, which are checked in the order coordination model, folder, model
            // part.
            if (obj.Attributes != null && obj.Attributes.ContainsKey(attributeName))
            {
                if (_coordinationModelType.Id == obj.TypeId)
                {
                    type = SourceType.CoordinationModel;
                    source = obj;
                    return true;
                }
                if (_modelPartFolderType.Id == obj.TypeId)
                {
                    type = SourceType.ModelPartFolder;
                    source = obj;
                    return true;
                }
                var modelPart = _modelPartTypes.Any(x => x.Id == obj.TypeId);
                if (modelPart)
                {
                    type = SourceType.ModelPart;
                    source = obj;
                    return true;
                }
            }
            // A coordination model without the attribute stops the walk and resets the result to
            // the global object, so ancestors above a coordination model are never consulted.
            if (_coordinationModelType.Id == obj.TypeId)
            {
                type = SourceType.Global;
                source = _dataSource.GetObject(BimGlobalSettings.SettingsObjectId);
                return true;
            }
            // A root object with an empty parent id, or a parent missing from the data source,
            // ends the walk with the global default.
            if (obj.ParentId != Guid.Empty)
            {
                var parent = _dataSource.GetObject(obj.ParentId);
                if (parent != null)
                    queue.Enqueue(parent);
            }
            return false;
        }
    }
}
