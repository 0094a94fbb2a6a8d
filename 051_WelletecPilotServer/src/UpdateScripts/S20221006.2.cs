/*
 * Turns the BIM model remark type into a BIM issue type at schema version 20221006 and installs
 * the remark types and automation entries shipped in an embedded configuration resource.
 * UpdateMainAsync rewrites the search, service, obligatory and auto-fill settings of the remark
 * type's attributes and renames the type. Each resource type gets a fresh id and sort, is placed
 * under the remarks folder and may contain view points. An annotation filter naming all these
 * types is written into the settings of each department directly under the root organization unit.
 * A notification automation is retargeted to the new name, and the metadata is saved once at the
 * end.
 */
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20221006 : DatabaseUpdateScript
    {
        /// <summary>
        /// Both names hold the same string: the old name finds the type to convert, the other is
        /// the text replaced in automation triggers.
        /// </summary>
        private const string BIM_OLD_REMARK_TYPE_NAME = "bim_modelRemark";
        private const string BIM_REMARK_TYPE_NAME = "bim_modelRemark";
        private const string BIM_ISSUE_TYPE_NAME = "bim_modelIssue";

        private const string PLACEMENT_ATTR_NAME = "placement";
        private const string INITIATOR_ATTR_NAME = "initiator";
        private const string BIM_OBJECT_ID_ATTR_NAME = "bimObjectId";
        private const string BIM_OBJECT_VERSION_ATTR_NAME = "bimObjectVersion";
        private const string STATE_ATTR_NAME = "state";
        private const string DESCRIPTION_ATTR_NAME = "description";

        private const string RESPONSIBLE_ATTR_NAME = "remark_responsible";

        private const string BIM_MODEL_REMARKS_FOLDER = "bim_modelRemarksFolder";
        private const string BIM_MODEL_VIEW_POINT = "bim_viewPoint";
        private const string BIM_MODEL_POINT_CLOUD = "bim_modelPart_pointCloud";

        /// <summary>
        /// View points are excluded from both search contexts, while the issue type is excluded
        /// only from documents.
        /// </summary>
        private const string DOCUMENTS_SEARCH_SUGGESTIONS_KEY = "documents";
        private const string BIM_MODEL_REMARKS_SEARCH_SUGGESTIONS_KEY = "bimModelAnnotations";
        public override int PragmaToVersion => 20221006;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // Selectors read through a connection pool built on the connection, and the updaters
            // write on the connection itself; all six are disposed when the block ends.
            using (MetadataSelector metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (SettingsAllKeysSelector settingAllSelector =
                new SettingsAllKeysSelector(connection.AsConnectionPool()))
            using (
                OrganizationUnitFinder orgUnitSelectorFinder =
                    new OrganizationUnitFinder(connection.AsConnectionPool()))
            using (SettingsSelector settingSelector = new SettingsSelector(connection.AsConnectionPool()))
            using (SettingsUpdater settingsUpdater = new SettingsUpdater(connection))
            using (MetadataUpdater metaUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metaSelector.SelectAsync();

                var remarkType = metadata.Types.FirstOrDefault(x => x.Name == BIM_OLD_REMARK_TYPE_NAME);
                // Without the remark type nothing is changed at all, including the view point
                // exclusion and the department filters further down.
                if (remarkType == null)
                    return;

                // The object id, object version and placement attributes get the same fixed
                // configuration that excludes them from search, replacing whatever they had.
                var objectIdAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == BIM_OBJECT_ID_ATTR_NAME);
                if (objectIdAttribute != null)
                {
                    objectIdAttribute.Configuration = "<OrgUnitAttr ExcludeFromSearch=\"True\"/>";
                }

                var objectVersionAttribute =
                    remarkType.Attributes.FirstOrDefault(x => x.Name == BIM_OBJECT_VERSION_ATTR_NAME);
                if (objectVersionAttribute != null)
                {
                    objectVersionAttribute.Configuration = "<OrgUnitAttr ExcludeFromSearch=\"True\"/>";
                }

                var placementAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == PLACEMENT_ATTR_NAME);
                if (placementAttribute != null)
                {
                    placementAttribute.IsService = true;
                    placementAttribute.Configuration = "<OrgUnitAttr ExcludeFromSearch=\"True\"/>";
                }

                var orgInitiatorAttr = remarkType.Attributes.FirstOrDefault(x => x.Name == INITIATOR_ATTR_NAME);
                if (orgInitiatorAttr != null)
                {
                    // The initiator becomes required and, by its new configuration, is a single
                    // selection filled on open from the current user's main position.
                    orgInitiatorAttr.Obligatory = true;
                    orgInitiatorAttr.IsService = true;
                    orgInitiatorAttr.Configuration =
                        @"<OrgUnitAttr AllowMultiSelect=""False"" AutoFill=""OnOpen"" AutoFillValueSource=""CurrentUserMainPosition"" ItemLinesCount=""1""/>";
                }

                var stateAttr = remarkType.Attributes.FirstOrDefault(x => x.Name == STATE_ATTR_NAME);
                if (stateAttr != null)
                {
                    stateAttr.IsService = true;
                    // Only a non-empty configuration is rebuilt: the state machine id is read from
                    // the old XML and wrapped in a new auto-fill configuration. XElement.Parse
                    // throws on malformed XML, which stops the update.
                    if (!string.IsNullOrEmpty(stateAttr.Configuration))
                    {
                        Guid guidStateMachine =
                            UserStateConfiguration.GetStateMachineId(XElement.Parse(stateAttr.Configuration));
                        stateAttr.Configuration = BuildConfigurationFromStateMachine(guidStateMachine);
                    }
                }

                var orgResponsibleAttr =
                    remarkType.Attributes.FirstOrDefault(x => x.Name == RESPONSIBLE_ATTR_NAME);
                if (orgResponsibleAttr != null)
                {
                    // This configuration allows picking only a single person; departments and
                    // groups are not allowed.
                    orgResponsibleAttr.Configuration =
                        @"<OrgUnitAttr AllowMultiSelect=""False"" AllowDepartments=""False"" AllowPersons=""True"" AllowGroups=""False"" ItemLinesCount=""1""/>";
                }

                var descriptionAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == DESCRIPTION_ATTR_NAME);
                if (descriptionAttribute != null)
                {
                    descriptionAttribute.DisplayHeight = 5;
                }

                S20221003.ExcludeFromSearch(remarkType, DOCUMENTS_SEARCH_SUGGESTIONS_KEY);

                var helper = new CyrillicHelper(metadata);
                // The rename changes the object already held in metadata.Types, so it is saved
                // under the issue name and keeps its Id, which the filter string refers to.
                remarkType.Name = BIM_ISSUE_TYPE_NAME;

                // GetResourceStream finds the resource by the end of its manifest name, so only
                // the file name is given here.
                var oldRemarkConfigName = helper.IsCyrillic ? "bim_modelRemark_ru.pilotcfx" : "bim_modelRemark_en.pilotcfx";

                var oldRemarkConfiguration = GetConfiguration(oldRemarkConfigName);
                var oldRemarkMetadata = oldRemarkConfiguration.Metadata;

                var bimModelRemarkFolderType =
                    metadata.Types.FirstOrDefault(x => x.Name == BIM_MODEL_REMARKS_FOLDER);

                // Collects the ids given to resource types so AddFiltersAsync can list them after
                // the renamed type.
                var arrayWithNewTypes = new J2N.Collections.Generic.List<int>();

                var pointtype = metadata.Types.FirstOrDefault(x => x.Name == BIM_MODEL_VIEW_POINT);
                if (pointtype != null)
                {
                    S20221003.ExcludeFromSearch(pointtype, DOCUMENTS_SEARCH_SUGGESTIONS_KEY, BIM_MODEL_REMARKS_SEARCH_SUGGESTIONS_KEY);
                }

                if (bimModelRemarkFolderType != null)
                {
                    // Ids and sorts continue from the current maxima, and the resource's own ids
                    // are overwritten; with a maximum id of 57 and two resource types, they get 58
                    // and 59. Without the remarks folder type, no resource types are added and the
                    // filter names only the renamed type.
                    var id = metadata.Types.Max(t => t.Id) + 1;
                    var sort = metadata.Types.Max(t => t.Sort) + 1;
                    foreach (var type in oldRemarkMetadata.Types)
                    {
                        type.Id = id;
                        type.Sort = sort;
                        ++id;
                        ++sort;
                        bimModelRemarkFolderType.Children.Add(type.Id);
                        metadata.Types.Add(type);
                        // The Contains check keeps the view point id from being added twice when
                        // the resource type already lists it.
                        if (pointtype != null && !type.Children.Contains(pointtype.Id))
                        {
                            type.Children.Add(pointtype.Id);
                        }
                        arrayWithNewTypes.Add(type.Id);
                    }
                }

                var pointCloudtype = metadata.Types.FirstOrDefault(x => x.Name == BIM_MODEL_POINT_CLOUD);

                // The remarks folder becomes a child of the point cloud part only when both types
                // exist and it is not already listed.
                if (pointCloudtype != null && bimModelRemarkFolderType != null && !pointCloudtype.Children.Contains(bimModelRemarkFolderType.Id))
                {
                    pointCloudtype.Children.Add(bimModelRemarkFolderType.Id);
                }

                await AddFiltersAsync(metadata, remarkType, settingAllSelector, orgUnitSelectorFinder, settingSelector,
                    settingsUpdater, helper, arrayWithNewTypes);

                // Only an automation with exactly this name is changed, and Replace swaps every
                // occurrence of the remark type name in its trigger text.
                var pointCloudAutomationScript = metadata.AutomationConfig.FirstOrDefault(x =>
                    x.Name == "BIM remarks notifications (Server)");
                if (pointCloudAutomationScript != null)
                {
                    pointCloudAutomationScript.Triggers = pointCloudAutomationScript.Triggers.Replace(BIM_REMARK_TYPE_NAME, BIM_ISSUE_TYPE_NAME);
                }

                // Every automation entry from the resource is appended to the metadata's list as
                // it is.
                foreach (var automation in oldRemarkConfiguration.Metadata.AutomationConfig)
                {
                    metadata.AutomationConfig.Add(automation);
                }

                // A single save writes all type, attribute and automation changes; the department
                // filters were already written to settings before this point.
                await metaUpdater.UpdateAsync(metadata);
            }
        }
        

        /// <summary>
        /// Deserializes the embedded .pilotcfx resource from XML into an SConfiguration; the stream
        /// and reader are disposed once deserialization ends.
        /// </summary>
        private SConfiguration GetConfiguration(string resourceName)
        {
            var deserializer = new XmlSerializer(typeof(SConfiguration));
            using (Stream stream = GetResourceStream(typeof(S20221006).Assembly, resourceName))
            using (var reader = System.Xml.XmlReader.Create(stream))
            {
                return (SConfiguration)deserializer.Deserialize(reader);
            }
        }

        private Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            string[] names = assembly.GetManifestResourceNames();
            // First throws when no manifest name ends with the requested file name; when several
            // do, the first in manifest order wins.
            return assembly.GetManifestResourceStream(names.First(x => x.EndsWith(resourceName)));
        }

        private static async Task AddFiltersAsync(DMetadata metadata, MType remarkType, SettingsAllKeysSelector settingAllSelector, OrganizationUnitFinder orgUnitSelectorFinder, SettingsSelector settingSelector, SettingsUpdater settingsUpdater, CyrillicHelper helper, J2N.Collections.Generic.List<int> newTypes)
        {
            // Joining with ", type " builds the type list of the filter; remark type 12 with new
            // types 58 and 59 gives "→type 12 58, type 59;", and no new types give "→type 12 ;".
            var newTypesStr = String.Join(", type ", newTypes);

            var annotationFilterFeatureKey = "AnnotationBIMFilter-5324FF95-2778-41A0-8B82-B9F67FBAD41C";
            string filtersConfiguration;
            if (helper.IsCyrillic)
            {
                filtersConfiguration = $"Все замечания|→context currentVersion; →type {remarkType.Id} {newTypesStr};";
            }

            else
            {
                filtersConfiguration = $"All remarks|→context currentVersion; →type {remarkType.Id} {newTypesStr};";
            }

            var allSettingsCollections = await settingAllSelector.SelectAsync();
            // Only direct children of organization unit 0 are visited, and only those of kind
            // Department get the filter; units deeper in the tree are not reached.
            var rootOrgUnit = await orgUnitSelectorFinder.FindAsync(0);
            foreach (var orgUnitId in rootOrgUnit.Children)
            {
                var orgUnit = await orgUnitSelectorFinder.FindAsync(orgUnitId);
                if (orgUnit.Kind.Equals(OrgUnitKind.Department))
                {
                    var settingCollectionKey = Welletec.Pilot.Core.SettingsHelper.GetUserKeyByOrganisationUnitId(orgUnitId);
                    // A department without an existing settings collection gets a new empty one
                    // that the update then stores, and any earlier value under the filter key is
                    // overwritten.
                    var setting = allSettingsCollections.Contains(settingCollectionKey) ? await settingSelector.SelectAsync(settingCollectionKey) : new DSettingsCollection();
                    setting.Values[annotationFilterFeatureKey] = filtersConfiguration;
                    await settingsUpdater.UpdateAsync(settingCollectionKey, setting);
                }
            }
        }
        
        /// <summary>
        /// For a state machine id X this returns a UserStateRootNode with StateMachineId="X" that
        /// holds a Configuration element with AutoFill="OnOpen" and AutoFillStateName="none".
        /// </summary>
        private string BuildConfigurationFromStateMachine(Guid stateMachineId)
        {
            var userStateRootNode = new XElement("UserStateRootNode");
            userStateRootNode.Add(new XAttribute("StateMachineId", stateMachineId));
            
            var configuration = XElement.Parse("<Configuration AutoFill=\"OnOpen\" AutoFillStateName=\"none\"/>");
            userStateRootNode.Add(configuration);
            return userStateRootNode.ToString();
        }
    }
}
