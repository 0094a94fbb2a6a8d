/*
 * Resolves converter settings for a file object across three levels of objects, and publishes each
 * converter's setting descriptors on a global settings object. For each descriptor, ReadSettings
 * builds an attribute name from the file's extension and the setting name, then takes the first
 * non-empty value from the model part, the coordination model or the global object, in that order.
 * Each stored value is XML, and the text of its first SettingsValue element is the value used. The
 * model part is reached through the file's reference relation, and the coordination model through
 * the project found by walking up the parents.
 */
using Welletec.Pilot.DataModifier;
using System;
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.DataClasses;
using PilotFilesListener.Converters;
using Welletec.Pilot.BimConverters.Core;
using System.Collections.Generic;
using System.IO;

namespace PilotFilesListener.Settings
{
    public class ConverterSettingsProvider : IConverterSettingsProvider
    {
        private readonly IBackend _apiBackend;
        private readonly SettingsDescriptorSerializer _settingsSerializer;
        private readonly INType _coordinationModelType;

        public ConverterSettingsProvider(IBackend backend)
        {
            _apiBackend = backend;
            _settingsSerializer = new SettingsDescriptorSerializer();
            // Looked up once; GetCoordinationModel matches project children against this type's
            // Id.
            _coordinationModelType = backend.GetType("bim_coordinationModel");
        }

        public OperationSettings ReadSettings(INObject fileObject, ICadFarmConverter converter)
        {
            var modelPart = GetModelPart(fileObject);
            var coordinationModel = GetCoordinationModel(fileObject);
            var globalSettings = _apiBackend.GetObject(Constants.SettingsObjectId);

            IEnumerable<ConverterSettingDescriptor> settings = converter.Settings;

            SourceType source = SourceType.Global;

            var rslt = new OperationSettings();

            // A title of "house.rvt" gives "rvt", so a setting named "Mode" is read from
            // "rvt_Mode"; a title with no extension gives names like "_Mode".
            string converterExtention = Path.GetExtension(fileObject.Attributes["$Title"].StrValue).TrimStart('.');
            foreach (var s in settings)
            {
                string name = converterExtention + "_" + s.Name;
                // An empty string counts as unset and falls through to the next level; a setting
                // with no non-empty value at any level is left out of SettingsValues.
                if (modelPart != null && modelPart.Attributes.ContainsKey(name) &&
                    modelPart.Attributes[name].StrValue != String.Empty)
                {
                    // Add throws if two descriptors share a Name.
                    rslt.SettingsValues.Add(s.Name, ExtractSettingData(modelPart.Attributes[name].StrValue));
                    source = SourceType.ModelPart;
                }
                else if (coordinationModel != null && coordinationModel.Attributes.ContainsKey(name) &&
                         coordinationModel.Attributes[name].StrValue != String.Empty)
                {
                    rslt.SettingsValues.Add(s.Name, ExtractSettingData(coordinationModel.Attributes[name].StrValue));
                    // source only moves up the enum order, so one model-part hit keeps ModelPart
                    // as the reported source even when other settings came from lower levels.
                    if (source < SourceType.CoordinationModel)
                        source = SourceType.CoordinationModel;
                }
                else if (globalSettings.Attributes.ContainsKey(name) &&
                         globalSettings.Attributes[name].StrValue != String.Empty)
                {
                    rslt.SettingsValues.Add(s.Name, ExtractSettingData(globalSettings.Attributes[name].StrValue));
                }
            }

            // SettingsSource names the highest level that supplied any value; it stays the global
            // object's id when nothing came from the part or the model, including when no value
            // was found at all.
            switch (source)
            {
                case SourceType.ModelPart:
                    rslt.SettingsSource = modelPart.Id;
                    break;
                case SourceType.CoordinationModel:
                    rslt.SettingsSource = coordinationModel.Id;
                    break;
                case SourceType.Global:
                    rslt.SettingsSource = globalSettings.Id;
                    break;
            }

            return rslt;
        }

        private string ExtractSettingData(string attributeValue)
        {
            var xDocument = XDocument.Parse(attributeValue);
            // Returns the text of the first SettingsValue element at any depth, or null when there
            // is none; XDocument.Parse throws on text that is not XML.
            return xDocument.Descendants("SettingsValue").FirstOrDefault()?.Value;
        }

        private INObject GetModelPart(INObject fileObject)
        {
            // The first Reference relation points at the BIM document; an empty TargetId ends the
            // search with null.
            var bimDocument = fileObject.Relations.FirstOrDefault(r => r.Type == RelationType.Reference).TargetId;

            if (bimDocument == Guid.Empty) return null;

            var bimDocumentObject = _apiBackend.GetObject(bimDocument);

            if (bimDocumentObject == null) return null;

            // The document's first Descendant relation targets the model part.
            var parentId = bimDocumentObject.Relations.FirstOrDefault(r => r.Type == RelationType.Descendant).TargetId;

            return parentId == Guid.Empty ? null : _apiBackend.GetObject(parentId);
        }

        #region CoordinationModelProvider

        public INObject GetCoordinationModel(INObject nObject)
        {
            var project = GetProject(nObject);

            if (project == null)
            {
                // When no project is found this throws, and so does ReadSettings, which calls this
                // method.
                throw new Exception("Project not found");
            }

            // Prefers a direct child of the project with the coordination model type; failing
            // that, it uses the model part's parent, and otherwise it returns null.
            var coordinationModelId = project.Children.FirstOrDefault(child => child.TypeId == _coordinationModelType.Id).ObjectId;

            if (coordinationModelId == Guid.Empty)
            {
                var modelPart = GetModelPart(nObject);
                if (modelPart != null && modelPart.ParentId != Guid.Empty)
                {
                    coordinationModelId = modelPart.ParentId;
                }
                else
                {
                    return null;
                }
            }

            return _apiBackend.GetObject(coordinationModelId);
        }

        private INObject GetProject(INObject obj)
        {
            var projectId = FindParentProjectId(obj);
            if (projectId != Guid.Empty)
            {
                return _apiBackend.GetObject(projectId);
            }

            DValue value;
            // Fallback when the parent walk gives an empty id: the project id is stored as a
            // string in this attribute, and new Guid throws if that string is not a Guid.
            if (obj.Attributes.TryGetValue("Delete_source_EFED1D30-E3E2-49E1-BDF3-13C544DADE9F", out value))
            {
                projectId = new Guid(value.StrValue);
            }
            if (projectId != Guid.Empty)
            {
                return _apiBackend.GetObject(projectId);
            }

            return null;
        }

        private Guid FindParentProjectId(INObject dObject)
        {
            // A deleted object's ParentId is returned as is, without a type check; the same
            // happens when the parent cannot be fetched.
            if (dObject.StateInfo.State == ObjectState.Deleted)
            {
                return dObject.ParentId;
            }

            var parent = _apiBackend.GetObject(dObject.ParentId);

            if (parent == null)
            {
                return dObject.ParentId;
            }

            if (_apiBackend.GetType(parent.TypeId).IsProject)
            {
                return dObject.ParentId;
            }

            // Climbs one level. For file, folder, project: the folder is not a project, so the
            // call repeats on the folder and returns the project's id.
            return FindParentProjectId(parent);
        }

        #endregion

        public void InitGlobalSettings(ICadFarmConverter converter)
        {
            var settingsObject = _apiBackend.GetObject(Constants.SettingsObjectId);

            if (settingsObject == null)
            {
                throw new Exception("Unable to get global settings");
            }

            // Distinct is applied after trimming, so rules for ".ifc" and "ifc" produce one
            // attribute, "ifc_converter_config".
            var ifcExtentions = converter.Rules.Select(r => r.FileExtension.TrimStart('.')).Distinct();
            foreach (var extension in ifcExtentions)
            {
                var attributeForSettings = extension + "_converter_config";
                var rootSetting = new ConverterGlobalSettingsDescriptor { ConverterTitle = converter.Name, Settings = converter.Settings.ToArray() };

                string settingsString = _settingsSerializer.Serialize(rootSetting);

                // An exact match with the stored descriptor skips the write, so an unchanged
                // descriptor leaves existing per-setting values alone.
                if (settingsObject.Attributes.ContainsKey(attributeForSettings) &&
                    settingsObject.Attributes[attributeForSettings].StrValue == settingsString)
                {
                    continue;
                }

                // Each changed extension gets its own Modifier and Apply.
                var m = new Modifier(_apiBackend);
                var builder = m.EditObject(settingsObject);
                builder.SetAttribute(attributeForSettings, settingsString);

                foreach (var setting in rootSetting.Settings)
                {
                    // Clearing each per-setting attribute makes ReadSettings treat it as unset at
                    // the global level.
                    builder.SetAttribute(extension + "_" + setting.Name, string.Empty);
                }

                m.Apply();
            }
        }

        /// <summary>
        /// ReadSettings' "&lt;" comparison relies on the numeric order Global &lt;
        /// CoordinationModel &lt; ModelPart.
        /// </summary>
        private enum SourceType
        {
            Global = 0,
            CoordinationModel,
            ModelPart
        }
    }
}
