/*
 * Merges an imported configuration into a copy of the current metadata and reports what was added,
 * updated and which counters were declared. ImportAsync runs an update script on the imported
 * metadata, then Merge handles user states, then state machines, then user-state attributes, then
 * types, then automation scripts. The order matters because each step rewrites ids through maps
 * filled by the step before. Types are matched by name, get ids from the result metadata, and have
 * their parent/child links and inherited-attribute references remapped at the end. Per-import
 * lists are cleared at the start of each ImportAsync call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataClasses.Utils;

namespace Welletec.Pilot.Core.ConfigurationController
{
    /// <summary>
    /// Holds the id maps and change lists for a merge; the current metadata passed in is cloned by
    /// Merge rather than changed.
    /// </summary>
    public class ImportConfigurationController
    {
        /// <summary>
        /// Titles of imported types added as new types; returned as part of the import result.
        /// </summary>
        private readonly List<string> _addedTypes = new List<string>();
        private readonly List<string> _addedUserStates = new List<string>();
        /// <summary>
        /// Names of imported user states that replaced an existing state with the same name,
        /// compared case-insensitively.
        /// </summary>
        private readonly List<string> _updatedUserStates = new List<string>();
        private readonly List<Guid> _addedUserStateMachines = new List<Guid>();
        private readonly List<Guid> _updatedUserStateMachines = new List<Guid>();
        private readonly List<string> _updatesTypes = new List<string>();
        /// <summary>
        /// Counters declared by numerator attributes of added or merged types, filled by
        /// RegisterNumerator.
        /// </summary>
        private readonly List<DCounter> _counters = new List<DCounter>();
        private readonly DMetadata _currentMetadata;
        /// <summary>
        /// Parent type name to child type names, merged from current and imported metadata so links
        /// survive id changes.
        /// </summary>
        private readonly Dictionary<string, IList<string>> _typeLinks;
        /// <summary>
        /// Imported user-state id to result id; seeded with an identity entry for every current
        /// state, so transitions that already use current ids still resolve.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _stateIds;
        /// <summary>
        /// Imported state machine id to the id it has in the result metadata.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _stateMachines;
        /// <summary>
        /// Type id named in an Inherited attribute's configuration to the imported ids of the types
        /// holding such attributes.
        /// </summary>
        private Dictionary<int, List<int>> _inheritedTypes = new Dictionary<int, List<int>>();
        /// <summary>
        /// Imported type id to result type id, filled only for types merged through MergeUserType.
        /// </summary>
        private Dictionary<int, int> _typesMatching = new Dictionary<int, int>();

        public ImportConfigurationController(DMetadata currentMetadata)
        {
            _currentMetadata = currentMetadata ?? throw new ArgumentNullException(nameof(currentMetadata));
            _typeLinks = new Dictionary<string, IList<string>>();
            // Keys must be unique; ToDictionary throws if the current metadata holds two states
            // with the same id.
            _stateIds = currentMetadata.UserStates.ToDictionary(x => x.Id, x => x.Id);
            _stateMachines = new Dictionary<Guid, Guid>();
        }

        public async Task<DImportConfiguration> ImportAsync(SConfiguration conf)
        {
            _updatesTypes.Clear();
            _addedTypes.Clear();
            _counters.Clear();
            _updatedUserStates.Clear();
            _addedUserStates.Clear();
            _updatedUserStateMachines.Clear();
            _addedUserStateMachines.Clear();
            _inheritedTypes.Clear();
            _typesMatching.Clear();

            // The imported metadata is upgraded in place before merging, so Merge sees the updated
            // format; the callback is a no-op.
            await UpdateImportedMetadataAsync(conf.Metadata);
            var meta = Merge(conf.Metadata, _currentMetadata);
            // Only the state lists, type lists and counters go into the result; the state machine
            // id lists are not passed.
            return new DImportConfiguration(meta, _counters, _updatesTypes, _addedTypes, _updatedUserStates, _addedUserStates);
        }

        private async Task UpdateImportedMetadataAsync(DMetadata metadata)
        {
            await UpdateScripts.s20210405.UpdateAsync(metadata, _ => Task.CompletedTask);
        }

        private DMetadata Merge(DMetadata newMetadata, DMetadata currentMetadata)
        {
            //Type to types inverted dictionary
            SaveLinksToDictionary(_typeLinks, currentMetadata.Types);
            // Links are collected by name before any ids are changed; current links come first,
            // imported children are appended if not already present.
            SaveLinksToDictionary(_typeLinks, newMetadata.Types);

            var resultMetadata = currentMetadata.Clone();
            // The result is a clone, so if any later step throws, the current metadata is left
            // untouched.
            resultMetadata.Version += 1;

            foreach (var userState in newMetadata.UserStates)
            {
                // States must be merged before state machines, because PrepareStateIds translates
                // transition ids through _stateIds.
                MergeUserStateToMetadata(resultMetadata, userState);
            }

            foreach (var stateMachine in newMetadata.StateMachines)
            {
                MergeUserStateMachinesToMetadata(resultMetadata, stateMachine);
            }

            foreach (var type in newMetadata.Types)
            {
                foreach (var attr in type.Attributes.Where(x => x.Type == MAttrType.UserState))
                {
                    // Runs after every state machine is merged so _stateMachines holds all
                    // imported machine ids.
                    ParseStateMachineId(attr);
                }
            }

            foreach (var type in newMetadata.Types)
            {
                MergeTypeToMetadata(resultMetadata, type);
            }


            // The script list is built fully inside MergeAutomationConfig, so clearing the source
            // list on the next line does not empty the result.
            var automationScripts = MergeAutomationConfig(resultMetadata.AutomationConfig, newMetadata.AutomationConfig);
            resultMetadata.AutomationConfig.Clear();
            resultMetadata.AutomationConfig.AddRange(automationScripts);

            // Recalculate sort order
            ReindexSortOrder(resultMetadata.Types);
            // Type to type dictionary to child lists on matadata
            RestoreLinksFromDictionary(_typeLinks, resultMetadata.Types);
            // Runs last, when _typesMatching holds the result ids of every merged user type.
            SetInheritedTypesAttributes(_inheritedTypes, resultMetadata.Types, _typesMatching);
            return resultMetadata;
        }

        /// <summary>
        /// For each referenced type, refId is its result id or -1 when it was not merged as a user
        /// type. Each inheriting type that was merged has its matching attributes repointed.
        /// Example: imported type 7 mapped to 40 and imported type 12 mapped to 41 means type 41's
        /// Inherited attributes pointing at 7 now point at 40.
        /// </summary>
        private static void SetInheritedTypesAttributes(
            Dictionary<int, List<int>> inheritedTypes, 
            List<MType> metadataTypes,
            Dictionary<int, int> typesMatching)
        {
            // for each old type and reference value
            foreach (var pair in inheritedTypes)
            {
                int refId;
                if (!typesMatching.TryGetValue(pair.Key, out refId))
                    refId = -1;
                // find new type
                foreach (var inheritingTypes in pair.Value)
                {
                    int newTypeId;
                    if (typesMatching.TryGetValue(inheritingTypes, out newTypeId))
                    {
                        // First throws if the mapped id is missing, so every id in typesMatching
                        // must exist in the result types.
                        var type = metadataTypes.First(x => x.Id == newTypeId);
                        // recalculate references
                        SetNewTypeId(type.Attributes, refId, pair.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Only Inherited attributes whose configured TypeId equals oldTypeId are touched; with
        /// newTypeId of -1 their configuration is blanked instead of rewritten.
        /// </summary>
        private static void SetNewTypeId(List<MAttribute> typeAttributes, int newTypeId, int oldTypeId)
        {
            foreach (var attr in typeAttributes)
            {
                if (attr.Type == MAttrType.Inherited)
                {
                    var config = InheritedAttributeConfiguration.Deserialize(attr.Configuration);
                    if (config.TypeId == oldTypeId)
                    {
                        if (newTypeId != -1)
                        {
                            config.TypeId = newTypeId;
                            attr.Configuration = config.Serialize();
                        }
                        else
                        {
                            attr.Configuration = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If the attribute's state machine id was imported, its configuration is replaced by a
        /// root node holding only the mapped StateMachineId; otherwise the attribute is left as it
        /// is.
        /// </summary>
        private void ParseStateMachineId(MAttribute attribute)
        {
            if(!_stateMachines.ContainsKey(attribute.ParsedConfiguration().UserStateConfiguration.StateMachineId))
                return;

            var param = _stateMachines[attribute.ParsedConfiguration().UserStateConfiguration.StateMachineId];
            var rootNode = new XElement("UserStateRootNode");
            rootNode.Add(new XAttribute("StateMachineId", param.ToString()));

            attribute.Configuration = rootNode.ToString();
        }

        /// <summary>
        /// Scripts are keyed by name. Current scripts come first, and Add throws if two share a
        /// name. An imported script replaces or adds by name only when it has at least one trigger,
        /// so imported scripts without triggers are dropped.
        /// </summary>
        private static IEnumerable<AutomationScript> MergeAutomationConfig(List<AutomationScript> currentScripts, 
            List<AutomationScript> newScripts)
        {
            var result = new Dictionary<string, AutomationScript>();
            if (currentScripts != null)
            {
                foreach (var script in currentScripts)
                {
                    result.Add(script.Name, script);
                }
            }

            if (newScripts != null)
            {
                foreach (var script in newScripts)
                {
                    if (script.Triggers != null && script.Triggers.Any())
                        result[script.Name] = script;
                }
            }

            return result.Select(x => x.Value);
        }

        private void MergeUserStateMachinesToMetadata(DMetadata metadata, MUserStateMachine stateMachine)
        {
            // Matches by id or by title; the imported machine's transitions are translated even
            // when it replaces an existing one.
            var current = metadata.StateMachines.FirstOrDefault(x => x.Id == stateMachine.Id || x.Title == stateMachine.Title);
            PrepareStateIds(stateMachine);
            if (current == null)
            {
                // Add throws if the same imported machine id is seen twice.
                _stateMachines.Add(stateMachine.Id, stateMachine.Id);

                _addedUserStateMachines.Add(stateMachine.Id);
                metadata.StateMachines.Add(stateMachine);
            }
            else
            {
                // A matched machine keeps the current id, so attributes pointing at the imported
                // id are later rewritten to it.
                _stateMachines.Add(stateMachine.Id, current.Id);

                stateMachine.Id = current.Id;

                _updatedUserStateMachines.Add(stateMachine.Id);
                metadata.StateMachines.Remove(current);
                metadata.StateMachines.Add(stateMachine);
            }
        }

        /// <summary>
        /// Rebuilds the transition table with state ids translated through _stateIds, cloning
        /// transitions so the originals keep their ids. Null transitions and empty targets are
        /// dropped, and a null list becomes an empty array. The indexer throws if a source or
        /// target state is neither a current state nor an imported one.
        /// </summary>
        private void PrepareStateIds(MUserStateMachine stateMachine)
        {
            var transitions = new StateTransitionsCollection();
            foreach (var oldTransition in stateMachine.StateTransitions)
            {
                var newTransitions = new List<MTransition>();
                if (oldTransition.Value != null)
                {
                    foreach (var transition in oldTransition.Value)
                    {
                        if (transition == null || transition.StateTo == Guid.Empty)
                        {
                            continue;
                        }

                        var newTransition = transition.Clone();
                        newTransition.StateTo = _stateIds[newTransition.StateTo];
                        newTransitions.Add(newTransition);
                    }
                }

                transitions.Add(_stateIds[oldTransition.Key], newTransitions.ToArray());
            }

            stateMachine.StateTransitions = transitions;
        }

        /// <summary>
        /// States are matched by name ignoring case. A matched state is replaced by the imported
        /// one, which keeps the current id and name spelling. Example: imported "approved" over
        /// current "Approved" is stored as "Approved" with the current id.
        /// </summary>
        private void MergeUserStateToMetadata(DMetadata metadata, MUserState userState)
        {
            var current = metadata.UserStates.FirstOrDefault(ct => ct.Name.Equals(userState.Name, StringComparison.OrdinalIgnoreCase));
            if (current == null)
            {
                var id = userState.Id;
                // System state ids are kept as they are; any other new state gets a fresh Guid so
                // it cannot collide with ids already in use.
                if (!SystemStates.AllStates.Contains(id))
                {
                    id = Guid.NewGuid();
                }

                _stateIds[userState.Id] = id;
                userState.Id = id;

                _addedUserStates.Add(userState.Name);
                metadata.UserStates.Add(userState);
            }
            else
            {
                _stateIds[userState.Id] = current.Id;
                
                _updatedUserStates.Add(userState.Name);
                
                metadata.UserStates.Remove(current);

                userState.Id = current.Id;
                userState.Name = current.Name;
                metadata.UserStates.Add(userState);
            }
        }

        private void MergeTypeToMetadata(DMetadata metadata, MType type)
        {
            switch (type.Kind)
            {
                // System types are never added; only the title and configuration of an existing
                // one with the same name are copied.
                case TypeKind.System:
                    // Merge system type - title only
                    MergeSystemType(metadata, type);
                    break;
                case TypeKind.User:
                    MergeUserType(metadata, type);
                    break;
                // Types of any other kind are merged only when marked as service types; the rest
                // of the imported types are dropped.
                default:
                    if (type.IsService && type.Kind != TypeKind.System && type.Kind != TypeKind.User)
                        MergeUserType(metadata, type);
                    break;
            }

        }

        private void MergeSystemType(DMetadata metadata, MType type)
        {
            var mtype = metadata.Types.FirstOrDefault(ct => ct.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase));
            if (mtype != null)
            {
                mtype.Title = type.Title;
                mtype.Configuration = type.Configuration;
            }
        }

        /// <summary>
        /// Matches by name ignoring case. With no match the type is added under an id from Next
        /// over the existing ids. With a match the two are merged under the current id and name. In
        /// both cases the imported id is recorded in _typesMatching; Add throws on a repeated
        /// imported id.
        /// </summary>
        private void MergeUserType(DMetadata metadata, MType type)
        {
            if (type.IsService && type.Kind != TypeKind.System && type.Kind != TypeKind.User)
                type.Kind = TypeKind.User;

            // Captured before the id is reassigned, so _inheritedTypes holds imported ids that
            // _typesMatching can translate.
            var originalTypeId = type.Id;
            var mtypes = metadata.Types.Where(ct => ct.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (!mtypes.Any())
            {
                var id = metadata.Types.Next(t => t.Id);
                _typesMatching.Add(type.Id,id);
                type.Id = id;
                metadata.Types.Add(type);
                
                _addedTypes.Add(type.Title);

                foreach (var resultAttr in type.Attributes)
                {
                    RegisterNumerator(resultAttr);
                }
                MergeEditableForPositionsSource(type.Attributes);
            }
            else
            {
                var mtype = mtypes.First();
                // With several types of the same name, prefer one whose deleted flag matches the
                // import; otherwise use the first.
                if (mtypes.Count() > 1)
                {
                    // Exclude types with different deleted status
                    var other = mtypes.FirstOrDefault(x => x.IsDeleted == type.IsDeleted);
                    if (other != null)
                        mtype = other;
                }
                if (mtype.Kind == TypeKind.System)
                    throw new InvalidOperationException("System type can not be replaced with User type");

                var oldId = type.Id;
                var newType = MergeType(mtype, type);

                _typesMatching.Add(oldId,newType.Id);
                metadata.Types.Remove(mtype);
                metadata.Types.Add(newType);

                _updatesTypes.Add(newType.Title);
            }

            // Uses the imported attributes, whose TypeId values are still imported ids;
            // SetInheritedTypesAttributes translates them at the end.
            foreach (var attr in type.Attributes)
            {
                if (attr.Type == MAttrType.Inherited)
                {
                    var config = InheritedAttributeConfiguration.Deserialize(attr.Configuration);
                    var typeId = config.TypeId;
                    List<int> inheritings;
                    if (_inheritedTypes.TryGetValue(typeId, out inheritings))
                        inheritings.Add(originalTypeId);
                    else
                    {
                        _inheritedTypes.Add(typeId,new List<int>{ originalTypeId });
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers non-system types in ascending Sort order to consecutive values, skipping any
        /// value a system type holds; system types keep theirs. Example: system types at 0 and 2
        /// with user types at 5 and 9 gives the user types 1 and 3.
        /// </summary>
        private static void ReindexSortOrder(IReadOnlyCollection<MType> types)
        {
            int lastSort = -1;
            foreach (var type in types.OrderBy(x => x.Sort).ToList())
            {
                if (type.Kind == TypeKind.System)
                    continue;

                var sort = lastSort + 1;
                while (true)
                {
                    // A user type already renumbered, or not yet reached, at this value does not
                    // block it; only a system type does.
                    var tt = types.FirstOrDefault(x => x.Sort == sort);
                    if (tt == null || tt.Kind != TypeKind.System)
                        break;

                    sort++;
                }

                type.Sort = sort;
                lastSort = sort;
            }
        }
        
        /// <summary>
        /// Child ids are resolved to names within the same collection; ids with no matching type
        /// there are skipped.
        /// </summary>
        private static void SaveLinksToDictionary(IDictionary<string, IList<string>> dictionary, IEnumerable<MType> types)
        {
            var mTypes = types.ToList();
            foreach (var type in mTypes)
            {
                var refClasses = new List<string>();
                foreach (var childId in type.Children)
                {
                    var child = mTypes.FirstOrDefault(t => t.Id == childId);
                    if(child != null)
                        refClasses.Add(child.Name);
                }

                MergeChildren(dictionary, type, refClasses);
            }
        }

        private static void MergeChildren(IDictionary<string, IList<string>> dictionary, MType type, List<string> children)
        {
            IList<string> refclasses;
            // Existing entries gain only children not already listed, so repeated names are kept
            // once.
            if (dictionary.TryGetValue(type.Name, out refclasses))
            {
                foreach (var item in children.Where(item => !refclasses.Contains(item)))
                {
                    refclasses.Add(item);
                }
            }
            else
            {
                dictionary.Add(type.Name, children);
            }
        }

        /// <summary>
        /// Types with no entry keep their children. Otherwise children are rebuilt from names that
        /// match exactly and case-sensitively a type that is not deleted, and unmatched names are
        /// dropped.
        /// </summary>
        private static void RestoreLinksFromDictionary(IDictionary<string, IList<string>> dictionary, IEnumerable<MType> types)
        {
            var mTypes = types.ToList();
            foreach (var type in mTypes)
            {
                IList<string> refclasses;
                if (!dictionary.TryGetValue(type.Name, out refclasses))
                    continue;

                type.Children.Clear();
                foreach (var item in refclasses)
                {
                    var mType = mTypes.FirstOrDefault(t => t.Name.Equals(item) && !t.IsDeleted);
                    if (mType != null)
                        type.Children.Add(mType.Id);
                }
            }
        }
        
        /// <summary>
        /// The imported type wins on content but takes the current id and name. Current attributes
        /// missing from the import are kept. Attributes present in both use the imported version
        /// under the current name's spelling.
        /// </summary>
        private MType MergeType(MType currentType, MType newType)
        {
            var mergedType = newType.Clone();
            mergedType.Id = currentType.Id;
            mergedType.Name = currentType.Name;

            foreach (var currentAttribute in currentType.Attributes)
            {
                var existingCurrentAttr = mergedType.Attributes.FirstOrDefault(ct => ct.Name.Equals(currentAttribute.Name, StringComparison.OrdinalIgnoreCase));
                if (existingCurrentAttr == null)
                {
                    mergedType.Attributes.Add(currentAttribute);
                }
                else
                {
                    // A clone is stored so the imported type's own attribute objects are not
                    // renamed.
                    var new_attribute = existingCurrentAttr.Clone();
                    new_attribute.Name = currentAttribute.Name;
                    mergedType.Attributes.Remove(existingCurrentAttr);
                    mergedType.Attributes.Add(new_attribute);
                }

            }

            // Every attribute of the merged type registers its counters, whether it came from
            // the import, the current type, or both.
            foreach (var mergedAttr in mergedType.Attributes)
            {
                RegisterNumerator(mergedAttr);
            }

            MergeEditableForPositionsSource(mergedType.Attributes);

            // recal sort order in attributes list !!!
            ReindexSortOrder(mergedType.Attributes);
            return mergedType;

        }

        /// <summary>
        /// OrderBy reads the keys once when the loop starts, so renumbering inside the loop does
        /// not change the order. Ties keep list order, and values end up 0 to n-1.
        /// </summary>
        private static void ReindexSortOrder(IEnumerable<MAttribute> attrs)
        {
            var ordered = attrs.OrderBy(a => a.DisplaySortOrder);
            int sort = 0;
            foreach (var attr in ordered)
            {
                attr.DisplaySortOrder = sort;
                sort++;
            }
        }

        /// <summary>
        /// A position entry is kept only when it equals "&amp;" plus the exact name of an OrgUnit
        /// attribute in the same list. Example: with an OrgUnit attribute Manager, "&amp;Manager"
        /// stays and "&amp;Owner" is removed. Null or empty sources become an empty array.
        /// </summary>
        private static void MergeEditableForPositionsSource(List<MAttribute> attrs)
        {
            foreach (var attr in attrs)
            {
                var editableForPositions = attr.EditableForPositionsSource;
                if (editableForPositions != null && editableForPositions.Any())
                {
                    //get local roles attributes
                    var orgUnitAttrsLocalRolesNames = attrs.Where(a => a.Type == MAttrType.OrgUnit).Select(y => "&" + y.Name);
                    // take only existing
                    attr.EditableForPositionsSource = editableForPositions.Where(x => orgUnitAttrsLocalRolesNames.Contains(x)).ToArray();
                }
                else
                    attr.EditableForPositionsSource = new string[] { };
            }
        }

        /// <summary>
        /// Only numerator attributes with a configuration are read. Each declared counter becomes a
        /// DCounter with its reset period cast from the declaration, and counters with the same
        /// name are not merged.
        /// </summary>
        private void RegisterNumerator(INAttribute resultAttr)
        {
            if (resultAttr?.Type == MAttrType.Numerator)
            {
                if (string.IsNullOrEmpty(resultAttr.Configuration))
                    return;

                var list = NumeratorDeclarationListSerializer.Deserialize(resultAttr.Configuration);
                foreach (var counter in list.Descriptions)
                {
                    var newCounter = new DCounter(counter.CounterName)
                    {
                        ResetPeriod = (CounterResetPeriod)counter.ResetPeriod,
                        Name = counter.CounterName
                    };

                    _counters.Add(newCounter);
                }
            }
        }
    }
}
