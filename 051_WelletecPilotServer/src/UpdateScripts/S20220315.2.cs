/*
 * Converts annotations kept as files on documents into separate issue objects. It merges a bundled
 * remark configuration (types, user states, state machines and automation scripts) into the
 * metadata. Then, for each document of a qualifying type and each file snapshot holding annotation
 * files, it creates a folder object under the document and one issue object per annotation id,
 * carrying state, text, access and a chat built from annotation message files. UpdateMessagesAsync
 * drives the work: it loads persons and metadata, runs UpdateMetadata, which fills the type and
 * state id fields, then runs UpdateDocuments, saves the metadata and writes per-position filter
 * settings that embed those ids. Because these steps share instance fields, UpdateMetadata must
 * run before any document processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Messages;
using log4net;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Runs once, through UpdateMessagesAsync, and keeps its intermediate results (merged types,
    /// state ids, persons, messages connection) in instance fields, so one instance serves a single
    /// run.
    /// </summary>
    public class S20220315 : DatabaseUpdateScript
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20220315));
        
        /// <summary>
        /// Serializer for the list of AnnotationContainer values stored in an issue's "annotation"
        /// attribute; AddAnnotationAttr both reads and writes that list with it.
        /// </summary>
        private static readonly XmlSerializer ContainerSerializer =
            XmlSerializer.FromTypes(new []{typeof(List<AnnotationContainer>)})[0];
        
        /// <summary>
        /// Deserializes annotation message files into DAnnotationMessage in ReadMessagesAsync.
        /// </summary>
        public static readonly XmlSerializer MessageSerializer = XmlSerializer.FromTypes(new[] { typeof(DAnnotationMessage) })[0];
        
        /// <summary>
        /// Default stroke color that SetGeometry applies when a pencil stroke has no anb:Color
        /// attribute.
        /// </summary>
        public const string RED_PENCIL_COLOR = "#FFFF0000";
        public const string STATE_ATTRIBUTE_NAME = "state";
        /// <summary>
        /// Settings value removed from every settings collection by DeleteAnnotationStatusSetting
        /// once all documents are converted.
        /// </summary>
        public const string STATUS_FEATURE_KEY = "AnnotationStatuses-BFCDFFBC-9F27-4071-B9C8-478F7A4BBC45";
        public const string INITIATOR_ATTRIBUTE_NAME = "initiator";
        public const string EXECUTOR_ATTRIBUTE_NAME = "executor";
        /// <summary>
        /// Null when the constructor gets no archive parameter; in that case UpdateVersionAsync
        /// reads no files, so folders are still created but stay empty.
        /// </summary>
        private readonly IFileArchiveAsync _fileArchive;

        /// <summary>
        /// Set by UpdateMetadata from the merged metadata; CreateFolder, CreateAnnotation and the
        /// filter text all read these three, so they are null until that step has run.
        /// </summary>
        private MType _folderType;
        private MType _issueType;
        private MType _remarkType;
        
        /// <summary>
        /// Persons keyed by id, used to resolve an object's creator to a main position for access
        /// records and initiator or executor attributes.
        /// </summary>
        private Dictionary<int, DPerson> _personel;
        /// <summary>
        /// Connection for the message store, stored here so CreateChat can open its updaters
        /// without threading it through every call.
        /// </summary>
        private SQLiteConnection _messagesConnection;

        /// <summary>
        /// Ids of the merged user states whose names contain the matching keywords, set in
        /// MergeUserStateToMetadata; the filter configuration and AddState's fallback read them.
        /// </summary>
        private Guid _assignedStateId;
        private Guid _acceptedStateId;
        private Guid _rejectedStateId;
        private Guid _deletedStateId;
        
        private const string ASSIGNED_STATE_NAME = "assigned";
        private const string ACCEPTED_STATE_NAME = "accepted";
        private const string DELETED_STATE_NAME = "deleted";
        private const string REJECTED_STATE_NAME = "rejected";

        public override int PragmaToVersion
        {
            get { return 20220315; }
        }

        /// <summary>
        /// Maps each user state id from the bundled configuration to the id it received in the
        /// merged metadata; PrepareStateIds rewrites state machine keys and transition targets
        /// through it.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _stateIds = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Maps each type id from the bundled configuration to the id assigned when it was appended
        /// to the existing metadata; PrepareTypeIds rewrites child lists through it.
        /// </summary>
        private readonly Dictionary<int, int> _typeIds = new Dictionary<int, int>();
        /// <summary>
        /// Type names that never receive the remarks folder as an allowed child, even though they
        /// meet the other document-type tests in UpdateMetadata.
        /// </summary>
        private static readonly string[] EXCEPTION_TYPE_NAMES_STRINGS = new string[] { "bim_clashDetectionJournal", "bim_modelPart_other3Dmodel", "bim_modelPart", "bim_modelPartSolids", "bim_modelPart_pointCloud" };

        /// <summary>
        /// Only the first archive parameter is used; with an empty list no archive is opened.
        /// </summary>
        public S20220315(List<IFileArchiveParameter> fileArchives)
        {
            var fileArchive = fileArchives.FirstOrDefault();
            if (fileArchive != null)
                _fileArchive = new FileArchive(fileArchive.Folder, fileArchive.Id, true);
        }

        /// <summary>
        /// The order of steps matters: UpdateMetadata sets the type and state fields that
        /// UpdateDocuments and the filter strings rely on, and the metadata is saved only after all
        /// documents have been rewritten.
        /// </summary>
        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            _messagesConnection = messagesConnection;
            // Several selectors below share this pool, while the updaters take the raw connection.
            IConnectionPool pool = connection.AsConnectionPool();
            using (SettingsSelector settingSelector = new SettingsSelector(pool))
            using (OrganizationUnitFinder orgUnitSelectorFinder = new OrganizationUnitFinder(pool))
            using (SettingsAllKeysSelector settingAllSelector = new SettingsAllKeysSelector(pool))
            using (SettingsUpdater settingsUpdater = new SettingsUpdater(connection))
            using (ObjectSelectorOld objSelector = new ObjectSelectorOld(pool))
            using (PersonSelector personSelector = new PersonSelector(connection.AsConnectionPool()))
            using (MetadataSelector metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (MetadataUpdater metaUpdater = new MetadataUpdater(connection))
            {
                var persons = await personSelector.SelectAsync();
                // ToDictionary throws on a duplicate person id, which would abort the whole run.
                _personel = persons.ToDictionary(x => x.Id, x => x);
                var metadata = await metaSelector.SelectAsync();
                // A database whose metadata already has the remark type is left untouched, so
                // running the script again changes nothing.
                if (metadata.Types.Any(x => x.Name == "doc_remark")) return;
                List<MType> documentTypes = new List<MType>();
                CyrillicHelper helper = new CyrillicHelper(metadata);
                List<MUserState> states = UpdateMetadata(helper, metadata, documentTypes);
                // Looked up after UpdateMetadata because _issueType is only assigned there; First
                // throws if the configured issue type lacks a "state" attribute.
                var stateAttribute = _issueType.Attributes.First(x => x.Name == STATE_ATTRIBUTE_NAME);
                UpdateDocuments(connection, documentTypes, states, metadata, objSelector);
                await metaUpdater.UpdateAsync(metadata);
                // Each line of the filter configuration is a filter name, a '|' separator and a
                // chain of clauses built from the merged type ids, the state attribute title and
                // the state ids, so the text can only be built after the metadata merge.
                string annotationFilterFeatureKey = "AnnotationFilter-F151E782-6CEB-44AF-ADF1-AFB0A0FAB95E";
                string filtersConfiguration;
                // The Cyrillic flag from the same helper that chose the Russian or English
                // configuration picks the matching filter titles.
                if (helper.IsCyrillic)
                {
                    filtersConfiguration =
                        $@"Все текущей версии|→context currentVersion; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}: {_deletedStateId};
Принятые|→context currentVersion; →attribute {stateAttribute.Title}: {_acceptedStateId}; →type {_issueType.Id}
Отклоненные|→context currentVersion; →attribute {stateAttribute.Title}: {_rejectedStateId}; →type {_issueType.Id}
Необработанные по всем версиям| →context allVersions; →attribute {stateAttribute.Title}: {SystemStates.NONE_STATE_ID}; →type {_issueType.Id}
По всем версиям| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}: {_deletedStateId};
Удаленные по всем версиям| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; →attribute {stateAttribute.Title}: {_deletedStateId};
";
                }
                else
                {
                    filtersConfiguration =
                        $@"All in selected version|→context currentVersion; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}:{_deletedStateId};
Accepted|→context currentVersion; →attribute {stateAttribute.Title}: {_acceptedStateId}; →type {_issueType.Id}
Rejected|→context currentVersion; →attribute {stateAttribute.Title}: {_rejectedStateId}; →type {_issueType.Id}
Необработанные по всем версиям| →context allVersions; →attribute {stateAttribute.Title}: {SystemStates.NONE_STATE_ID}; →type {_issueType.Id}
All versions| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}: {_deletedStateId};
All Deleted| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; →attribute {stateAttribute.Title}: {_deletedStateId};
";
                }
                var allSettingsCollections = await settingAllSelector.SelectAsync();
                // Only direct children of the organization unit with id 0 are visited; nested
                // units are not searched.
                var orgUnitRoot = await orgUnitSelectorFinder.FindAsync(0);
                foreach (int orgUnitChildren in orgUnitRoot.Children)
                {
                    var orgUnit = await orgUnitSelectorFinder.FindAsync(orgUnitChildren);
                    // Filters are written only for position units, each under the user settings
                    // key derived from the unit id.
                    if (orgUnit.Kind.Equals(OrgUnitKind.Position))
                    {
                        string settingCollectionKey = SettingsHelper.GetUserKeyByOrganisationUnitId(orgUnitChildren);
                        // An existing collection is loaded so its other values survive; units
                        // without one get a fresh collection, and in both cases the filter value
                        // is overwritten.
                        var settingCollection = allSettingsCollections.Contains(settingCollectionKey)
                            ? await settingSelector.SelectAsync(settingCollectionKey)
                            : new DSettingsCollection();
                        settingCollection.Values[annotationFilterFeatureKey] = filtersConfiguration;
                        await settingsUpdater.UpdateAsync(settingCollectionKey, settingCollection);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the user states merged from the configuration and fills documentTypes with every
        /// type that received the remarks folder as a child.
        /// </summary>
        private List<MUserState> UpdateMetadata(CyrillicHelper helper, DMetadata metadata,
            List<MType> documentTypes)
        {
            string resourceName = helper.IsCyrillic ? "Remarks_ru.pilotcfx" : "Remarks_en.pilotcfx";
            SConfiguration configuration = GetConfiguration(resourceName);
            DMetadata newMetadata = configuration.Metadata;
            // States and state machines are merged first so _stateIds and the state fields are
            // ready before any object is converted.
            var states = CreateStateMachines(metadata, newMetadata);
            // New types are numbered after the existing ones; for example, with a largest existing
            // Id of 120 and three new types they become 121, 122 and 123, and their Sort values
            // follow the largest Sort the same way. Max throws if the metadata has no types.
            int id = metadata.Types.Max(x => x.Id) + 1;
            int sort = metadata.Types.Max(x => x.Sort) + 1;
            foreach (var type in newMetadata.Types)
            {
                // Records old-to-new id before overwriting it, so PrepareTypeIds can later remap
                // child references that still use configuration ids.
                _typeIds.Add(type.Id, id);
                type.Id = id;
                type.Sort = sort;
                id++;
                sort++;
                metadata.Types.Add(type);
            }
            // The types are the same objects now in metadata.Types, so their children are remapped
            // in place.
            PrepareTypeIds(newMetadata.Types, metadata.Types, _typeIds);
            _folderType = metadata.Types.First(x => x.Name == "doc_remarksFolder");
            _issueType = metadata.Types.First(x => x.Name == "doc_issue");
            _remarkType = metadata.Types.First(x => x.Name == "doc_remark");
            // Loops over all types, including the ones just appended, and picks those that hold
            // files, are neither service nor instance types and are not excluded by name.
            foreach (MType type in metadata.Types)
            {
                if (!type.HasFiles
                    || type.IsService
                    || type.Kind == TypeKind.Instance
                    || EXCEPTION_TYPE_NAMES_STRINGS.Contains(type.Name))
                    continue;
                type.Children.Add(_folderType.Id);
                documentTypes.Add(type);
            }
            // Distinct names joined with ", ", for example "doc_a, doc_b", replace the "document"
            // value of the executor attribute's AutoFillSourceTypes setting.
            string relationSourceTypesString = string.Join(", ", documentTypes.Select(x => x.Name ?? "").Distinct().ToArray());
            var executorAttribute = _issueType.Attributes.First(x => x.Name == EXECUTOR_ATTRIBUTE_NAME);
            executorAttribute.Configuration = executorAttribute.Configuration.Replace("AutoFillSourceTypes=\"document\"", "AutoFillSourceTypes=\"" + relationSourceTypesString + "\"");
            foreach (var automationScript in configuration.Metadata.AutomationConfig)
            {
                // Each trigger's "{0}" placeholder becomes the quoted type names joined with ", ",
                // for example "\"doc_a\", \"doc_b\"", so the scripts fire on the document types
                // chosen above.
                automationScript.Triggers = automationScript.Triggers.Replace("{0}",
                    string.Join(", ", documentTypes.Select(x => "\"" + x.Name + "\"").ToArray()));
            }
            metadata.AutomationConfig.AddRange(configuration.Metadata.AutomationConfig);
            // Bumping the version marks the metadata as changed before UpdateMessagesAsync saves
            // it.
            metadata.Version++;
            return states;
        }

        /// <summary>
        /// For each merged type, keeps only the children that appear in typeIds and replaces them
        /// with their new ids; a child not listed in the map is dropped from the list.
        /// </summary>
        private void PrepareTypeIds(List<MType> typesToMerge, List<MType> types, Dictionary<int, int> typeIds)
        {
            foreach (MType mType in typesToMerge)
            {
                // The merged types have already been renumbered, so looking them up by their
                // current Id finds the same object inside types.
                MType type = types.First(x => x.Id == mType.Id);
                var newChildren = new List<int>();
                foreach (int currentChild in type.Children)
                {
                    if (typeIds.ContainsKey(currentChild))
                    {
                        newChildren.Add(typeIds[currentChild]);
                    }
                }
                type.Children.Clear();
                foreach (var newChild in newChildren)
                {
                    type.Children.Add(newChild);
                }
            }
        }
        
        /// <summary>
        /// All user states are merged before any state machine, because PrepareStateIds looks up
        /// every transition target in _stateIds.
        /// </summary>
        private List<MUserState> CreateStateMachines(DMetadata metadata, DMetadata newMetadata)
        {
            List<MUserState> newStates = new List<MUserState>();
            foreach (var userState in newMetadata.UserStates)
            {
                MergeUserStateToMetadata(metadata, userState);
                newStates.Add(userState);
            }
            foreach (var stateMachine in newMetadata.StateMachines)
            {
                MergeUserStateMachinesToMetadata(metadata, stateMachine);
            }
            return newStates;
        }
        
        /// <summary>
        /// Remaps the machine's state ids, then appends it; a title already present gets a single
        /// "_" suffix.
        /// </summary>
        private void MergeUserStateMachinesToMetadata(DMetadata metadata, MUserStateMachine stateMachine)
        {
            var existingStateMachine = metadata.StateMachines.FirstOrDefault(x => x.Title == stateMachine.Title);
            PrepareStateIds(stateMachine);
            if (existingStateMachine != null)
            {
                stateMachine.Title += "_";
            }
            
            metadata.StateMachines.Add(stateMachine);
        }
        
        /// <summary>
        /// Builds a new transitions collection keyed by the remapped ids; an unmapped key is kept
        /// as is, while a non-empty transition target must be in _stateIds or the indexer throws.
        /// </summary>
        private void PrepareStateIds(MUserStateMachine stateMachine)
        {
            StateTransitionsCollection collection = new StateTransitionsCollection();
            foreach (KeyValuePair<Guid,MTransition[]> pair in stateMachine.StateTransitions)
            {
                MTransition[] transitions = pair.Value;
                if (_stateIds.ContainsKey(pair.Key))
                {
                    collection.Add(_stateIds[pair.Key], transitions);
                }
                else
                {
                    collection.Add(pair.Key, transitions);
                }
                if (transitions != null)
                {
                    foreach (MTransition transition in transitions)
                    {
                        // Null transitions and empty targets are skipped, since there is nothing
                        // to remap.
                        if (transition == null || transition.StateTo == Guid.Empty)
                            continue;
                        transition.StateTo = _stateIds[transition.StateTo];
                    }
                }
            }
            stateMachine.StateTransitions = collection;
        }

        /// <summary>
        /// Appends a configuration state to the metadata, renaming it with "_" when a state of the
        /// same name exists (ignoring case), and gives it a fresh id unless it is a system state.
        /// </summary>
        private void MergeUserStateToMetadata(DMetadata metadata, MUserState userState)
        {
            var existingState = metadata.UserStates.FirstOrDefault(ct => ct.Name.Equals(userState.Name, StringComparison.OrdinalIgnoreCase));
            if (existingState != null)
            {
                userState.Name += "_";
            }

            Guid newId = userState.Id;
            // System states keep their fixed ids so references to them stay valid; all other
            // states get new ids to avoid clashing with existing ones.
            if (!SystemStates.AllStates.Contains(newId))
            {
                newId = Guid.NewGuid();
            }
            _stateIds[userState.Id] = newId;
            userState.Id = newId;
            // The checks use Contains on the possibly suffixed name, so "assigned_" still matches,
            // and a name containing several keywords sets several fields.
            if (userState.Name.Contains(ASSIGNED_STATE_NAME))
            {
                _assignedStateId = userState.Id;
            }
            if (userState.Name.Contains(ACCEPTED_STATE_NAME))
            {
                _acceptedStateId = userState.Id;
            }
            if (userState.Name.Contains(DELETED_STATE_NAME))
            {
                _deletedStateId = userState.Id;
            }
            if (userState.Name.Contains(REJECTED_STATE_NAME))
            {
                _rejectedStateId = userState.Id;
            }
            metadata.UserStates.Add(userState);
        }

        /// <summary>
        /// Rewrites every stored object whose type is in documentTypes, creating annotation folders
        /// and issues per snapshot, then removes the old status setting from all settings
        /// collections.
        /// </summary>
        private void UpdateDocuments(SQLiteConnection connection, List<MType> documentTypes, List<MUserState> states,
            DMetadata metadata,
            ObjectSelectorOld objectSelector)
        {
            HashSet<int> typeIds = new HashSet<int>();
            foreach (int id in documentTypes.Select(x=>x.Id))
            {
                typeIds.Add(id);
            }

            using (var objUpdater = new ObjectUpdaterOld(connection))
            using (ObjectsAllGuidsSelector guidSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (InheritableAccessAllSelector inheritSelector = new InheritableAccessAllSelector(connection.AsConnectionPool()))
            using (InheritableAccessUpdater inheritUpdater = new InheritableAccessUpdater(connection))
            using (ObjectsAllSelectorLimitOld objSelector = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (SettingsAllKeysSelector settingAllSelector = new SettingsAllKeysSelector(connection.AsConnectionPool()))
            using (SettingsSelector settingsSelector = new SettingsSelector(connection.AsConnectionPool()))
            using (SettingsUpdater settingsUpdater = new SettingsUpdater(connection))
            {
                var inheritableAccess = inheritSelector.SelectAsync().GetAwaiter().GetResult();
                // Objects of other types are skipped before any file is inspected.
                foreach (DObject dObject in objSelector.EnumerateToUpdate(guidSelector, CancellationToken.None, 10000))
                {
                    // Created per document and shared across its current and previous snapshots,
                    // so an annotation id seen in several versions is merged into one issue
                    // instead of being duplicated.
                    Dictionary<Guid, DObject> allAnnotations = new Dictionary<Guid, DObject>();
                    if (!typeIds.Contains(dObject.TypeId))
                        continue;
                    var messages = dObject.ActualFileSnapshot.Files.Where(f => FileExtensionHelper.IsAnnotationFile(f.Name)).ToList();
                    var annotationMessageFile = dObject.ActualFileSnapshot.Files.Where(f => FileExtensionHelper.IsAnnotationMessageFile(f.Name));
                    // The current snapshot is processed first, then each earlier snapshot that has
                    // annotation files; each processed snapshot gets its own folder.
                    if (messages.Any())
                        UpdateVersionAsync(dObject, objUpdater, messages, annotationMessageFile, _fileArchive, dObject.ActualFileSnapshot.Created.ToUniversalTime(), allAnnotations, states, metadata, objectSelector, inheritableAccess, inheritUpdater).GetAwaiter().GetResult();
                    foreach (var snapshot in dObject.PreviousFileSnapshots)
                    {
                        var m = snapshot.Files.Where(f => FileExtensionHelper.IsAnnotationFile(f.Name)).ToList();
                        var ss = snapshot.Files.Where(f => FileExtensionHelper.IsAnnotationMessageFile(f.Name));
                        if (!m.Any())
                            continue;
                        UpdateVersionAsync(dObject, objUpdater, m, ss, _fileArchive, snapshot.Created.ToUniversalTime(), allAnnotations, states, metadata, objectSelector, inheritableAccess, inheritUpdater).GetAwaiter().GetResult();
                    }
                    // Saves the document itself, because CreateFolder added the new folders to its
                    // children.
                    objUpdater.UpdateAsync(dObject).GetAwaiter().GetResult();
                }

                DeleteAnnotationStatusSetting(settingAllSelector, settingsSelector, settingsUpdater);
            }
        }

        /// <summary>
        /// Scans every settings collection and writes back only those where the status key was
        /// present and removed.
        /// </summary>
        private static void DeleteAnnotationStatusSetting(SettingsAllKeysSelector settingAllSelector, SettingsSelector settingsSelector, SettingsUpdater settingsUpdater)
        {
            var allSettingsCollections = settingAllSelector.SelectAsync().GetAwaiter().GetResult();
            foreach (string settingsCollectionKey in allSettingsCollections)
            {
                var collection = settingsSelector.SelectAsync(settingsCollectionKey).GetAwaiter().GetResult();
                if (collection.Values.Remove(STATUS_FEATURE_KEY))
                    settingsUpdater.UpdateAsync(settingsCollectionKey, collection).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Gathers message texts by annotation id from the snapshot's message files, creates a
        /// folder for the snapshot, turns each annotation file into an issue through
        /// ProcessFileAsync, and saves the folder with its access.
        /// </summary>
        private async Task UpdateVersionAsync(DObject dObject, ObjectUpdaterOld updaterOld, List<DFile> annotationsFiles, IEnumerable<DFile> messagesFiles, IFileArchiveAsync fileArchive,  DateTime versionUtc, Dictionary<Guid, DObject> allAnnotations, List<MUserState> states, DMetadata metadata, ObjectSelectorOld objectSelector, ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> inheritableAccess, InheritableAccessUpdater inheritableAccessUpdater)
        {
            Dictionary<Guid, List<string>> messages = new Dictionary<Guid, List<string>>();
            foreach (DFile messagesFile in messagesFiles)
            {
                // Message files missing from the archive are skipped; unreadable ones are logged
                // at debug level and skipped, so one bad message does not stop the migration.
                if (fileArchive != null && (await fileArchive.ExistsAsync(messagesFile.Body.Id)).Item1)
                {
                    try
                    {
                        var mes = await ReadMessagesAsync(messagesFile, fileArchive);
                        if (!messages.TryGetValue(mes.Item1, out List<string> messagesList))
                        {
                            messagesList = new List<string>(); 
                            messages.Add(mes.Item1, messagesList);
                        }
                        messagesList.Add(mes.Item2);
                    }
                    catch (Exception e)
                    {
                        Logger.Debug("Failed to parse message " + messagesFile.Body.Id, e);
                    }
                }
            }

            // The folder is always created and saved, even if no annotation file turns out to be
            // readable.
            DObject folderObj = CreateFolder(dObject, versionUtc, inheritableAccess);
            DObject earliestAnnotation = null;
            foreach (DFile file in annotationsFiles)
            {
                if (fileArchive != null)
                {
                    // Annotation files absent from the archive are skipped quietly; any exception
                    // while processing a present file is logged with the archive id and rethrown,
                    // stopping the run.
                    var (exists, fileArchiveId) = await fileArchive.ExistsAsync(file.Body.Id);
                    if (exists)
                    {
                        try
                        {
                            earliestAnnotation = await ProcessFileAsync(dObject, updaterOld, fileArchive, versionUtc, allAnnotations, states, objectSelector, file, folderObj, earliestAnnotation,messages);
                        }
                        catch
                        {
                            Logger.Error($"Failed to process file {file.Body.Id} in file archive {fileArchiveId}");
                            throw;
                        }
                    }
                }
            }
            // The folder takes the creation time and creator of its earliest newly created issue,
            // and that creator then gets creator access on it.
            if (earliestAnnotation != null)
            {
                folderObj.Created = earliestAnnotation.Created;
                folderObj.CreatorId = earliestAnnotation.CreatorId;
                AddCreatorAccess(folderObj);
            }
            await updaterOld.UpdateAsync(folderObj);
            // The folder's inheritable records are cached in the shared dictionary so that
            // LoadAccess calls for objects under it can find them, and they are also stored
            // through the updater.
            var inheritableAccessRecordsResult = folderObj.Access.Where(x => x.Access.IsInheritable).ToList();
            inheritableAccess[folderObj.Id] = inheritableAccessRecordsResult;
            await inheritableAccessUpdater.UpdateAsync(folderObj.Id, inheritableAccessRecordsResult);
        }

        /// <summary>
        /// Returns the earliest issue seen so far, replaced only when this file creates a new issue
        /// with an earlier Created value; a file that cannot be read or parsed returns the value it
        /// was given.
        /// </summary>
        private async Task<DObject> ProcessFileAsync(DObject dObject, ObjectUpdaterOld updaterOld, IFileArchiveAsync fileArchive,  DateTime versionUtc, Dictionary<Guid, DObject> allAnnotations, List<MUserState> states, ObjectSelectorOld objectSelector, DFile annotationsFile, DObject folderObj,
            DObject earliestAnnotation, Dictionary<Guid,List<string>> messages)
        { 
            string annotationText = null;
            try
            {
                using (Stream str = await fileArchive.OpenReadAsync(annotationsFile.Body.Id, AdminFileAccess.Instance))
                using (StreamReader reader = new StreamReader(str, Encoding.UTF8))
                {
                    // Line breaks are replaced with spaces before parsing, and the same text is
                    // later passed to CreateChat.
                    annotationText = (await reader.ReadToEndAsync()).Replace(Environment.NewLine, " ");
                }
            }
            catch
            {
                Logger.Error("Failed to read file " + annotationsFile.Body.Id);
            }
            if (annotationText == null)
                return earliestAnnotation;

            AnnotationContainerTemp container = null;
            string annotationInnerText = null;
            try
            {
                // Its result is not kept, but it loads the XML, so a malformed document already
                // throws here inside the try and is logged as a parse failure.
                GetClonedVersion(annotationText);
                (AnnotationContainerTemp, string) tmp = GetAnnotationContainer(annotationText);
                container = tmp.Item1;
                annotationInnerText = tmp.Item2;
            }
            catch
            {
                Logger.Error("Failed to parse annotation " + annotationsFile.Body.Id);
            }
            if (container == null)
                return earliestAnnotation;
            
            // The XML annotation id is read before CreateAnnotation overwrites
            // container.AnnotationId with the new object id, so allAnnotations stays keyed by the
            // id from the file.
            var id = container.AnnotationId;
            if (allAnnotations.TryGetValue(id, out DObject annotationObject))
            {
                // The same annotation seen in another snapshot only appends a container for this
                // version to the existing issue, which is then saved again.
                AddAnnotationAttr(versionUtc, container, annotationObject);
                await updaterOld.UpdateAsync(annotationObject);
            }
            else
            {
                annotationObject = CreateAnnotation(folderObj, versionUtc, container, annotationsFile, objectSelector, dObject);
                allAnnotations.Add(id, annotationObject);
                string xmlInnerText = string.Empty;
                if (!string.IsNullOrEmpty(annotationInnerText))
                {
                    // The inner text is Base64-encoded UTF-8 XML; only its text content is kept as
                    // the issue's "text" attribute and later becomes the chat name.
                    var resultAnnotationInnerText = Encoding.UTF8.GetString(Convert.FromBase64String(annotationInnerText));
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(resultAnnotationInnerText);
                    xmlInnerText = xmlDoc.InnerText;
                    annotationObject.Attributes.Add("text", xmlInnerText);
                }
                // Runs after "text" is set, because an unknown status name is appended to that
                // text.
                if (!string.IsNullOrEmpty(container.StatusName))
                {
                    AddState(states, container, annotationObject);
                }
                if (earliestAnnotation == null || annotationObject.Created < earliestAnnotation.Created)
                {
                    earliestAnnotation = annotationObject;
                }

                // CreateChat re-reads the XML id from the raw text because the container's id has
                // been overwritten by now.
                CreateChat(xmlInnerText, annotationText, messages, annotationObject);
                await updaterOld.UpdateAsync(annotationObject);
                // Adds the issue to the folder's children; the folder itself is saved by
                // UpdateVersionAsync after all files are processed.
                folderObj.Children.Add(new DChild {ObjectId = annotationObject.Id, TypeId = _issueType.Id});
            }

            return earliestAnnotation;
        }

        /// <summary>
        /// Grants the folder creator's main position creator and read-write-delete access unless
        /// the creator is unknown, has no positions, or an equal record (same level, inheritability
        /// and org unit) already exists, for example one copied from the document.
        /// </summary>
        private void AddCreatorAccess(DObject folderObj)
        {
            if (!_personel.TryGetValue(folderObj.CreatorId, out DPerson creator))
                return;
            if (!creator.Positions.Any())
                return;
            var access = new AccessRecord
            {
                Access = new Access(AccessLevel.CREATOR | AccessLevel.READ_WRITE_DELETE, DateTime.MaxValue, AccessInheritance.Direct, AccessType.User, null),
                OrgUnitId = creator.MainPosition(),
                RecordOwnerPosition = creator.MainPosition(),
                InheritanceSource = folderObj.Id
            };
            if (folderObj.Access.Any(x => x.Access.AccessLevel == access.Access.AccessLevel && x.Access.IsInheritable == access.Access.IsInheritable && x.OrgUnitId == access.OrgUnitId))
                return;
            folderObj.Access.Add(access);
        }

        /// <summary>
        /// A status whose title matches a merged state sets that state; any other status falls back
        /// to the assigned state and is preserved as text, so "Check" with text "Gap" becomes
        /// "Gap", a line break and "[Check]".
        /// </summary>
        private void AddState(List<MUserState> states, AnnotationContainerTemp container, DObject annotationObject)
        {
            var state = states.FirstOrDefault(x => x.Title == container.StatusName);
            if (state != null)
            {
                annotationObject.Attributes.Add(STATE_ATTRIBUTE_NAME, state.Id);
                return;
            }
            annotationObject.Attributes.Add(STATE_ATTRIBUTE_NAME, _assignedStateId);
            if (annotationObject.Attributes.ContainsKey("text"))
            {
                annotationObject.Attributes["text"] = (string)annotationObject.Attributes["text"] + Environment.NewLine + "[" + container.StatusName + "]";
            }
            else
            {
                annotationObject.Attributes.Add("text", container.StatusName);
            }
        }

        /// <summary>
        /// Follows Annotation, Cargos, the Resource named "Meta Data" and anb:MetaData to the
        /// ClonedVersionTime attribute, returning null when any step is missing or the value does
        /// not parse with the invariant culture.
        /// </summary>
        private DateTime? GetClonedVersion(string annotationText)
        {
            var doc = GetDoc(annotationText, out var nsmgr);

            var node = doc.SelectSingleNode("anc:Annotation", nsmgr)?.SelectSingleNode("anc:Cargos", nsmgr);
            if (node == null)
                return null;

            var item = node.SelectSingleNode("anc:Resource[@Name='Meta Data']", nsmgr);
            if (item == null)
                return null;

            var data = item.SelectSingleNode("anb:MetaData", nsmgr);
            if (data == null)
                return null;

            // XmlAttributeCollection's string indexer matches the qualified name, so attributes
            // are found only when the file uses the literal "anb" prefix, not merely the right
            // namespace.
            var versionAttr = data.Attributes["anb:ClonedVersionTime"];
            if (versionAttr == null)
                return null;

            if (DateTime.TryParse(versionAttr.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime version))
                return version;

            return null;

        }

        /// <summary>
        /// Returns the filled container and the raw inner text, which is Base64-encoded for red
        /// pencil and text notes and plain for sticky notes; fields the XML lacks keep their
        /// defaults.
        /// </summary>
        private (AnnotationContainerTemp, string) GetAnnotationContainer(string annotationText)
        {
            var doc = GetDoc(annotationText, out var nsmgr);

            var annotationNode = doc.SelectSingleNode("anc:Annotation", nsmgr);
            AnnotationContainerTemp container = new AnnotationContainerTemp();
            string annotationInnerText = string.Empty;

            SetId(container, annotationNode);
            SetKind(container, annotationNode);

            var cargoNode = annotationNode.SelectSingleNode("anc:Cargos", nsmgr);
            // The data node is the first child of the first cargo; id, kind and status are read
            // for every kind, while position, page and data depend on the kind.
            var dataNode = GetDataNode(cargoNode);
            if (dataNode != null)
            {
                SetStatus(container, dataNode);
            }

            switch (container.Kind)
            {
                // Red pencil reads position and page from the data node, text from the third cargo
                // child, and serializes geometry and visibility into Data.
                case "RedPencil":
                    SetPosition(container, dataNode);
                    SetPageNumber(container, dataNode);
                    annotationInnerText = GetRedPencilText(cargoNode);
                    PencilData pencilData = new PencilData();
                    SetGeometry(pencilData, cargoNode);
                    SetTextNoteVisibility(pencilData, cargoNode);
                    WriteData(container, pencilData);
                    break;
                case "TextNote":
                    SetPosition(container, dataNode);
                    SetPageNumber(container, dataNode);
                    annotationInnerText = GetText(cargoNode);
                    break;
                case "TextStickyNote":
                    // Sticky notes take their text and page number from the Cargos and Anchors
                    // structure rather than the data node, and get their position from the fixed
                    // text range.
                    annotationInnerText = GetStickyText(annotationNode, nsmgr);
                    SetStickyTextNotePageNumber(container, annotationNode, nsmgr);
                    SetFixedTextRange(container, annotationNode, nsmgr);
                    break;
                // Unknown kinds keep only id, kind and status.
                default:
                    break;
            }
            return (container, annotationInnerText);
        }

        /// <summary>
        /// Serializes the payload to an XML string stored in the container's Data property, which
        /// GetContainer copies into the saved container.
        /// </summary>
        private static void WriteData<T>(AnnotationContainerTemp annotation, T data) where T : class, new()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, data);
                annotation.Data = writer.ToString();
            }
        }

        /// <summary>
        /// The namespace manager is built on the document's name table before loading, so XPath
        /// queries can use the anb and anc prefixes whatever prefixes the file declares.
        /// </summary>
        private static XmlDocument GetDoc(string annotationText, out XmlNamespaceManager nsmgr)
        {
            XmlDocument doc = new XmlDocument();
            var navigator = doc.CreateNavigator();
            nsmgr = new XmlNamespaceManager(navigator.NameTable);
            nsmgr.AddNamespace("anb", "http://schemas.microsoft.com/windows/annotations/2003/11/base");
            nsmgr.AddNamespace("anc", "http://schemas.microsoft.com/windows/annotations/2003/11/core");
            doc.LoadXml(annotationText);
            return doc;
        }
        
        /// <summary>
        /// Collects the Value attribute of the second child of each locator's FixedTextRange, joins
        /// the values with ";" and stores them as sticky note data; without locators no data is
        /// written and Data stays null.
        /// </summary>
        private static void SetFixedTextRange(AnnotationContainerTemp container, XmlNode node, XmlNamespaceManager nsmgr)
        {
            List<string> fixedTextRanges = new List<string>();
            var locators = GetContentLocators(node, nsmgr);
            if (locators == null)
                return;

            foreach (XmlNode locator in locators)
            {
                var fixedTextRange = locator.SelectSingleNode("anb:FixedTextRange", nsmgr)?.ChildNodes;
                if (fixedTextRange == null || fixedTextRange.Count <= 1)
                    continue;
                var str = fixedTextRange[1].Attributes["Value"]?.Value;
                if (!string.IsNullOrEmpty(str))
                {
                    fixedTextRanges.Add(str);
                }
            }

            // Position is derived from the joined string, so only its first two comma-separated
            // parts count; for "10,20,30,40;50,60" the X is 10 and the Y is 20.
            TextStickyNoteData data = new TextStickyNoteData {FixedTextRange = string.Join(";", fixedTextRanges)};
            SetPositionForTextStickyNote(container, data.FixedTextRange);
            WriteData(container, data);
        }
        
        /// <summary>
        /// Leaves the position unchanged when the string has no comma or a part fails to parse.
        /// </summary>
        private static void SetPositionForTextStickyNote(AnnotationContainerTemp container, string fixedTextRange)
        {
            var points = fixedTextRange.Split(',');
            if (points.Count() <= 1) 
                return;
            
            if (double.TryParse(points[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double posX))
            {
                container.PositionX = posX;
            }
            if (double.TryParse(points[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double posY))
            {
                container.PositionY = posY;
            }
        }

        /// <summary>
        /// Reads the page from the Value attribute of the first child of the first locator's
        /// PageNumber element; a missing or unparsable value leaves the page unchanged.
        /// </summary>
        private static void SetStickyTextNotePageNumber(AnnotationContainerTemp container, XmlNode node, XmlNamespaceManager nsmgr)
        {
            var locators = GetContentLocators(node, nsmgr);
            if (locators == null || locators.Count == 0)
                return;

            var pageNumber = locators[0].SelectSingleNode("anb:PageNumber", nsmgr)?.ChildNodes;
            if (pageNumber != null && pageNumber.Count > 0)
            {
                if (int.TryParse(pageNumber[0].Attributes["Value"]?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var pageNum))
                {
                    container.PageNumber = pageNum;
                }
            }
        }

        /// <summary>
        /// Returns the children of the first anchor resource, descending one level when the first
        /// child is a ContentLocatorGroup, or null when the anchors, the resource or its children
        /// are absent.
        /// </summary>
        private static XmlNodeList GetContentLocators(XmlNode node, XmlNamespaceManager nsmgr)
        {
            var tmp = node.SelectSingleNode("anc:Anchors", nsmgr)?.SelectNodes("anc:Resource", nsmgr);
            if (tmp == null || tmp.Count < 1)
                return null;

            var locators = tmp[0].ChildNodes;
            if (locators == null || locators.Count < 1)
                return null;

            // Compared by qualified name, so only a group element written with the "anc" prefix is
            // unwrapped.
            if(locators[0].Name == "anc:ContentLocatorGroup")
                locators = locators[0].ChildNodes;

            return locators;
        }

        /// <summary>
        /// Sticky note text sits in the second cargo resource; returns an empty string when there
        /// are fewer than two resources and null when that resource has no anb:Text.
        /// </summary>
        private static string GetStickyText(XmlNode node, XmlNamespaceManager nsmgr)
        {
            var cargos = node.SelectSingleNode("anc:Cargos", nsmgr)?.SelectNodes("anc:Resource", nsmgr);
            if (cargos != null && cargos.Count > 1)
            {
                var text = cargos[1]?.SelectSingleNode("anb:Text", nsmgr);
                return text?.InnerText;
            }
            return string.Empty;
        }

        /// <summary>
        /// Stroke data lives in the first child of the second cargo child; an empty stroke leaves
        /// the pencil data unset.
        /// </summary>
        private static void SetGeometry(PencilData data, XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 2) 
                return;

            var strokes = cargoNode.ChildNodes[1];
            if (strokes == null || strokes.ChildNodes.Count == 0)
                return;

            var stroke = strokes.ChildNodes[0];
            if (string.IsNullOrEmpty(stroke.InnerText))
                return;

            string geometry = stroke.InnerText;
            data.Geometry = geometry;
            // bool.TryParse accepts "True" or "false" in any case; other values leave
            // IsStraightLine at its default.
            if (bool.TryParse(stroke.Attributes["anb:IsStraightLine"]?.Value, out bool isStraight))
            {
                data.IsStraightLine = isStraight;
            }

            data.Color = stroke.Attributes["anb:Color"]?.Value;
            if (string.IsNullOrEmpty(data.Color))
            {
                data.Color = RED_PENCIL_COLOR;
            }
        }

        /// <summary>
        /// Text note content is the inner text of the first child of the second cargo child, or an
        /// empty string when that structure is missing.
        /// </summary>
        private string GetText(XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 2) 
                return string.Empty;

            var note = cargoNode.ChildNodes[1];
            if (note == null || note.ChildNodes.Count == 0) 
                return string.Empty;
            
            return note.ChildNodes[0]?.InnerText;
        }
        
        /// <summary>
        /// Red pencil notes keep their text one cargo child later than text notes, in the third
        /// child.
        /// </summary>
        private static string GetRedPencilText(XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 3) 
                return string.Empty;

            var note = cargoNode.ChildNodes[2];
            if (note == null || note.ChildNodes.Count == 0) 
                return string.Empty;
            
            return note.ChildNodes[0]?.InnerText;
        }

        private static void SetTextNoteVisibility(PencilData data, XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 3) 
                return;
            var note = cargoNode.ChildNodes[2];
            if (note == null || note.ChildNodes.Count == 0) 
                return;

            // Only the exact value "Visible" counts as visible; a missing or differently spelled
            // attribute yields false.
            data.IsTextNoteVisible = note.ChildNodes[0]?.Attributes["anb:Visibility"]?.Value == "Visible";
        }

        private static XmlNode GetDataNode(XmlNode cargoNode)
        {
            if(cargoNode == null || cargoNode.ChildNodes.Count == 0)
                return null;

            var resource = cargoNode.ChildNodes[0];
            if (resource == null || resource.ChildNodes.Count == 0)
                return null;

            return resource.ChildNodes[0];
        }

        /// <summary>
        /// Drops the first four characters of the Type value, so a value like "anb:RedPencil" gives
        /// "RedPencil"; a value shorter than four characters throws and is caught as a parse
        /// failure.
        /// </summary>
        private static void SetKind(AnnotationContainerTemp container, XmlNode node)
        {
            var type = node.Attributes["Type"]?.Value;
            if(string.IsNullOrEmpty(type)) 
                return;
            container.Kind = type.Substring(4);
        }

        /// <summary>
        /// Coordinates parse with the invariant culture; a missing or invalid value keeps the
        /// previous position, zero on a new container.
        /// </summary>
        private static void SetPosition(AnnotationContainerTemp container, XmlNode dataNode)
        {
            if (double.TryParse(dataNode.Attributes["anb:Left"]?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double left))
            {
                container.PositionX = left;
            }
            if (double.TryParse(dataNode.Attributes["anb:Top"]?.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double top))
            {
                container.PositionY = top;
            }
        }

        private static void SetPageNumber(AnnotationContainerTemp container, XmlNode dataNode)
        {
            if (int.TryParse(dataNode.Attributes["anb:PageNumber"]?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int pageNumber))
            {
                container.PageNumber = pageNumber;
            }
        }

        private static void SetStatus(AnnotationContainerTemp container, XmlNode dataNode)
        {
            container.StatusName = dataNode.Attributes["anb:StatusName"]?.Value;
            container.StatusIcon = dataNode.Attributes["anb:StatusIcon"]?.Value;
        }

        /// <summary>
        /// A missing or invalid Id leaves Guid.Empty, so within one document all such annotations
        /// share a single allAnnotations key.
        /// </summary>
        private static void SetId(AnnotationContainerTemp container, XmlNode node)
        {
            if (Guid.TryParse(node.Attributes["Id"]?.Value, out Guid id))
            {
                container.AnnotationId = id;
            }
        }

        /// <summary>
        /// Creates a chat only when message files were found for this annotation's XML id; the chat
        /// reuses the issue's id, makes the issue creator its admin member and relates it to the
        /// issue.
        /// </summary>
        private void CreateChat(string annotationInnerText, string annotationText, Dictionary<Guid, List<string>> messages, DObject annotationObject)
        {
            var id = GetId(annotationText);

            if (!messages.TryGetValue(id, out var ms) || !ms.Any())
                return;

            using (var chatUpdater = new ChatUpdater(_messagesConnection))
            using (var chatMemberUpdater = new ChatMemberUpdater(_messagesConnection))
            using (var chatRelationUpdater = new ChatRelationUpdater(_messagesConnection))
            using (var messageUpdater = new MessageUpdater(_messagesConnection))
            {
                var cId = annotationObject.Id;
                var chat = new DChat { Id = cId, CreationDateUtc = DateTime.UtcNow, CreatorId = annotationObject.CreatorId, Name = annotationInnerText, Type = ChatKind.Remarks };
                chatUpdater.ExecuteAsync(chat).GetAwaiter().GetResult();
                var chatMember = new DChatMember { ChatId = chat.Id, PersonId = chat.CreatorId, IsAdmin = true, IsNotifiable = true };
                chatMemberUpdater.UpdateAsync(chatMember).GetAwaiter().GetResult();
                var chatRelation = new DChatRelation { Type = ChatRelationType.Object, ObjectId = annotationObject.Id };
                chatRelationUpdater.ExecuteAsync(chatRelation, chat.Id).GetAwaiter().GetResult();
                DMessage message = null;
                // Timestamps start one minute before now and advance one second per stored
                // message, keeping the original order; two messages, the first of 25000
                // characters, become four messages at 59, 58, 57 and 56 seconds before now.
                var now = DateTime.UtcNow.AddMinutes(-1);
                foreach (var m in ms)
                {
                    foreach (var s in SplitMessage(m, 10000))
                    {
                        now = now.AddSeconds(1);
                        message = new DMessage { ChatId = chat.Id, CreatorId = chat.CreatorId, Id = Guid.NewGuid(), Type = MessageType.Text, LocalDate = now, ServerDate= now };
                        message.SetTextData(s, false);
                        messageUpdater.ExecuteAsync(message).GetAwaiter().GetResult();
                    }
                }
                // The chat is written a second time so it points at the last stored message.
                if (message != null)
                {
                    chat.LastMessageId = message.Id;
                    chatUpdater.ExecuteAsync(chat).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Yields consecutive slices of at most maxChunkSize characters; 25000 characters with a
        /// size of 10000 give 10000, 10000 and 5000, and an empty string yields nothing.
        /// </summary>
        private static IEnumerable<string> SplitMessage(string str, int maxChunkSize)
        {
            for (int i = 0; i < str.Length; i += maxChunkSize)
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
        }

        /// <summary>
        /// Builds its own namespace manager like GetDoc; unlike SetId it uses the Guid constructor,
        /// so a malformed Id throws out of ProcessFileAsync, and a missing attribute gives
        /// Guid.Empty.
        /// </summary>
        private Guid GetId(string annotationText)
        {
            XmlDocument doc = new XmlDocument();
            var navigator = doc.CreateNavigator();
            var nsmgr = new XmlNamespaceManager(navigator.NameTable);
            nsmgr.AddNamespace("anb", "http://schemas.microsoft.com/windows/annotations/2003/11/base");
            nsmgr.AddNamespace("anc", "http://schemas.microsoft.com/windows/annotations/2003/11/core");
            doc.LoadXml(annotationText);

            XmlNode node = doc.SelectSingleNode("anc:Annotation", nsmgr);
            var xmlAttribute = node.Attributes["Id"];
            if (xmlAttribute != null)
            {
                Guid id = new Guid(xmlAttribute.Value);
                return id;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Returns the annotation id and one text: author, date and status name separated by
        /// spaces, then a line break and the body; the date is formatted with the current culture
        /// and a missing status leaves that part empty.
        /// </summary>
        private async Task<Tuple<Guid, string>> ReadMessagesAsync(DFile messagesFile, IFileArchiveAsync fileArchive)
        {
            using (Stream str = await fileArchive.OpenReadAsync(messagesFile.Body.Id, AdminFileAccess.Instance))
            {
                DAnnotationMessage message = (DAnnotationMessage)MessageSerializer.Deserialize(str);
                return new Tuple<Guid, string>(message.AnnotationId,
                    message.Author + " " + message.DateTime.ToString() + " " +
                    message.Status?.StatusName + Environment.NewLine + message.Text);
            }
        }

        /// <summary>
        /// Builds an unsaved issue under the folder: a new id, creation time from the file body,
        /// and creator from the file or, when that is 0, from the document.
        /// </summary>
        private DObject CreateAnnotation(DObject folderObj, DateTime versionUtc, AnnotationContainerTemp annotation, DFile annotationsFile, ObjectSelectorOld objectSelector, DObject dObject)
        {
            DObject annotationObject = new DObject();
            annotationObject.Id = Guid.NewGuid();
            // Overwriting the container id makes the serialized containers refer to the new issue
            // object instead of the id in the file.
            annotation.AnnotationId = annotationObject.Id;
            annotationObject.ParentId = folderObj.Id;
            annotationObject.Created = annotationsFile.Body.Created;
            annotationObject.CreatorId = annotationsFile.CreatorId;
            annotationObject.SecretInfo = new SecretInfo(folderObj.Id, folderObj.SecretInfo.SecretChangedBy, folderObj.SecretInfo.SecretChangedTimestamp);
            if (annotationObject.CreatorId == 0)
            {
                annotationObject.CreatorId = dObject.CreatorId;
            }
            AddAnnotationAttr(versionUtc, annotation, annotationObject);
            annotationObject.TypeId = _issueType.Id;
            // A creator with a known main position gets direct creator access and becomes the
            // initiator; the document creator's main position becomes the executor.
            if (_personel.TryGetValue(annotationObject.CreatorId, out DPerson person) && person.Positions.Any())
            {
                var access = new AccessRecord
                {
                    OrgUnitId = person.MainPosition(),
                    RecordOwnerPosition = person.MainPosition(),
                    InheritanceSource = Guid.Empty,
                    Access = new Access(AccessLevel.CREATOR | AccessLevel.READ_WRITE_DELETE, DateTime.MaxValue,
                        AccessInheritance.Direct, AccessType.User, null),
                };
                annotationObject.Access.Add(access);
                annotationObject.Attributes.Add(INITIATOR_ATTRIBUTE_NAME, new[] {person.MainPosition()});
            }
            if (_personel.TryGetValue(dObject.CreatorId, out DPerson docCreator) && docCreator.Positions.Any())
            {
                annotationObject.Attributes.Add(EXECUTOR_ATTRIBUTE_NAME, new[] { docCreator.MainPosition() });
            }

            // The issue's context is the folder's context followed by the folder itself.
            annotationObject.Context.AddRange(folderObj.Context);
            annotationObject.Context.Add(folderObj.Id);
            return annotationObject;
        }

        /// <summary>
        /// The "annotation" attribute holds a serialized list with one container per version: a
        /// first call creates the list and later calls deserialize it, append and rewrite it. Each
        /// version also gets a marker attribute named "annotation" plus its ticks, so ticks 5 give
        /// "annotation5", added only once.
        /// </summary>
        private static void AddAnnotationAttr(DateTime versionUtc, AnnotationContainerTemp annotation, DObject annotationObject)
        {
            using (StringWriter writer = new StringWriter())
            {
                annotation.Version = versionUtc;
                AnnotationContainer annotationContainer = annotation.GetContainer();
                annotationContainer.AnnotationId = annotationObject.Id;
                if (annotationObject.Attributes.ContainsKey("annotation"))
                {
                    using (StringReader reader = new StringReader((string)annotationObject.Attributes["annotation"]))
                    {
                        List<AnnotationContainer> containers = (List<AnnotationContainer>) ContainerSerializer.Deserialize(reader);
                        containers.Add(annotationContainer);
                        ContainerSerializer.Serialize(writer, containers);
                        annotationObject.Attributes["annotation"] = writer.ToString();
                    }
                }
                else
                {
                    ContainerSerializer.Serialize(writer, new List<AnnotationContainer> { annotationContainer });
                    annotationObject.Attributes.Add("annotation", writer.ToString());
                }
                string str = "annotation" + versionUtc.Ticks.ToString();
                if (!annotationObject.Attributes.ContainsKey(str))
                {
                    annotationObject.Attributes.Add(str, 1L);
                }
            }
        }

        /// <summary>
        /// Creates an unsaved folder under the document, tagged with the snapshot time, with access
        /// derived from the document and a context of the document's context plus the document.
        /// </summary>
        private DObject CreateFolder(DObject dObject, DateTime versionUtc, ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> inheritableAccess)
        {
            DObject folderObj = new DObject();
            folderObj.Id = Guid.NewGuid();
            folderObj.Attributes.Add("annotation_version", versionUtc);
            folderObj.ParentId = dObject.Id;
            folderObj.TypeId = _folderType.Id;
            var secretInfo = new SecretInfo(folderObj.Id, folderObj.CreatorId, DateTime.UtcNow);
            folderObj.SecretInfo = secretInfo;
            IReadOnlyCollection<AccessRecord> access = LoadAccess(dObject, inheritableAccess);
            // From records whose level contains all the given flags, copies edit-attachments and
            // creator read-write-delete access as Current inheritance and read access as Direct,
            // all with the folder as inheritance source.
            CopyAccess(access, folderObj, AccessLevel.EDIT_ATTACHMENTS, AccessLevel.EDIT_ATTACHMENTS, true);
            CopyAccess(access, folderObj, AccessLevel.READ, AccessLevel.READ, false);
            CopyAccess(access, folderObj, AccessLevel.CREATOR | AccessLevel.READ_WRITE_DELETE, AccessLevel.CREATOR | AccessLevel.READ_WRITE_DELETE, true);
            folderObj.Context.AddRange(dObject.Context);
            folderObj.Context.Add(dObject.Id);
            // Registers the folder as a child of the document, which is saved after all its
            // snapshots are processed.
            dObject.Children.Add(new DChild { ObjectId = folderObj.Id, TypeId = _folderType.Id });
            return folderObj;
        }

        /// <summary>
        /// Walks the object's context from the nearest ancestor outward, gathering cached
        /// inheritable access until it reaches the secret parent, then adds the object's own
        /// records; for context A, B, C with secret parent B it checks C and B and stops before A.
        /// </summary>
        private IReadOnlyCollection<AccessRecord> LoadAccess(INObject obj, ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> inheritableAccess)
        {
            List<AccessRecord> result = null;
            var secretParent = obj.SecretInfo.SecretParentId;
            // An object that is its own secret parent inherits nothing and returns only its own
            // access.
            if (secretParent != obj.Id)
            {
                for (int i = obj.Context.Count - 1; i >= 0; i--)
                {
                    var contextItemId = obj.Context[i];
                    if (inheritableAccess.TryGetValue(contextItemId, out var contextAccess))
                    {
                        if (result == null)
                        {
                            result = new List<AccessRecord>();
                        }
                        result.AddRange(contextAccess);
                    }
                    if (contextItemId == secretParent)
                        break;
                }
            }

            if (result == null)
                return obj.Access;
            
            result.AddRange(obj.Access);
            return result;
        }

        /// <summary>
        /// Creates a new record at the given level for every record holding all flags of
        /// parentLevel, keeping its org unit, owner position and expiry.
        /// </summary>
        private void CopyAccess(IReadOnlyCollection<AccessRecord> access, DObject folderObj, AccessLevel parentLevel,
            AccessLevel level,
            bool inheritance)
        {
            HashSet<AccessRecord> records = new HashSet<AccessRecord>();
            foreach (AccessRecord parent in access)
            {
                if (parent.Access.AccessLevel.HasFlag(parentLevel))
                {
                    AccessRecord record = new AccessRecord
                    {
                        Access = new Access(level, parent.Access.ValidThrough,
                            inheritance ? AccessInheritance.Current : AccessInheritance.Direct, AccessType.User, null),
                        OrgUnitId = parent.OrgUnitId,
                        RecordOwnerPosition = parent.RecordOwnerPosition,
                        InheritanceSource = folderObj.Id
                    };
                    records.Add(record);
                }
            }
            foreach (var record in records)
            {
                folderObj.Access.Add(record);
            }
        }

        /// <summary>
        /// Deserializes the bundled configuration from a resource in the assembly that defines
        /// ServerObject.
        /// </summary>
        private SConfiguration GetConfiguration(string resourceName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SConfiguration));
            using (Stream resourceStream = GetResourceStream(typeof(ServerObject).Assembly, resourceName))
            using (XmlReader reader = XmlReader.Create(resourceStream))
                return (SConfiguration)serializer.Deserialize(reader);
        }

        private Stream GetResourceStream(System.Reflection.Assembly assembly, string resourceName)
        {
            var names = assembly.GetManifestResourceNames();
            // Takes the first resource name ending with the given name; First throws when none
            // matches.
            return assembly.GetManifestResourceStream(names.First(x => x.EndsWith(resourceName)));
        }

        /// <summary>
        /// Mutable holder that the XML parsing helpers fill, turned into an AnnotationContainer
        /// once the version is known.
        /// </summary>
        private class AnnotationContainerTemp
        {
            public Guid AnnotationId { get; set; }
            public DateTime Version { get; set; }
            public string StatusName { get; set; }
            public string Kind { get; set; }
            public double PositionX { get; set; }
            public double PositionY { get; set; }
            public int PageNumber { get; set; }
            public string Data { get; set; }
            public string StatusIcon { get; set; }

            /// <summary>
            /// Copies every field except StatusName and StatusIcon, which are used only during
            /// conversion.
            /// </summary>
            public AnnotationContainer GetContainer()
            {
                return new AnnotationContainer()
                {
                    AnnotationId = this.AnnotationId,
                    Version = this.Version,
                    Data = this.Data,
                    Kind = this.Kind,
                    PageNumber = this.PageNumber,
                    PositionX = this.PositionX,
                    PositionY = this.PositionY
                };
            }
        }
    }
}
