/*
 * Renames the BIM model remark type to bim_modelIssue and reshapes it. Chosen attributes become
 * service fields, take fixed XML configurations or are excluded from search, and the state
 * attribute's configuration is rebuilt around its existing state machine id. The script then loads
 * a Russian or English configuration package embedded in the assembly and appends its types under
 * the remarks folder with fresh ids. It links the point-cloud and view-point types and writes an
 * annotation filter into the settings of each user directly under the root organisation unit.
 * Finally it renames the type in the notification automation, adds the package's automation
 * scripts and sends all metadata changes in one write.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using J2N.Collections.Generic;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20221006 : DatabaseUpdateScript
    {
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
        private const string DOCUMENTS_SEARCH_SUGGESTIONS_KEY = "documents";
        private const string BIM_MODEL_REMARKS_SEARCH_SUGGESTIONS_KEY = "bimModelAnnotations";

        public override int PragmaToVersion => 20221006;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using var metaSelector = new MetadataSelector(connection.AsConnectionPool());
            using var settingAllSelector = new SettingsAllKeysSelector(connection.AsConnectionPool());
            using var orgUnitSelectorFinder = new OrganizationUnitFinder(connection.AsConnectionPool());
            using var settingSelector = new SettingsSelector(connection.AsConnectionPool());
            using var settingsUpdater = new SettingsUpdater(connection);
            using var metaUpdater = new MetadataUpdater(connection);
            var metadata = await metaSelector.SelectAsync().ConfigureAwait(false);
            var remarkType = metadata.Types.FirstOrDefault(x => x.Name == BIM_OLD_REMARK_TYPE_NAME);

            // Without the remark type nothing is changed at all, including settings and
            // automation.
            if (remarkType is null) return;

            var bimObjectIdAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == BIM_OBJECT_ID_ATTR_NAME);
            if (bimObjectIdAttribute != null)
            {
                // These fixed configurations replace whatever the attribute held; nothing is
                // merged.
                bimObjectIdAttribute.Configuration = "<OrgUnitAttr ExcludeFromSearch=\"True\"/>";
            }
            var bimObjectVersionAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == BIM_OBJECT_VERSION_ATTR_NAME);
            if (bimObjectVersionAttribute != null)
            {
                bimObjectVersionAttribute.Configuration = "<OrgUnitAttr ExcludeFromSearch=\"True\"/>";
            }
            var placementAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == PLACEMENT_ATTR_NAME);
            if (placementAttribute != null)
            {
                placementAttribute.IsService = true;
                placementAttribute.Configuration = "<OrgUnitAttr ExcludeFromSearch=\"True\"/>";
            }
            var initiatorAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == INITIATOR_ATTR_NAME);
            if (initiatorAttribute != null)
            {
                initiatorAttribute.Obligatory = true;
                initiatorAttribute.IsService = true;
                initiatorAttribute.Configuration = "<OrgUnitAttr AllowMultiSelect=\"False\" AutoFill=\"OnOpen\" AutoFillValueSource=\"CurrentUserMainPosition\" ItemLinesCount=\"1\"/>";
            }
            var stateAttr = remarkType.Attributes.FirstOrDefault(x => x.Name == STATE_ATTR_NAME);
            if (stateAttr != null)
            {
                stateAttr.IsService = true;
                // An empty configuration is left as it is. A non-empty one must be valid XML, or
                // Parse throws and the update stops.
                if (!string.IsNullOrEmpty(stateAttr.Configuration))
                {
                    XElement root = XElement.Parse(stateAttr.Configuration);
                    var id = UserStateConfiguration.GetStateMachineId(root);
                    // Only the state machine id survives from the old configuration; the rest is
                    // rebuilt with AutoFill OnOpen and AutoFillStateName none.
                    stateAttr.Configuration = BuildConfigurationFromStateMachine(id);
                }
            }
            var responsibleAttr = remarkType.Attributes.FirstOrDefault(x => x.Name == RESPONSIBLE_ATTR_NAME);
            if (responsibleAttr != null)
            {
                responsibleAttr.Configuration = "<OrgUnitAttr AllowMultiSelect=\"False\" AllowDepartments=\"False\" AllowPersons=\"True\" AllowGroups=\"False\" ItemLinesCount=\"1\"/>";
            }
            var descriptionAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == DESCRIPTION_ATTR_NAME);
            if (descriptionAttribute != null)
            {
                descriptionAttribute.DisplayHeight = 5;
            }
            S20221003.ExcludeFromSearch(remarkType, DOCUMENTS_SEARCH_SUGGESTIONS_KEY);
            var helper = new CyrillicHelper(metadata);
            // Renaming keeps the type's id, so the filter built later still refers to this type by
            // number.
            remarkType.Name = BIM_ISSUE_TYPE_NAME;
            string resourceName = helper.IsCyrillic ? "bim_modelRemark_ru.pilotcfx" : "bim_modelRemark_en.pilotcfx";
            var configuration = GetConfiguration(resourceName);
            var metadataToMerge = configuration.Metadata;
            var bimModelRemarksFolderType = metadata.Types.FirstOrDefault(x => x.Name == BIM_MODEL_REMARKS_FOLDER);
            var newTypes = new J2N.Collections.Generic.List<int>();
            var modelViewPointType = metadata.Types.FirstOrDefault(x => x.Name == BIM_MODEL_VIEW_POINT);
            // View points are excluded from both the documents and the model annotation search
            // contexts, replacing any earlier ExcludeFromSearch value.
            if (modelViewPointType != null) S20221003.ExcludeFromSearch(modelViewPointType, DOCUMENTS_SEARCH_SUGGESTIONS_KEY, BIM_MODEL_REMARKS_SEARCH_SUGGESTIONS_KEY);
            if (bimModelRemarksFolderType != null)
            {
                // Merged types take consecutive ids and sorts after the current maxima, in package
                // order: with a maximum id of 90, two package types become 91 and 92.
                int id = metadata.Types.Max(x => x.Id) + 1;
                int order = metadata.Types.Max(x => x.Sort) + 1;

                // When the remarks folder is missing, no package types are merged and newTypes
                // stays empty, so the filter lists only the remark type.
                foreach (var type in metadataToMerge.Types)
                {
                    type.Id = id;
                    type.Sort = order;
                    id++;
                    order++;

                    bimModelRemarksFolderType.Children.Add(type.Id);
                    metadata.Types.Add(type);
                    if (modelViewPointType != null)
                    {
                        // The Contains check keeps the view point from being added twice as a
                        // child of a merged type.
                        if (!type.Children.Contains(modelViewPointType.Id)) type.Children.Add(modelViewPointType.Id);
                    }
                    newTypes.Add(type.Id);
                }
            }
            var bimModelPartPointCloudType = metadata.Types.FirstOrDefault(x => x.Name == BIM_MODEL_POINT_CLOUD);

            if (bimModelPartPointCloudType != null && bimModelRemarksFolderType != null)
            {
                // The remarks folder is made a child of the point-cloud type once; if either type
                // is missing, this link is skipped.
                if (!bimModelPartPointCloudType.Children.Contains(bimModelRemarksFolderType.Id)) bimModelPartPointCloudType.Children.Add(bimModelRemarksFolderType.Id);
            }

            // This runs after the merge, so newTypes already holds the assigned ids.
            await AddFiltersAsync(metadata, remarkType, settingAllSelector, orgUnitSelectorFinder, settingSelector, settingsUpdater, helper, newTypes);
            var notificationAuto = metadata.AutomationConfig.FirstOrDefault(x => x.Name == "BIM remarks notifications (Server)");
            // Triggers are plain text, so every occurrence of the old type name is replaced with
            // the new one.
            if (notificationAuto != null) notificationAuto.Triggers = notificationAuto.Triggers.Replace(BIM_OLD_REMARK_TYPE_NAME, BIM_ISSUE_TYPE_NAME);
            // Package automation scripts are appended as they are, with no check for an existing
            // script of the same name.
            foreach (var automationScript in configuration.Metadata.AutomationConfig)
            {
                metadata.AutomationConfig.Add(automationScript);
            }
            await metaUpdater.UpdateAsync(metadata).ConfigureAwait(false);
        }

        private SConfiguration GetConfiguration(string resourceName)
        {
            var serializer = new XmlSerializer(typeof(SConfiguration));
            using var stream = GetResourceStream(typeof(ServerObject).Assembly, resourceName);
            using var reader = XmlReader.Create(stream);
            return (SConfiguration)serializer.Deserialize(reader);
        }

        private Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            var resources = assembly.GetManifestResourceNames();
            // First throws when no manifest resource name ends with the requested file name. The
            // suffix match lets the lookup ignore the resource's namespace prefix.
            return assembly.GetManifestResourceStream(resources.First(x => x.EndsWith(resourceName)));
        }

        private static async Task AddFiltersAsync(DMetadata metadata, MType remarkType, SettingsAllKeysSelector settingAllSelector, OrganizationUnitFinder orgUnitSelectorFinder, SettingsSelector settingSelector, SettingsUpdater settingsUpdater, CyrillicHelper helper, J2N.Collections.Generic.List<int> newTypes)
        {

            // A remark type 12 with new types 91 and 92 gives "→type 12 91, type 92;" in the
            // filter text.
            var types = string.Join(", type ", newTypes);
            // The settings key under which each user's filter is stored.
            var annotationFilterFeatureKey = "AnnotationBIMFilter-5324FF95-2778-41A0-8B82-B9F67FBAD41C";
            string filtersConfiguration;
            if (helper.IsCyrillic)
                filtersConfiguration = $"Все замечания|→context currentVersion; →type {remarkType.Id} {types};";
            else
                filtersConfiguration = $"All remarks|→context currentVersion; →type {remarkType.Id} {types};";

            var allSettingsCollections = await settingAllSelector.SelectAsync();
            var rootOrgUnit = await orgUnitSelectorFinder.FindAsync(0);
            // Only direct children of org unit 0 are visited, and among them only users receive
            // the filter.
            foreach (var orgUnitId in rootOrgUnit.Children)
            {
                var orgUnit = await orgUnitSelectorFinder.FindAsync(orgUnitId);
                if (orgUnit.Kind.Equals(OrgUnitKind.User))
                {
                    var settingCollectionKey = SettingsHelper.GetUserKeyByOrganisationUnitId(orgUnitId);
                    // A user with no stored settings collection gets a fresh one, so the filter
                    // key is written for each visited user.
                    var settingsCollection = allSettingsCollections.Contains(settingCollectionKey)
                     ? await settingSelector.SelectAsync(settingCollectionKey)
                     : new DSettingsCollection();
                    // Assigning through the indexer puts the new text under this key, replacing
                    // any earlier filter value.
                    settingsCollection.Values[annotationFilterFeatureKey] = filtersConfiguration;
                    await settingsUpdater.UpdateAsync(settingCollectionKey, settingsCollection);
                }
            }
        }

        private string BuildConfigurationFromStateMachine(System.Guid stateMachineId)
        {
            // The result is a UserStateRootNode element that carries the state machine id as an
            // attribute and holds a Configuration child.
            XElement path = new XElement("UserStateRootNode");
            path.Add(new XAttribute("StateMachineId", stateMachineId));
            XElement config = XElement.Parse($"<Configuration AutoFill=\"OnOpen\" AutoFillStateName=\"none\"/>");
            path.Add(config);
            return path.ToString();
        }
    }
}
