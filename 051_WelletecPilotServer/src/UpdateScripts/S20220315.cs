/*
 * Runs as a database update script that turns annotation files stored on document file snapshots
 * into database objects. UpdateMessagesAsync first loads persons and metadata. UpdateMetadata then
 * merges remark types, user states, state machines and automation scripts from an embedded
 * configuration, and it fills the shared fields that the later steps read: _issueType,
 * _folderType, _remarkType, the state ids and the id maps. UpdateDocuments next walks every object
 * of a document type. For each snapshot that has annotation files it creates one remarks folder,
 * one issue object per annotation id, and a chat built from the matching message files on the
 * messages connection. Finally the merged metadata is saved and the annotation filter settings are
 * written to each top-level department.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;
using DChat = Welletec.Pilot.DataClasses.DChat;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;
using Welletec.Pilot.Server.Core;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Messages;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20220315 : DatabaseUpdateScript
    {
        /// <summary>
        /// Stays null when the constructor gets no archive parameter. In that case every message
        /// and annotation file is skipped, but remarks folders are still created and saved for each
        /// snapshot that lists annotation files.
        /// </summary>
        private readonly IFileArchiveAsync _fileArchive;

        public override int PragmaToVersion => 20220315;
        /// <summary>
        /// Fallback colour that SetGeometry writes when the pencil node has no anb:Color attribute
        /// or the attribute is empty.
        /// </summary>
        public const string RED_PENCIL_COLOR = "#FFFF0000";
        /// <summary>
        /// Name of the issue attribute that holds a user state id. AddState sets it, and its Title
        /// is placed into the filter strings.
        /// </summary>
        public const string STATE_ATTRIBUTE_NAME = "state";
        /// <summary>
        /// Settings key that DeleteAnnotationStatusSetting removes from every settings collection
        /// once all documents have been processed.
        /// </summary>
        public const string STATUS_FEATURE_KEY = "AnnotationStatuses-BFCDFFBC-9F27-4071-B9C8-478F7A4BBC45";
        /// <summary>
        /// Issue attribute holding the main position of the annotation's creator, set in
        /// CreateAnnotation.
        /// </summary>
        public const string INITIATOR_ATTRIBUTE_NAME = "initiator";
        /// <summary>
        /// Issue attribute holding the main position of the document's creator. UpdateMetadata also
        /// rewrites its configuration so that it lists the document types.
        /// </summary>
        public const string EXECUTOR_ATTRIBUTE_NAME = "executor";
        /// <summary>
        /// Set by UpdateMetadata after the merge, by looking the type up by name. CreateFolder,
        /// CreateAnnotation and the filter strings read these fields, so they must not run before
        /// UpdateMetadata.
        /// </summary>
        private MType _folderType;
        private MType _issueType;
        private MType _remarkType;
        /// <summary>
        /// Persons keyed by id, loaded at the start of UpdateMessagesAsync. They supply main
        /// positions for access records and for the initiator and executor attributes.
        /// </summary>
        private Dictionary<int, DPerson> _personel;
        /// <summary>
        /// Kept in a field so that CreateChat, which is called deep inside document processing, can
        /// open chat and message updaters on the messages database.
        /// </summary>
        private SQLiteConnection _messagesConnection;
        /// <summary>
        /// These ids are set by MergeUserStateToMetadata from merged state names and stay
        /// Guid.Empty if no state name matches. The assigned id is also the fallback state in
        /// AddState.
        /// </summary>
        private Guid _assignedStateId;
        private Guid _acceptedStateId;
        private Guid _rejectedStateId;
        private Guid _deletedStateId;
        private const string ASSIGNED_STATE_NAME = "assigned";
        private const string ACCEPTED_STATE_NAME = "accepted";
        private const string DELETED_STATE_NAME = "deleted";
        private const string REJECTED_STATE_NAME = "rejected";
        /// <summary>
        /// Maps each user state id from the embedded configuration to the id it gets in the
        /// database. Ids in SystemStates.AllStates map to themselves and all others map to a fresh
        /// Guid. PrepareStateIds relies on this map being complete.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _stateIds = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Maps type ids from the configuration to the new ids assigned in UpdateMetadata.
        /// PrepareTypeIds uses it to rewrite child lists.
        /// </summary>
        private readonly Dictionary<int, int> _typeIds = new Dictionary<int, int>();

        /// <summary>
        /// Only the first archive parameter is used. An empty list leaves _fileArchive null.
        /// </summary>
        public S20220315(List<IFileArchiveParameter> fileArchives)
        {
            //Получаем текущую файловую архивную директорию
            var archive = fileArchives.FirstOrDefault();
            if (archive != null)
                _fileArchive = new FileArchive(archive.Folder, archive.Id, true);
        }

        /// <summary>
        /// Loads persons and metadata, then does all the remaining work only when no type named
        /// doc_remark exists yet. Because that type comes from the merged configuration, a second
        /// run after success does nothing. The order that follows is: merge metadata, migrate
        /// documents, save metadata, write filter settings.
        /// </summary>
        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // Stored before any document is processed so that CreateChat can find it.
            _messagesConnection = messagesConnection;
            var connectionPool = connection.AsConnectionPool();
            using (var settingSelector = new SettingsSelector(connectionPool))
            using (var orgUnitSelectorFinder = new OrganizationUnitFinder(connectionPool))
            using (var settingAllSelector = new SettingsAllKeysSelector(connectionPool))
            using (var settingsUpdater = new SettingsUpdater(connection))
            using (var objSelector = new ObjectSelectorOld(connectionPool))
            using (var personSelector = new PersonSelector(connection.AsConnectionPool()))
            using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var person = await personSelector.SelectAsync();
                // ToDictionary throws if two persons share an Id.
                _personel = person.ToDictionary(x => x.Id, x => x);
                var metadata = await metaSelector.SelectAsync();
                // doc_remark arrives only through the configuration merged below, so its presence
                // marks this script as already applied.
                if (!metadata.Types.Any(x => x.Name == "doc_remark"))
                {
                    var documentTypes = new List<MType>();
                    var helper = new CyrillicHelper(metadata);
                    // Must run before the next two statements, because it sets _issueType,
                    // _remarkType and the state id fields, and fills documentTypes.
                    var statuses = UpdateMetadata(helper, metadata, documentTypes);

                    // First throws if the merged issue type has no attribute named "state".
                    MAttribute stateAttribute = _issueType.Attributes.First(x => x.Name == STATE_ATTRIBUTE_NAME);
                    // Objects are written with the newly assigned type and state ids before the
                    // merged metadata itself is saved on the next line. The call blocks until
                    // every document has been processed.
                    UpdateDocuments(connection, documentTypes, statuses, metadata, objSelector);

                    // Saves the merged types, states, state machines, automation scripts and the
                    // Version that UpdateMetadata incremented.
                    await metaUpdater.UpdateAsync(metadata);

                    const string annotationFilterFeatureKey = "AnnotationFilter-F151E782-6CEB-44AF-ADF1-AFB0A0FAB95E";
                    string filtersConfiguration;
                    // Each line of the filter text has the form "title|directives", with
                    // directives separated by ';', and the type ids and state ids are filled in.
                    // For example, with issue type id 57 and remark type id 58, the first filter's
                    // type directive reads "→type 57, 58".
                    if (helper.IsCyrillic)
                        filtersConfiguration =
$@"Все текущей версии|→context currentVersion; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}: {_deletedStateId};
Принятые|→context currentVersion; →attribute {stateAttribute.Title}: {_acceptedStateId}; →type {_issueType.Id}
Отклоненные|→context currentVersion; →attribute {stateAttribute.Title}: {_rejectedStateId}; →type {_issueType.Id}
Необработанные по всем версиям| →context allVersions; →attribute {stateAttribute.Title}: {SystemStates.NONE_STATE_ID}; →type {_issueType.Id}
По всем версиям| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}: {_deletedStateId};
Удаленные по всем версиям| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; →attribute {stateAttribute.Title}: {_deletedStateId};
";
                    else
                        filtersConfiguration =
$@"All in selected version|→context currentVersion; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}:{_deletedStateId};
Accepted|→context currentVersion; →attribute {stateAttribute.Title}: {_acceptedStateId}; →type {_issueType.Id}
Rejected|→context currentVersion; →attribute {stateAttribute.Title}: {_rejectedStateId}; →type {_issueType.Id}
Необработанные по всем версиям| →context allVersions; →attribute {stateAttribute.Title}: {SystemStates.NONE_STATE_ID}; →type {_issueType.Id}
All versions| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; -→attribute {stateAttribute.Title}: {_deletedStateId};
All Deleted| →context allVersions; →type {_issueType.Id}, {_remarkType.Id}; →attribute {stateAttribute.Title}: {_deletedStateId};
";
                    // The keys are read once so that each department can be told apart as either
                    // having a saved settings collection to load or needing a new empty one.
                    var allSettingsCollections = await settingAllSelector.SelectAsync();
                    var rootOrgUnit = await orgUnitSelectorFinder.FindAsync(0);
                    // Only direct children of org unit 0 are visited. Deeper units get no filter
                    // setting.
                    foreach (var orgUnitId in rootOrgUnit.Children)
                    {
                        var orgUnit = await orgUnitSelectorFinder.FindAsync(orgUnitId);
                        if (orgUnit.Kind.Equals(OrgUnitKind.Department)) // old OrgUnitKind.Organization
                        {
                            var settingCollectionKey = SettingsHelper.GetUserKeyByOrganisationUnitId(orgUnitId);
                            // A department with no stored collection gets a new one, and the
                            // UpdateAsync call below stores it.
                            var settingsCollection = allSettingsCollections.Contains(settingCollectionKey)
                                ? await settingSelector.SelectAsync(settingCollectionKey)
                                : new DSettingsCollection();
                            // Overwrites any filter configuration already stored under this key.
                            settingsCollection.Values[annotationFilterFeatureKey] = filtersConfiguration;
                            await settingsUpdater.UpdateAsync(settingCollectionKey, settingsCollection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the Russian or English configuration according to helper.IsCyrillic. It merges
        /// user states and state machines first, then appends each configuration type with a fresh
        /// id and sort value after the current maximums. After that it remaps child ids, marks
        /// every eligible type with files as able to hold a remarks folder, and patches the
        /// executor attribute and automation triggers with the names of those types. It returns the
        /// merged user states so that AddState can match status names against them.
        /// </summary>
        private List<MUserState> UpdateMetadata(CyrillicHelper helper, DMetadata metadata, List<MType> documentTypes)
        {
            // GetResourceStream matches this name as a suffix of a manifest resource name.
            var remarksFile = helper.IsCyrillic ? "Remarks_ru.pilotcfx" : "Remarks_en.pilotcfx";
            var configuration = GetConfiguration(remarksFile);
            var newMetadata = configuration.Metadata;
            // States are merged before the types, so that _stateIds is complete when
            // PrepareStateIds rewrites transitions.
            var states = CreateStateMachines(metadata, newMetadata);
            // Max throws on an empty Types list, so the existing metadata must hold at least one
            // type. For example, with a maximum id of 120 and three configuration types, the new
            // ids become 121, 122 and 123.
            var typeId = metadata.Types.Max(x => x.Id) + 1;
            var maxSort = metadata.Types.Max(x => x.Sort) + 1;
            foreach (var type in newMetadata.Types)
            {
                // Records the configuration id before it is overwritten. A duplicate configuration
                // id makes Add throw.
                _typeIds.Add(type.Id, typeId);
                type.Id = typeId;
                type.Sort = maxSort;
                typeId++;
                maxSort++;
                // The configuration type object itself is added, so later changes to its Children
                // also change the merged metadata.
                metadata.Types.Add(type);
            }
            // Child ids inside the merged types still refer to configuration ids until this call.
            PrepareTypeIds(newMetadata.Types, metadata.Types, _typeIds);
            // First returns the earliest match, and existing types come before the merged ones in
            // the list, so an existing type with the same name would be chosen here. First throws
            // if none is found.
            _folderType = metadata.Types.First(x => x.Name == "doc_remarksFolder");
            _issueType = metadata.Types.First(x => x.Name == "doc_issue");
            _remarkType = metadata.Types.First(x => x.Name == "doc_remark");
            foreach (var type in metadata.Types)
            {
                // Scans the merged list, new types included; every type with files that is not a
                // service type, a place, or listed in EXCEPTION_TYPE_NAMES_STRINGS may now hold a
                // remarks folder. The old TypeKind.Place member is gone and no copy shows its number;
                // it was none of User/System/Service, so a kind outside those counts as a place.
                if (type.HasFiles && !type.IsService && Enum.IsDefined(typeof(TypeKind), type.Kind) && !EXCEPTION_TYPE_NAMES_STRINGS.Contains(type.Name))
                {
                    // The loop covers the merged types as well, so a merged type with files can
                    // also qualify. documentTypes doubles as the set of object types that
                    // UpdateDocuments processes.
                    type.Children.Add(_folderType.Id);
                    documentTypes.Add(type);
                }
            }

            // Null names become empty strings and duplicates are removed. For example, doc_a and
            // doc_b give "doc_a, doc_b".
            var typesString = string.Join(", ", documentTypes.Select(x => x.Name ?? "").Distinct().ToArray());
            var executorAttribute = _issueType.Attributes.First(x => x.Name == EXECUTOR_ATTRIBUTE_NAME);
            // Only the exact text AutoFillSourceTypes="document" is replaced. If it is absent, the
            // configuration stays unchanged.
            executorAttribute.Configuration = executorAttribute.Configuration.Replace("AutoFillSourceTypes=\"document\"", "AutoFillSourceTypes=\"" + typesString + "\"");

            foreach (var userScript in configuration.Metadata.AutomationConfig)
            {
                // Each "{0}" in a trigger becomes the quoted list of names, for example "doc_a",
                // "doc_b".
                userScript.Triggers = userScript.Triggers.Replace("{0}", string.Join(", ", documentTypes.Select(x => "\"" + x.Name + "\"").ToArray()));
            }

            // configuration.Metadata is the same object as newMetadata, whose scripts were patched
            // just above.
            metadata.AutomationConfig.AddRange(configuration.Metadata.AutomationConfig);
            // The version is raised once per run, however many types were added.
            metadata.Version++;
            return states;
        }

        /// <summary>
        /// For each merged type, found again by its new id, keeps only the child ids that are keys
        /// of typeIds and replaces each with its mapped value. For example, children {5, 900} with
        /// the map {5→121} become {121}.
        /// </summary>
        private void PrepareTypeIds(List<MType> typesToMerge, List<MType> types, Dictionary<int, int> typeIds)
        {
            foreach (var typeToMerge in typesToMerge)
            {
                // New ids start above the old maximum, so this lookup always finds the merged type
                // itself.
                var newType = types.First(x => x.Id == typeToMerge.Id);
                var newIds = new List<int>();
                foreach (var child in newType.Children)
                {
                    if (typeIds.ContainsKey(child))
                        newIds.Add(typeIds[child]);
                }
                newType.Children.Clear();
                foreach (var id in newIds)
                {
                    newType.Children.Add(id);
                }
            }
        }

        /// <summary>
        /// User states are merged and collected before any state machine, because PrepareStateIds
        /// indexes _stateIds by both source and target state ids.
        /// </summary>
        private List<MUserState> CreateStateMachines(DMetadata metadata, DMetadata newMetadata)
        {
            var states = new List<MUserState>();
            foreach (var userState in newMetadata.UserStates)
            {
                MergeUserStateToMetadata(metadata, userState);
                states.Add(userState);
            }
            foreach (var stateMachine in newMetadata.StateMachines)
            {
                MergeUserStateMachinesToMetadata(metadata, stateMachine);
            }
            return states;
        }

        /// <summary>
        /// A title clash adds a single "_" without checking again, so "X" becomes "X_" even if "X_"
        /// already exists.
        /// </summary>
        private void MergeUserStateMachinesToMetadata(DMetadata metadata, MUserStateMachine stateMachine)
        {
            var existedStateMachine = metadata.StateMachines.FirstOrDefault(x => x.Title == stateMachine.Title);

            PrepareStateIds(stateMachine);
            if (existedStateMachine != null)
            {
                stateMachine.Title += "_";
            }
            metadata.StateMachines.Add(stateMachine);
        }

        /// <summary>
        /// Builds a new transitions collection keyed by the mapped state ids, keeping any key that
        /// has no mapping as it is. Each non-empty StateTo is replaced through the indexer, which
        /// throws KeyNotFoundException when the target is not among the merged user states. Null
        /// transition lists are copied through unchanged.
        /// </summary>
        private void PrepareStateIds(MUserStateMachine stateMachine)
        {
            var stateTransitions = new StateTransitionsCollection();
            foreach (var transition in stateMachine.StateTransitions)
            {
                var transitions = transition.Value;
                if (_stateIds.ContainsKey(transition.Key))
                    stateTransitions.Add(_stateIds[transition.Key], transitions);
                else
                {
                    stateTransitions.Add(transition.Key, transitions);
                }
                if (transitions != null)
                {
                    foreach (var mTransition in transitions)
                    {
                        if (mTransition == null || mTransition.StateTo == Guid.Empty)
                            continue;
                        mTransition.StateTo = _stateIds[mTransition.StateTo];
                    }
                }
            }
            stateMachine.StateTransitions = stateTransitions;
        }

        /// <summary>
        /// Appends "_" to the name when it clashes with an existing state, compared
        /// case-insensitively. It keeps system state ids so they line up with existing system
        /// states, gives every other state a new Guid, and records the mapping. The special state
        /// ids are then captured by case-sensitive substring match on the final name. A renamed
        /// "accepted_" still contains "accepted", and a later matching state overwrites an earlier
        /// one.
        /// </summary>
        private void MergeUserStateToMetadata(DMetadata metadata, MUserState userState)
        {
            var existedUserState = metadata.UserStates.FirstOrDefault(ct =>
                ct.Name.Equals(userState.Name, StringComparison.OrdinalIgnoreCase));

            if (existedUserState != null)
            {
                userState.Name += "_";
            }

            var userStateId = userState.Id;

            if (!SystemStates.AllStates.Contains(userStateId))
            {
                userStateId = Guid.NewGuid();
            }

            // The mapping is recorded under the configuration id before Id is overwritten on the
            // next line.
            _stateIds[userState.Id] = userStateId;
            userState.Id = userStateId;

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
        /// For each object whose type is in documentTypes, processes the actual snapshot and then
        /// every previous snapshot, each producing a folder. It saves the object afterwards,
        /// because CreateFolder added child links to it. allAnnotations is per object, so the same
        /// annotation id in several snapshots of one document updates one issue object. Async calls
        /// are blocked on with GetAwaiter().GetResult().
        /// </summary>
        private void UpdateDocuments(SQLiteConnection connection, List<MType> documentTypes, List<MUserState> states, DMetadata metadata, ObjectSelectorOld objectSelector)
        {
            var documentTypeIds = new HashSet<int>();
            foreach (int id in documentTypes.Select(x => x.Id))
            {
                documentTypeIds.Add(id);
            }

            using (var updaterOld = new ObjectUpdaterOld(connection))
            using (var objectGuidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var inheritableAccessSelector = new InheritableAccessAllSelector(connection.AsConnectionPool()))
            using (var inheritableAccessUpdater = new InheritableAccessUpdater(connection))
            using (var objectsAllSelector = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var settingAllSelector = new SettingsAllKeysSelector(connection.AsConnectionPool()))
            using (var settingsSelector = new SettingsSelector(connection.AsConnectionPool()))
            using (var settingsUpdater = new SettingsUpdater(connection))
            {
                // Loaded once and shared. UpdateVersionAsync adds each new folder's inheritable
                // records to it, so the map stays current for LoadAccess.
                var inheritableAccess = inheritableAccessSelector.SelectAsync().GetAwaiter().GetResult();
                foreach (var obj in objectsAllSelector.EnumerateToUpdate(
                    objectGuidsSelector,
                    CancellationToken.None))
                {
                    var allAnnotations = new Dictionary<Guid, DObject>();
                    if (!documentTypeIds.Contains(obj.TypeId))
                    {
                        continue;
                    }

                    var annotationsFiles = obj.ActualFileSnapshot.Files.Where(f => f.Name.IsAnnotationFile()).ToList();
                    var messagesFiles = obj.ActualFileSnapshot.Files.Where(f => f.Name.IsAnnotationMessageFile());

                    // A snapshot without annotation files gets no folder.
                    if (annotationsFiles.Any())
                    {
                        // The snapshot's Created time, converted to UTC, becomes the version stamp
                        // on the folder and on each annotation container.
                        UpdateVersionAsync(obj, updaterOld, annotationsFiles, messagesFiles, _fileArchive, obj.ActualFileSnapshot.Created.ToUniversalTime(), allAnnotations, states,
                            metadata, objectSelector, inheritableAccess, inheritableAccessUpdater).GetAwaiter().GetResult();
                    }

                    foreach (DFilesSnapshot snapshot in obj.PreviousFileSnapshots)
                    {
                        var snapshotAnnotationsFiles = snapshot.Files.Where(f => f.Name.IsAnnotationFile()).ToList();
                        var snapshotMessagesFiles = snapshot.Files.Where(f => f.Name.IsAnnotationMessageFile());
                        if (snapshotAnnotationsFiles.Any())
                            UpdateVersionAsync(obj, updaterOld, snapshotAnnotationsFiles, snapshotMessagesFiles, _fileArchive,
                                snapshot.Created.ToUniversalTime(), allAnnotations, states, metadata, objectSelector, inheritableAccess, inheritableAccessUpdater)
                                .GetAwaiter().GetResult();
                    }

                    // Saved after all snapshots so that every folder child link added by
                    // CreateFolder is persisted.
                    updaterOld.UpdateAsync(obj).GetAwaiter().GetResult();
                }

                DeleteAnnotationStatusSetting(settingAllSelector, settingsSelector, settingsUpdater);
            }
        }

        /// <summary>
        /// Loads every settings collection by key and removes STATUS_FEATURE_KEY. It writes back
        /// only the collections that actually contained the key.
        /// </summary>
        private static void DeleteAnnotationStatusSetting(
            SettingsAllKeysSelector settingAllSelector,
            SettingsSelector settingsSelector,
            SettingsUpdater settingsUpdater)
        {
            IEnumerable<string> allSettingsCollections = settingAllSelector.SelectAsync().GetAwaiter().GetResult();
            foreach (string key in allSettingsCollections)
            {
                DSettingsCollection collection = settingsSelector.SelectAsync(key).GetAwaiter().GetResult();
                var removed = collection.Values.Remove(STATUS_FEATURE_KEY);

                if (removed)
                {
                    settingsUpdater.UpdateAsync(key, collection).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// First reads every message file that exists in the archive and groups the formatted texts
        /// by annotation id; unparsable files are logged and skipped. Next it creates the folder
        /// and processes each annotation file, tracking the annotation with the earliest Created
        /// time. That annotation gives the folder its creation time and creator. The folder is
        /// saved even when no file was found, and its inheritable access is recorded in both the
        /// shared map and the database.
        /// </summary>
        private async Task UpdateVersionAsync(
            DObject dObject, 
            ObjectUpdaterOld updaterOld,
            List<DFile> annotationsFiles,
            IEnumerable<DFile> messagesFiles, 
            IFileArchiveAsync fileArchive, 
            DateTime versionUtc, 
            Dictionary<Guid, DObject> allAnnotations,
            List<MUserState> states, 
            DMetadata metadata, 
            ObjectSelectorOld objectSelector,
            ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> inheritableAccess,
            InheritableAccessUpdater inheritableAccessUpdater)
        {

            // Keyed by the AnnotationId inside each message file. Texts are added in file order.
            var messages = new Dictionary<Guid, List<string>>();
            foreach (var messagesFile in messagesFiles)
            {
                // Item1 of the tuple returned by ExistsAsync is the existence flag.
                if (fileArchive == null || !(await fileArchive.ExistsAsync(messagesFile.Body.Id)).Item1)
                { continue; }

                try
                {
                    var annotationMessage = await ReadMessagesAsync(messagesFile, fileArchive);
                    if (!messages.TryGetValue(annotationMessage.Item1, out List<string> list))
                    {
                        list = new List<string>();
                        messages.Add(annotationMessage.Item1, list);
                    }

                    list.Add(annotationMessage.Item2);
                }
                catch(Exception e)
                {
                    Logger.Debug("Failed to parse message " + messagesFile.Body.Id, e);
                }
            }

            // Created before any annotation so that annotations can take their ParentId, context
            // and secret info from it.
            var folderObj = CreateFolder(dObject, versionUtc, inheritableAccess);
            DObject earliestAnnotation=null;
            foreach (var annotationsFile in annotationsFiles)
            {
                if (fileArchive == null)
                { continue; }

                var (isFaExists, faId) = await fileArchive.ExistsAsync(annotationsFile.Body.Id);
                if (!isFaExists)
                { continue; }

                try
                {
                    earliestAnnotation = await ProcessFileAsync(dObject, updaterOld, fileArchive, versionUtc, allAnnotations,
                        states,
                        objectSelector, annotationsFile, folderObj, earliestAnnotation, messages);
                }
                catch
                {
                    Logger.Error($"Failed to process file {annotationsFile.Body.Id} in file archive {faId}");

                    throw;
                }
            }

            // When no annotation object was created, the folder keeps the creator and time that
            // CreateFolder left on it, and no creator access is added.
            if (earliestAnnotation != null)
            {
                folderObj.Created = earliestAnnotation.Created;
                folderObj.CreatorId = earliestAnnotation.CreatorId;
                AddCreatorAccess(folderObj);
            }

            await updaterOld.UpdateAsync(folderObj);
            // Only inheritable records are stored, because LoadAccess collects these from
            // ancestors when building access for objects below.
            var inheritableAccessToUpdate = folderObj.Access.Where(x => x.Access.IsInheritable).ToList();
            inheritableAccess[folderObj.Id] = inheritableAccessToUpdate;
            await inheritableAccessUpdater.UpdateAsync(folderObj.Id, inheritableAccessToUpdate);
        }

        /// <summary>
        /// Reads the file as UTF-8 and replaces the platform newline sequence with spaces, then
        /// parses it into a container. It returns the unchanged earliest annotation if reading or
        /// parsing fails. A known annotation id gets one more container version appended to its
        /// existing object. A new id creates an issue object with text, state and chat, saves it,
        /// and links it under the folder. The method returns the earliest annotation seen so far.
        /// </summary>
        private async Task<DObject> ProcessFileAsync(
            DObject dObject,
            ObjectUpdaterOld updaterOld,
            IFileArchiveAsync fileArchive,
            DateTime versionUtc,
            Dictionary<Guid, DObject> allAnnotations,
            List<MUserState> states,
            ObjectSelectorOld objectSelector,
            DFile annotationsFile, 
            DObject folderObj,
            DObject earliestAnnotation, 
            Dictionary<Guid, List<string>> messages)
        {
            string annotationText = null;
            try
            {
                using (var stream = await fileArchive.OpenReadAsync(annotationsFile.Body.Id, AdminFileAccess.Instance))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var fileText = await reader.ReadToEndAsync();
                    annotationText = fileText.Replace(Environment.NewLine, " ");
                }
            }
            catch
            {
                Logger.Error("Failed to read file " + annotationsFile.Body.Id);
            }

            if (annotationText == null) return earliestAnnotation;

            AnnotationContainerTemp container =null;
            string text=null;
            try
            {
                GetClonedVersion(annotationText);
                (container, text) = GetAnnotationContainer(annotationText);
            }
            catch
            {
                Logger.Error("Failed to parse annotation " + annotationsFile.Body.Id);
            }

            if (container == null) return earliestAnnotation;

            // This is Guid.Empty when the Id attribute is missing or unparsable. All such files in
            // one document then share the first object created for that key.
            Guid idFromFile = container.AnnotationId;
            DObject annotationObject;
            if (allAnnotations.TryGetValue(idFromFile, out var existed))
            {
                // AddAnnotationAttr stamps the container with the existing object's id, not the id
                // from the file.
                AddAnnotationAttr(versionUtc, container, existed);
                await updaterOld.UpdateAsync(existed);
            }
            else
            {
                // CreateAnnotation replaces container.AnnotationId with the new object's id, which
                // is why the file's id was captured into idFromFile beforehand.
                annotationObject = CreateAnnotation(folderObj, versionUtc, container, annotationsFile, objectSelector, dObject);
                allAnnotations.Add(idFromFile, annotationObject);
                var annotationInnerText = string.Empty;
                // The string is decoded as base64 UTF-8 and loaded as XML, and only its InnerText
                // is kept. A decode or parse error here is not caught in this method.
                if (!string.IsNullOrEmpty(text))
                {
                    var annotationXml = Encoding.UTF8.GetString(Convert.FromBase64String(text));
                    var doc = new XmlDocument();
                    doc.LoadXml(annotationXml);
                    annotationInnerText = doc.InnerText;
                    annotationObject.Attributes.Add("text", annotationInnerText);
                }

                // Runs after "text" is set so that the fallback in AddState can append the status
                // name to it.
                if (!string.IsNullOrEmpty(container.StatusName))
                {
                    AddState(states, container, annotationObject);
                }

                // Only a strictly earlier Created time replaces the current earliest, so on ties
                // the first annotation wins.
                if (earliestAnnotation == null || annotationObject.Created < earliestAnnotation.Created)
                    earliestAnnotation = annotationObject;
                // The raw annotation text is passed so that CreateChat can read the file's Id
                // attribute again and look up the messages under it.
                CreateChat(annotationInnerText, annotationText, messages, annotationObject);
                await updaterOld.UpdateAsync(annotationObject);
                // The child link is typed with the issue type id.
                folderObj.Children.Add(new DChild { ObjectId = annotationObject.Id, TypeId = _issueType.Id });
            }

            return earliestAnnotation;
        }

        /// <summary>
        /// Returns without change if the creator is unknown or has no positions. Otherwise it adds
        /// a non-inheritable record for the creator's main position, unless a record with the same
        /// level, inheritability and org unit is already on the folder, for example one copied by
        /// CreateFolder.
        /// </summary>
        private void AddCreatorAccess(DObject folderObj)
        {
            if (!_personel.TryGetValue(folderObj.CreatorId, out var person))
                return;
            if (!person.Positions.Any())
                return;
            var accessRecord = new AccessRecord
            {
                Access = new Access((AccessLevel)194, DateTime.MaxValue, AccessInheritance.None, AccessType.Allow), // old AccessLevel.Full_194
                OrgUnitId = person.MainPosition(),
                RecordOwnerPosition = person.MainPosition(),
                InheritanceSource = folderObj.Id
            };

            if (!folderObj.Access.Any(x => x.Access.AccessLevel == accessRecord.Access.AccessLevel
                                           && x.Access.IsInheritable == accessRecord.Access.IsInheritable
                                           && x.OrgUnitId == accessRecord.OrgUnitId))
                folderObj.Access.Add(accessRecord);
        }

        /// <summary>
        /// Matches the status name against state Titles exactly. With no match, the assigned state
        /// is used and the status name is kept in the text instead. For example, text "Fix hatch"
        /// with status "Review" becomes "Fix hatch", a newline, then "[Review]".
        /// </summary>
        private void AddState(List<MUserState> states, AnnotationContainerTemp container,
            DObject annotationObject)
        {
            var state = states.FirstOrDefault(x => x.Title == container.StatusName);
            if (state != null)
            {
                annotationObject.Attributes.Add(STATE_ATTRIBUTE_NAME, state.Id);
            }
            else
            {
                annotationObject.Attributes.Add(STATE_ATTRIBUTE_NAME, _assignedStateId);
                if (annotationObject.Attributes.ContainsKey("text"))
                {
                    annotationObject.Attributes["text"] = (string) annotationObject.Attributes["text"] + Environment.NewLine + "[" + container.StatusName + "]";
                }
                else
                {
                    annotationObject.Attributes.Add("text", container.StatusName);
                }

            }
        }

        /// <summary>
        /// Follows the anc:Annotation, anc:Cargos, Meta Data resource and anb:MetaData nodes down
        /// to the anb:ClonedVersionTime attribute, and parses it with the invariant culture. It
        /// returns null as soon as any node or the attribute is missing, or when the date does not
        /// parse.
        /// </summary>
        private DateTime? GetClonedVersion(string annotationText)
        {
            var doc = GetDoc(annotationText, out var nsmgr);
            XmlNode annotationNode = doc.SelectSingleNode("anc:Annotation", nsmgr);
            XmlNode cargosNode = annotationNode?.SelectSingleNode("anc:Cargos", nsmgr);
            if (cargosNode == null) return null;
            XmlNode resourceX = cargosNode.SelectSingleNode("anc:Resource[@Name='Meta Data']", nsmgr);
            if (resourceX == null) return null;
            XmlNode metadataNode = resourceX.SelectSingleNode("anb:MetaData", nsmgr);
            if (metadataNode == null) return null;
            XmlAttribute attribute = metadataNode.Attributes["anb:ClonedVersionTime"];
            if (attribute == null) return null;
            if (DateTime.TryParse(attribute.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                return result;
            return null;
        }

        /// <summary>
        /// Reads the Id and Kind from the root anc:Annotation node, and the status from the first
        /// cargo's data node. It then fills kind-specific fields: RedPencil and TextNote take
        /// position and page from that data node, while TextStickyNote uses the anchor locators.
        /// RedPencil also serializes its geometry as PencilData into Data. Other kinds return only
        /// id, kind, status and empty text. A missing root makes SetId throw, and ProcessFileAsync
        /// catches that.
        /// </summary>
        private (AnnotationContainerTemp, string) GetAnnotationContainer(string annotationText)
        {
            var doc = GetDoc(annotationText, out var nsmgr);
            XmlNode annotationNode = doc.SelectSingleNode("anc:Annotation", nsmgr);
            var annotation = new AnnotationContainerTemp();
            var innerText = string.Empty;
            SetId(annotation, annotationNode);
            SetKind(annotation, annotationNode);
            XmlNode cargosNode = annotationNode.SelectSingleNode("anc:Cargos", nsmgr);
            XmlNode dataNode = GetDataNode(cargosNode);
            if (dataNode != null)
            {
                SetStatus(annotation, dataNode);
            }

            switch (annotation.Kind)
            {
                case "RedPencil":
                    // dataNode is null when the first cargo has no children, and SetPosition then
                    // throws.
                    SetPosition(annotation, dataNode);
                    SetPageNumber(annotation, dataNode);
                    innerText = GetRedPencilText(cargosNode);
                    var data = new PencilData();
                    SetGeometry(data, cargosNode);
                    SetTextNoteVisibility(data, cargosNode);
                    WriteData(annotation, data);
                    return (annotation, innerText);
                case "TextNote":
                    SetPosition(annotation, dataNode);
                    SetPageNumber(annotation, dataNode);
                    innerText = GetText(cargosNode);
                    return (annotation, innerText);
                case "TextStickyNote":
                    innerText = GetStickyText(annotationNode, nsmgr);
                    SetStickyTextNotePageNumber(annotation, annotationNode, nsmgr);
                    SetFixedTextRange(annotation, annotationNode, nsmgr);
                    return (annotation, innerText);
            }

            return (annotation, innerText);
        }

        /// <summary>
        /// Serializes with a default XmlSerializer for T and overwrites any earlier Data value.
        /// </summary>
        private static void WriteData<T>(AnnotationContainerTemp annotation, T data) where T : class, new()
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            using (var w = new StringWriter())
            {
                s.Serialize(w, data);
                annotation.Data = w.ToString();
            }
        }

        /// <summary>
        /// Binds the anb and anc prefixes used in every XPath here to the Windows annotations base
        /// and core schema namespaces. The manager shares the document's name table.
        /// </summary>
        private static XmlDocument GetDoc(string annotationText, out XmlNamespaceManager nsmgr)
        {
            var doc = new XmlDocument();
            var nav = doc.CreateNavigator();
            nsmgr = new XmlNamespaceManager(nav.NameTable);
            nsmgr.AddNamespace("anb", "http://schemas.microsoft.com/windows/annotations/2003/11/base");
            nsmgr.AddNamespace("anc", "http://schemas.microsoft.com/windows/annotations/2003/11/core");
            doc.LoadXml(annotationText);
            return doc;
        }

        /// <summary>
        /// From each content locator, takes the Value attribute of the second child of
        /// anb:FixedTextRange and joins the non-empty values with ';'. The joined string is stored
        /// as TextStickyNoteData and also supplies the position. No data is written when there are
        /// no locators.
        /// </summary>
        private static void SetFixedTextRange(AnnotationContainerTemp container, XmlNode node, XmlNamespaceManager nsmgr)
        {
            var tempArr = new List<string>();
            var locators = GetContentLocators(node, nsmgr);
            if (locators == null) return;
            foreach (XmlNode locator in locators)
            {
                var fixedRageNodes = locator.SelectSingleNode("anb:FixedTextRange", nsmgr)?.ChildNodes;
                if (fixedRageNodes != null && fixedRageNodes.Count > 1)
                {
                    string text = fixedRageNodes[1].Attributes["Value"]?.Value;
                    if (!string.IsNullOrEmpty(text))
                        tempArr.Add(text);
                }

            }

            var data = new TextStickyNoteData();
            data.FixedTextRange = string.Join(";", tempArr);
            SetPositionForTextStickyNote(container, data.FixedTextRange);
            WriteData(container, data);
        }

        /// <summary>
        /// Splits on commas only, so with the joined text "10,20,30,40;5,6,7,8" the first two parts
        /// give X = 10 and Y = 20. Fewer than two parts leave the position unchanged.
        /// </summary>
        private static void SetPositionForTextStickyNote(AnnotationContainerTemp container, string fixedTextRange)
        {
            string[] posArr = fixedTextRange.Split(',');
            if (posArr.Count() > 1)
            {
                if (double.TryParse(posArr[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double left))
                    container.PositionX = left;
                if (double.TryParse(posArr[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double top))
                    container.PositionY = top;
            }
        }

        /// <summary>
        /// Reads the page from the Value attribute of the first child of anb:PageNumber in the
        /// first content locator. The page stays at its default when any part is missing or not an
        /// integer.
        /// </summary>
        private static void SetStickyTextNotePageNumber(AnnotationContainerTemp container, XmlNode node, XmlNamespaceManager nsmgr)
        {
            var nodes = GetContentLocators(node, nsmgr);
            if (nodes == null || nodes.Count == 0) return;
            XmlNode contentLocator = nodes[0];
            var positionNodes = contentLocator.SelectSingleNode("anb:PageNumber", nsmgr)?.ChildNodes;
            if (positionNodes != null && positionNodes.Count > 0)
            {
                string text = positionNodes[0].Attributes["Value"]?.Value;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                    container.PageNumber = result;
            }
        }

        /// <summary>
        /// Takes the children of the first anc:Resource under anc:Anchors and returns null when
        /// none exist. If the first child is a content locator group, the group's children are
        /// returned instead. The check compares the qualified Name, so it matches only when the
        /// file uses the "anc" prefix.
        /// </summary>
        private static XmlNodeList GetContentLocators(XmlNode node, XmlNamespaceManager nsmgr)
        {
            XmlNodeList anchorNodes = node.SelectSingleNode("anc:Anchors", nsmgr)
                ?.SelectNodes("anc:Resource", nsmgr);
            if (anchorNodes == null || anchorNodes.Count < 1) return null;
            XmlNodeList locators = anchorNodes[0].ChildNodes;
            if (locators == null || locators.Count < 1) return null;
            if (locators[0].Name == "anc:ContentLocatorGroup")
                locators = locators[0].ChildNodes;
            return locators;
        }

        /// <summary>
        /// Returns the anb:Text of the second cargo resource. The null-conditional chain returns
        /// null if that element is missing, and fewer than two resources give an empty string.
        /// </summary>
        private static string GetStickyText(XmlNode node, XmlNamespaceManager nsmgr)
        {
            var nodes = node.SelectSingleNode("anc:Cargos", nsmgr)?.SelectNodes("anc:Resource", nsmgr);
            if (nodes != null && nodes.Count > 1)
            {
                return nodes[1]?.SelectSingleNode("anb:Text", nsmgr)?.InnerText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads by position: the first child of the second cargo holds the pencil geometry as
        /// inner text, plus optional straight-line and colour attributes. Empty geometry leaves the
        /// data untouched, and a missing colour falls back to RED_PENCIL_COLOR.
        /// </summary>
        private static void SetGeometry(PencilData data, XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 2) return;
            var dataNode = cargoNode.ChildNodes[1];
            if (dataNode == null || dataNode.ChildNodes.Count == 0) return;
            var pencilNode = dataNode.ChildNodes[0];
            if (string.IsNullOrEmpty(pencilNode.InnerText)) return;
            var innerText = pencilNode.InnerText;
            data.Geometry = innerText;
            if (bool.TryParse(pencilNode.Attributes["anb:IsStraightLine"]?.Value, out var result))
                data.IsStraightLine = result;
            data.Color = pencilNode.Attributes["anb:Color"]?.Value;
            if (string.IsNullOrEmpty(data.Color))
                data.Color = RED_PENCIL_COLOR;
        }

        /// <summary>
        /// Returns the inner text of the first child of the second cargo, or an empty string when
        /// that cargo or child is missing.
        /// </summary>
        private string GetText(XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 2) return string.Empty;
            var dataNode = cargoNode.ChildNodes[1];
            if (dataNode == null || dataNode.ChildNodes.Count == 0) return string.Empty;
            return dataNode.ChildNodes[0]?.InnerText;
        }

        /// <summary>
        /// Same pattern as GetText, but reads the third cargo, which for a red pencil carries the
        /// attached text.
        /// </summary>
        private static string GetRedPencilText(XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 3) return string.Empty;
            var textNode = cargoNode.ChildNodes[2];
            if (textNode == null || textNode.ChildNodes.Count == 0) return string.Empty;
            return textNode.ChildNodes[0]?.InnerText;
        }

        /// <summary>
        /// IsTextNoteVisible becomes true only when anb:Visibility is exactly "Visible". It is left
        /// unchanged when the third cargo or its child is missing.
        /// </summary>
        private static void SetTextNoteVisibility(PencilData data, XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count < 3) return;
            var textNode = cargoNode.ChildNodes[2];
            if (textNode == null || textNode.ChildNodes.Count == 0) return;
            data.IsTextNoteVisible = textNode.ChildNodes[0]?.Attributes["anb:Visibility"]?.Value == "Visible";
        }

        /// <summary>
        /// Returns the first child of the first cargo's first child, or null when either level is
        /// empty.
        /// </summary>
        private static XmlNode GetDataNode(XmlNode cargoNode)
        {
            if (cargoNode == null || cargoNode.ChildNodes.Count == 0) return null;
            var dataNode = cargoNode.ChildNodes[0];
            if (dataNode == null || dataNode.ChildNodes.Count == 0) return null;
            return dataNode.ChildNodes[0];
        }

        /// <summary>
        /// Drops the first four characters of the Type attribute, so a value such as "abc:TextNote"
        /// gives "TextNote". A value shorter than four characters makes Substring throw.
        /// </summary>
        private static void SetKind(AnnotationContainerTemp container, XmlNode node)
        {
            string text = node.Attributes["Type"]?.Value;
            if (string.IsNullOrEmpty(text)) return;
            container.Kind = text.Substring(4);
        }

        /// <summary>
        /// Missing or unparsable attributes leave the coordinate at 0. NumberStyles.Any with the
        /// invariant culture also accepts signs, exponents and group separators.
        /// </summary>
        private static void SetPosition(AnnotationContainerTemp container, XmlNode dataNode)
        {
            if (double.TryParse(dataNode.Attributes["anb:Left"]?.Value,
                NumberStyles.Any, CultureInfo.InvariantCulture, out double left))
                container.PositionX = left;
            if (double.TryParse(dataNode.Attributes["anb:Top"]?.Value,
                NumberStyles.Any, CultureInfo.InvariantCulture, out double top))
                container.PositionY = top;
        }

        private static void SetPageNumber(AnnotationContainerTemp container, XmlNode dataNode)
        {
            if (int.TryParse(dataNode.Attributes["anb:PageNumber"]?.Value,
                NumberStyles.Integer, CultureInfo.InvariantCulture, out var pageNumber))
                container.PageNumber = pageNumber;
        }

        /// <summary>
        /// Either value is null when its attribute is missing. A null StatusName makes
        /// ProcessFileAsync skip AddState.
        /// </summary>
        private static void SetStatus(AnnotationContainerTemp container, XmlNode dataNode)
        {
            container.StatusName = dataNode.Attributes["anb:StatusName"]?.Value;
            container.StatusIcon = dataNode.Attributes["anb:StatusIcon"]?.Value;
        }
        
        /// <summary>
        /// Leaves AnnotationId as Guid.Empty when the attribute is missing or not a Guid.
        /// </summary>
        private static void SetId(AnnotationContainerTemp container, XmlNode node)
        {
            if (Guid.TryParse(node.Attributes["Id"]?.Value, out var result))
                container.AnnotationId = result;
        }

        /// <summary>
        /// Looks up messages by the Id attribute of the annotation text and returns when there are
        /// none. Otherwise it creates a chat whose id equals the issue object's id, adds the
        /// creator as admin member, and relates the chat to the object. It writes each message in
        /// parts of at most 10000 characters, then saves the chat again with the last message's id.
        /// </summary>
        private void CreateChat(string annotationInnerText, string annotationText, Dictionary<Guid, List<string>> messages,
            DObject annotationObject)
        {
            // new Guid throws on a malformed Id, and the exception leaves ProcessFileAsync
            // uncaught.
            var id = GetId(annotationText);

            if (!messages.TryGetValue(id, out var message) || !message.Any())
                return;
            using (var chatUpdater = new ChatUpdater(_messagesConnection))
            using (var chatMemberUpdater = new ChatMemberUpdater(_messagesConnection))
            using (var chatRelationUpdater = new ChatRelationUpdater(_messagesConnection))
            using (var messageUpdater = new MessageUpdaterBeforeSeq(_messagesConnection))
            {
                var annId = annotationObject.Id;
                var chat = new DChat
                {
                    Id = annId,
                    CreationDateUtc = DateTime.UtcNow,
                    CreatorId = annotationObject.CreatorId,
                    Name = annotationInnerText,
                    Type = ChatKind.ObjectRelated // old ChatKind.AnnotationChat
                };

                chatUpdater.ExecuteAsync(chat).GetAwaiter().GetResult();

                var chatMember = new DChatMember
                {
                    ChatId = chat.Id,
                    PersonId = chat.CreatorId,
                    IsAdmin = true,
                    IsNotifiable = true
                };

                chatMemberUpdater.UpdateAsync(chatMember).GetAwaiter().GetResult();

                var relation = new DChatRelation
                {
                    Type = ChatRelationType.Relation, // old ChatRelationType.ObjectOrVersion
                    ObjectId = annotationObject.Id
                };

                chatRelationUpdater.ExecuteAsync(relation, chat.Id).GetAwaiter().GetResult();
                DMessage msg = null;

                // Timestamps start one minute back and advance one second per part. Three parts
                // get now−59 s, now−58 s and now−57 s, so they keep their order and stay before
                // the current time for up to 59 parts.
                var now = DateTime.UtcNow.AddMinutes(-1);
                foreach (var m in message)
                {
                    foreach (var part in SplitMessage(m, 10000))
                    {
                        now = now.AddSeconds(1);
                        msg = new DMessage
                        {
                            ChatId = chat.Id,
                            CreatorId = chat.CreatorId,
                            Id = Guid.NewGuid(),
                            Type = MessageType.TextMessage, // old MessageType.StringPlain
                            LocalDate = now,
                            ServerDate = now
                        };

                        msg.SetTextData(part);

                        messageUpdater.ExecuteAsync(msg).GetAwaiter().GetResult();
                    }
                }

                if (msg != null)
                {
                    chat.LastMessageId = msg.Id;
                    chatUpdater.ExecuteAsync(chat).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Cuts the string into consecutive pieces. A length of 25000 with a size of 10000 yields
        /// 10000, 10000 and 5000 characters, and an empty string yields nothing.
        /// </summary>
        private static IEnumerable<string> SplitMessage(string message, int maxChunkSize)
        {
            for (var i = 0; i < message.Length; i += maxChunkSize)
                yield return message.Substring(i, Math.Min(maxChunkSize, message.Length - i));
        }

        /// <summary>
        /// Parses the text again with the same namespace bindings as GetDoc and returns Guid.Empty
        /// when the root has no Id attribute. A missing root element makes the attribute lookup
        /// throw.
        /// </summary>
        private Guid GetId(string annotationText)
        {
            var doc = new XmlDocument();
            var nav = doc.CreateNavigator();
            var nsmgr = new XmlNamespaceManager(nav.NameTable);
            nsmgr.AddNamespace("anb", "http://schemas.microsoft.com/windows/annotations/2003/11/base");
            nsmgr.AddNamespace("anc", "http://schemas.microsoft.com/windows/annotations/2003/11/core");
            doc.LoadXml(annotationText);
            var annotationNode = doc.SelectSingleNode("anc:Annotation", nsmgr);
            var attribute = annotationNode.Attributes["Id"];
            if (attribute != null) return new Guid(attribute.Value);
            return Guid.Empty;
        }

        /// <summary>
        /// Built once per process and shared by every ReadMessagesAsync call.
        /// </summary>
        public static readonly XmlSerializer MessageSerializer =
            XmlSerializer.FromTypes(new[] { typeof(DAnnotationMessage) })[0];

        /// <summary>
        /// Returns the message's annotation id and the text "author date status", a newline, then
        /// the body. The date is formatted with the default DateTime string conversion, and a null
        /// Status leaves its part empty.
        /// </summary>
        private async Task<Tuple<Guid, string>> ReadMessagesAsync(DFile messagesFile, IFileArchiveAsync fileArchive)
        {
            using (var stream = await fileArchive.OpenReadAsync(messagesFile.Body.Id, AdminFileAccess.Instance))
            {
                var message = (DAnnotationMessage) MessageSerializer.Deserialize(stream);
                return new Tuple<Guid, string>(message.AnnotationId,
                    message.Author + " " + message.DateTime + " " + message.Status?.StatusName + Environment.NewLine +
                    message.Text);
            }
        }

        /// <summary>
        /// The new issue object gets a fresh id, lives under the folder, and takes its time and
        /// creator from the file. A creator id of 0 falls back to the document's creator. The
        /// initiator gets an access record and the initiator attribute, and the document's creator
        /// becomes executor. The context is the folder's context followed by the folder id.
        /// </summary>
        private DObject CreateAnnotation(DObject folderObj, DateTime versionUtc, AnnotationContainerTemp annotation, DFile annotationsFile, ObjectSelectorOld objectSelector, DObject dObject)
        {
            var annotationObject = new DObject();
            annotationObject.Id = Guid.NewGuid();
            annotation.AnnotationId = annotationObject.Id;
            annotationObject.ParentId = folderObj.Id;
            annotationObject.Created = annotationsFile.Body.Created;
            annotationObject.CreatorId = annotationsFile.CreatorId;
            // Secret info points at the folder as its secret parent and copies the folder's change
            // fields.
            annotationObject.SecretInfo = new SecretInfo(folderObj.Id, folderObj.SecretInfo.SecretChangedBy, folderObj.SecretInfo.SecretChangedTimestamp);

            if (annotationObject.CreatorId == 0)
            {
                annotationObject.CreatorId = dObject.CreatorId;
            }

            AddAnnotationAttr(versionUtc, annotation, annotationObject);
            annotationObject.TypeId = _issueType.Id;
            if (_personel.TryGetValue(annotationObject.CreatorId, out var person) && person.Positions.Any())
            {
                annotationObject.Access.Add(new AccessRecord(person.MainPosition(), person.MainPosition(), Guid.Empty,
                    new Access((AccessLevel)194, DateTime.MaxValue, AccessInheritance.None, AccessType.Allow))); // old AccessLevel.Full_194
                annotationObject.Attributes.Add(INITIATOR_ATTRIBUTE_NAME, new[] {person.MainPosition()});
            }
            if (_personel.TryGetValue(dObject.CreatorId, out var executor) && executor.Positions.Any())
            {
                annotationObject.Attributes.Add(EXECUTOR_ATTRIBUTE_NAME, new[] {executor.MainPosition()});
            }
            annotationObject.Context.AddRange(folderObj.Context);
            annotationObject.Context.Add(folderObj.Id);
            return annotationObject;
        }

        /// <summary>
        /// Serializer for the list of containers stored in the "annotation" attribute, built once.
        /// </summary>
        private static readonly XmlSerializer ContainerSerializer =
            XmlSerializer.FromTypes(new[] { typeof(List<AnnotationContainer>) })[0];

        /// <summary>
        /// Stamps the container with versionUtc and the object's id, then appends it to the list
        /// already serialized in the "annotation" attribute, or starts a new one-element list. It
        /// also adds a marker attribute named "annotation" followed by the version's ticks, set to
        /// 1L. For example, ticks T give the key "annotationT", and that key is added only once.
        /// </summary>
        private static void AddAnnotationAttr(DateTime versionUtc, AnnotationContainerTemp annotation, DObject annotationObject)
        {
            using (var annotationWriter = new StringWriter())
            {
                annotation.Version = versionUtc;
                var container = annotation.GetContainer();
                container.AnnotationId = annotationObject.Id;
                if (annotationObject.Attributes.ContainsKey("annotation"))
                {
                    using (var reader = new StringReader((string)annotationObject.Attributes["annotation"]))
                    {
                        var containers = (List<AnnotationContainer>)ContainerSerializer.Deserialize(reader);
                        containers.Add(container);
                        ContainerSerializer.Serialize(annotationWriter, containers);
                        annotationObject.Attributes["annotation"] = annotationWriter.ToString();
                    }
                }
                else
                {
                    ContainerSerializer.Serialize(annotationWriter, new List<AnnotationContainer> { container });
                    annotationObject.Attributes.Add("annotation", annotationWriter.ToString());
                }
                var versionstr = "annotation" + versionUtc.Ticks;
                if (!annotationObject.Attributes.ContainsKey(versionstr))
                    annotationObject.Attributes.Add(versionstr, 1L);
            }
        }

        /// <summary>
        /// Creates a folder below the document, records the version time, and gives it secret info
        /// pointing at itself. Its access records are copied from the document's effective access
        /// at three levels, its context is the document's context plus the document id, and a child
        /// link is added to the document. The folder is not saved here.
        /// </summary>
        private DObject CreateFolder(DObject dObject, DateTime versionUtc, ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> inheritableAccess)
        {
            var folderObj = new DObject();

            folderObj.Id = Guid.NewGuid();
            folderObj.Attributes.Add("annotation_version", versionUtc);

            folderObj.ParentId = dObject.Id;
            folderObj.TypeId = _folderType.Id;

            // CreatorId is still unset at this point. UpdateVersionAsync sets it later from the
            // earliest annotation.
            var secretInfo = new SecretInfo(folderObj.Id, folderObj.CreatorId, DateTime.UtcNow);
            folderObj.SecretInfo = secretInfo;

            var sourceAccess = LoadAccess(dObject, inheritableAccess);
            CopyAccess(sourceAccess, folderObj, (AccessLevel)4, (AccessLevel)4, true); // old AccessLevel.Read_4
            CopyAccess(sourceAccess, folderObj, (AccessLevel)1, (AccessLevel)1, false); // old AccessLevel.Option_1
            CopyAccess(sourceAccess, folderObj, (AccessLevel)194, (AccessLevel)194, true); // old AccessLevel.Full_194

            folderObj.Context.AddRange(dObject.Context);
            folderObj.Context.Add(dObject.Id);
            dObject.Children.Add(new DChild() { ObjectId = folderObj.Id, TypeId = _folderType.Id });
            return folderObj;
        }

        /// <summary>
        /// When the object is its own secret parent, returns only its own Access. Otherwise it
        /// walks the context from the nearest ancestor outward, collecting cached inheritable
        /// records and stopping after the secret parent. The object's own records are appended
        /// last. For example, context [root, A, B] with secret parent A visits B, then A, and
        /// stops.
        /// </summary>
        private IReadOnlyCollection<AccessRecord> LoadAccess(INObject obj, ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> inheritableAccess)
        {
            List<AccessRecord> accessRecords = null;
            Guid secretParentId = obj.SecretInfo.SecretParentId;

            if (secretParentId != obj.Id)
            {
                for (int index = obj.Context.Count - 1; index >= 0; --index)
                {
                    Guid objectId = obj.Context[index];
                    if (inheritableAccess.TryGetValue(objectId, out var records))
                    {
                        if (accessRecords == null)
                        {
                            accessRecords = new List<AccessRecord>();
                        }

                        accessRecords.AddRange(records);
                    }

                    if (objectId == secretParentId)
                    {
                        break;
                    }
                }
            }

            if (accessRecords == null)
            {
                return obj.Access;
            }

            accessRecords.AddRange(obj.Access);
            return accessRecords;
        }

        /// <summary>
        /// For every record whose level contains all bits of parentLevel (HasFlag), adds a record
        /// with the given level, the same validity and org unit, and either whole-subtree or no
        /// inheritance. For example, a parentLevel of 4 matches any record whose level has the bit
        /// with value 4 set.
        /// </summary>
        private void CopyAccess(IReadOnlyCollection<AccessRecord> access, DObject folderObj, AccessLevel parentLevel, AccessLevel level, bool inheritance)
        {
            var tmpAccess = new HashSet<AccessRecord>();
            foreach (var accessRecord in access)
            {
                if (accessRecord.Access.AccessLevel.HasFlag(parentLevel))
                {
                    var root = new AccessRecord
                    {
                        Access = new Access(level, accessRecord.Access.ValidThrough,
                            inheritance ? AccessInheritance.InheritWholeSubtree : AccessInheritance.None, AccessType.Allow), // old AccessInheritance.Inherit
                        OrgUnitId = accessRecord.OrgUnitId,
                        RecordOwnerPosition = accessRecord.RecordOwnerPosition,
                        InheritanceSource = folderObj.Id
                    };

                    tmpAccess.Add(root);
                }
            }

            foreach (var ascendantRootAccess in tmpAccess)
            {
                folderObj.Access.Add(ascendantRootAccess);
            }
        }

        private SConfiguration GetConfiguration(string resourceName)
        {
            // Deserializes the whole configuration, including metadata and automation scripts,
            // from the embedded resource.
            XmlSerializer ser = new XmlSerializer(typeof(SConfiguration));
            using (Stream stream = GetResourceStream(typeof(S20220315).Assembly, resourceName))
            using (XmlReader xmlReader = XmlReader.Create(stream))
            {
                return (SConfiguration)ser.Deserialize(xmlReader);
            }
        }

        private Stream GetResourceStream(System.Reflection.Assembly assembly, string resourceName)
        {
            string[] names = assembly.GetManifestResourceNames();

            // Uses the first manifest resource whose name ends with the requested file name. First
            // throws if there is none.
            return assembly.GetManifestResourceStream(names.First(x => x.EndsWith(resourceName)));
        }
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20220315));

        /// <summary>
        /// Types with these names never get the remarks folder as a child, even when they have
        /// files.
        /// </summary>
        private static readonly string[] EXCEPTION_TYPE_NAMES_STRINGS =
        {
            "bim_clashDetectionJournal",
            "bim_modelPart_other3Dmodel",
            "bim_modelPart",
            "bim_modelPartSolids",
            "bim_modelPart_pointCloud"
        };

        /// <summary>
        /// Holds the values parsed from one annotation file. GetContainer copies everything except
        /// StatusName and StatusIcon into the stored container.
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

            public AnnotationContainer GetContainer()
            {
                return new AnnotationContainer
                {
                    AnnotationId = AnnotationId,
                    Version = Version,
                    Data = Data,
                    Kind = Kind,
                    PageNumber = PageNumber,
                    PositionX = PositionX,
                    PositionY = PositionY
                };
            }
        }
    }
}
