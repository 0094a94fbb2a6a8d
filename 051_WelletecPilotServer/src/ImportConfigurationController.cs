/*
 * Merges an imported configuration into a copy of the current metadata and reports what it added
 * and updated. ImportAsync runs the s20210405 update script on the imported metadata, then Merge
 * copies the current metadata, raises its version and folds in user states, then state machines,
 * then types. Merged items take the ids of their current counterparts or new ids, so the instance
 * keeps maps from imported to merged ids. Later steps use those maps to rewrite transitions, state
 * machine references, inherited type references and child links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataClasses.Utils;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    class ImportConfigurationController
    {
        private readonly DMetadata _currentMetadata;
        private readonly List<string> _addedTypes = new List<string>();
        private readonly List<string> _addedUserStates = new List<string>();
        private readonly List<string> _updatedUserStates = new List<string>();
        private readonly List<Guid> _addedUserStateMachines = new List<Guid>();
        private readonly List<Guid> _updatedUserStateMachines = new List<Guid>();
        private readonly List<string> _updatesTypes = new List<string>();
        private readonly List<DCounter> _counters = new List<DCounter>();
        /// <summary>
        /// Child links of each type, keyed by type name and listing child names, so links survive
        /// the id changes made during the merge.
        /// </summary>
        private readonly Dictionary<string, IList<string>> _typeLinks;
        /// <summary>
        /// Maps an imported user state id to its id in the merged metadata; it starts with every
        /// current state mapped to itself, so transitions that point at existing states still
        /// resolve.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _stateIds;
        /// <summary>
        /// Maps an imported state machine id to the id it has in the merged metadata.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _stateMachines;
        /// <summary>
        /// Keyed by the type id an Inherited attribute points at, in import numbering; each value
        /// lists the import ids of the types holding such an attribute.
        /// </summary>
        private Dictionary<int, List<int>> _inheritedTypes = new Dictionary<int, List<int>>();
        /// <summary>
        /// Maps an imported type id to the id that type has after the merge.
        /// </summary>
        private Dictionary<int, int> _typesMatching = new Dictionary<int, int>();

        public ImportConfigurationController(DMetadata currentMetadata)
        {
            if (currentMetadata == null) throw new ArgumentNullException(nameof(currentMetadata));
            _currentMetadata = currentMetadata;
            _typeLinks = new Dictionary<string, IList<string>>();
            _stateIds = currentMetadata.UserStates.ToDictionary(x => x.Id, x => x.Id);
            _stateMachines = new Dictionary<Guid, Guid>();
        }

        public async Task<DImportConfiguration> ImportAsync(SConfiguration conf)
        {
            // Per-import results are cleared so the returned lists describe only this import.
            _updatesTypes.Clear();
            _addedTypes.Clear();
            _counters.Clear();
            _updatedUserStates.Clear();
            _addedUserStates.Clear();
            _updatedUserStateMachines.Clear();
            _addedUserStateMachines.Clear();
            _inheritedTypes.Clear();
            _typesMatching.Clear();

            // The imported metadata is updated in place before merging, so the merge sees it in
            // its updated form.
            await UpdateImportedMetadataAsync(conf.Metadata);
            return new DImportConfiguration(Merge(conf.Metadata, _currentMetadata), _counters, _updatesTypes,
               _addedTypes, _updatedUserStates, _addedUserStates);
        }

        private async Task UpdateImportedMetadataAsync(DMetadata metadata)
        {
            await s20210405.UpdateAsync(metadata, m => Task.CompletedTask);
        }

        /// <summary>
        /// Name of the XML attribute that ParseStateMachineId writes the remapped state machine id
        /// into.
        /// </summary>
        private const string c_stateMachineIdPath = "StateMachineId";

        private DMetadata Merge(DMetadata newMetadata, DMetadata currentMetadata)
        {
            // Links are captured by name from both sides before any id changes; current links are
            // saved first, and imported children are appended to them without duplicates.
            SaveLinksToDictionary(_typeLinks, currentMetadata.Types);
            SaveLinksToDictionary(_typeLinks, newMetadata.Types);

            // The current metadata is cloned, so it stays as it was while the merged copy gets the
            // next version number.
            var metadata = currentMetadata.Clone();
            metadata.Version++;

            // States must be merged first: PrepareStateIds looks up every state id of every
            // transition in _stateIds, and an id that is missing there throws.
            foreach (var state in newMetadata.UserStates)
            {
                MergeUserStateToMetadata(metadata, state);
            }

            foreach (var stateMachine in newMetadata.StateMachines)
            {
                MergeUserStateMachinesToMetadata(metadata, stateMachine);
            }

            // State machines are merged by now, so _stateMachines is filled and UserState
            // attributes can be pointed at the merged machine ids before the types are merged.
            foreach (var type in newMetadata.Types)
            {
                var stateMachineAttributes = type.Attributes
                    .Where(x => x.Type == MAttrType.UserState);

                foreach (var attribute in stateMachineAttributes)
                {
                    ParseStateMachineId(attribute);
                }
            }

            foreach (var type in newMetadata.Types)
            {
                MergeTypeToMetadata(metadata, type);
            }

            // MergeAutomationConfig fills its dictionary before it returns, so clearing the list
            // it was built from does not empty the lazily enumerated result.
            var script = MergeAutomationConfig(metadata.AutomationConfig,
                newMetadata.AutomationConfig);
            metadata.AutomationConfig.Clear();
            metadata.AutomationConfig.AddRange(script);
            // Runs after all types are added, so the sort order and child ids reflect the final
            // type set.
            ReindexSortOrder(metadata.Types);
            RestoreLinksFromDictionary(_typeLinks, metadata.Types);
            SetInheritedTypesAttributes(_inheritedTypes, metadata.Types, _typesMatching);

            return metadata;
        }

        /// <summary>
        /// Rewrites Inherited attributes to the merged ids. Example: imported type 7 is referenced
        /// by imported type 9, and _typesMatching maps 7 to 15 and 9 to 20; type 20's attributes
        /// pointing at 7 then point at 15. If 7 has no match, those attributes get an empty
        /// configuration.
        /// </summary>
        private static void SetInheritedTypesAttributes(Dictionary<int, List<int>> inheritedTypes, List<MType> metadataTypes, Dictionary<int, int> typesMatching)
        {
            foreach (var inheritedType in inheritedTypes)
            {
                if (!typesMatching.TryGetValue(inheritedType.Key, out var newTypeId))
                {
                    newTypeId = -1;
                }

                foreach (var typeId in inheritedType.Value)
                {
                    // Inheriting types that were not merged as user types have no match and are
                    // left alone.
                    if (typesMatching.TryGetValue(typeId, out var matchesId))
                    {
                        SetNewTypeId(metadataTypes.First(x => x.Id == matchesId).Attributes, newTypeId, inheritedType.Key);
                    }
                }
            }
        }

        private static void SetNewTypeId(List<MAttribute> typeAttributes, int newTypeId, int oldTypeId)
        {
            foreach (var attribute in typeAttributes)
            {
                if (attribute.Type != MAttrType.Inherited)
                {
                    continue;
                }

                var configuration = InheritedAttributeConfiguration.Deserialize(attribute.Configuration);
                // Only attributes that reference the old id are changed; a type may inherit from
                // several types.
                if (configuration.TypeId != oldTypeId)
                {
                    continue;
                }

                if (newTypeId != -1)
                {
                    configuration.TypeId = newTypeId;
                    attribute.Configuration = configuration.Serialize();
                }
                else
                {
                    attribute.Configuration = "";
                }
            }
        }

        private void ParseStateMachineId(MAttribute attribute)
        {
            // Machines that were not in the import are not in the map, and their attributes are
            // left unchanged.
            if (!_stateMachines.ContainsKey(attribute.ParsedConfiguration().UserStateConfiguration.StateMachineId))
            {
                return;
            }
            var newStateId = _stateMachines[attribute.ParsedConfiguration().UserStateConfiguration.StateMachineId];
            // The new configuration holds only the StateMachineId attribute with the merged
            // machine id.
            var el = new XElement("UserStateRootNode");
            el.Add(new XAttribute(c_stateMachineIdPath, newStateId.ToString()));
            attribute.Configuration = el.ToString();
        }

        /// <summary>
        /// Scripts are keyed by name: current scripts are kept, and an imported script replaces or
        /// adds one only if it has at least one trigger, so imported scripts without triggers are
        /// dropped. Current script names must be unique, because Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        private static IEnumerable<AutomationScript> MergeAutomationConfig(List<AutomationScript> currentScripts,
            List<AutomationScript> newScripts)
        {
            var scriptDictionary = new Dictionary<string, AutomationScript>();
            if (currentScripts != null)
            {
                foreach (var script in currentScripts)
                {
                    scriptDictionary.Add(script.Name, script);
                }
            }
            if (newScripts != null)
            {
                foreach (var script in newScripts)
                {
                    if (script.Triggers != null && script.Triggers.Any())
                    {
                        scriptDictionary[script.Name] = script;
                    }
                }
            }
            return scriptDictionary.Select(x => x.Value);
        }

        private void MergeUserStateMachinesToMetadata(DMetadata metadata, MUserStateMachine stateMachine)
        {
            // A machine matches on the same id or the same title; the imported machine then
            // replaces the existing one and takes its id.
            var existedUserStateMachine = metadata.StateMachines.FirstOrDefault(x => x.Id == stateMachine.Id || x.Title == stateMachine.Title);
            // Transitions are remapped before the machine is stored, whichever branch follows.
            PrepareStateIds(stateMachine);

            if (existedUserStateMachine == null)
            {
                // Adding throws if two imported machines share an id.
                _stateMachines.Add(stateMachine.Id, stateMachine.Id);
                _addedUserStateMachines.Add(stateMachine.Id);
                metadata.StateMachines.Add(stateMachine);
            }
            else
            {
                _stateMachines.Add(stateMachine.Id, existedUserStateMachine.Id);
                stateMachine.Id = existedUserStateMachine.Id;
                _updatedUserStateMachines.Add(stateMachine.Id);
                metadata.StateMachines.Remove(existedUserStateMachine);
                metadata.StateMachines.Add(stateMachine);
            }
        }

        private void PrepareStateIds(MUserStateMachine stateMachine)
        {
            // Builds a new collection in which both source and target states use merged ids. Null
            // transitions and transitions to an empty Guid are skipped, and the clones leave the
            // imported transition objects unchanged.
            var stateTransitions = new StateTransitionsCollection();
            foreach (var state in stateMachine.StateTransitions)
            {
                var transitions = new List<MTransition>();
                if (state.Value != null)
                {
                    foreach (var transition in state.Value)
                    {
                        if (transition == null || transition.StateTo == Guid.Empty)
                        {
                            continue;
                        }
                        var newTransition = transition.Clone();

                        newTransition.StateTo = _stateIds[newTransition.StateTo];
                        transitions.Add(newTransition);
                    }
                }
                stateTransitions.Add(_stateIds[state.Key], transitions.ToArray());
            }
            stateMachine.StateTransitions = stateTransitions;
        }

        private void MergeUserStateToMetadata(DMetadata metadata, MUserState userState)
        {
            // States match by name, ignoring case.
            var currentState = metadata.UserStates.FirstOrDefault(ct => ct.Name.Equals(userState.Name, StringComparison.OrdinalIgnoreCase)); //хотим получить состояние с таким же именем
            if (currentState == null)
            {
                var id = userState.Id;
                // A new state keeps its imported id only if that id is one of
                // SystemStates.AllStates; any other new state gets a fresh Guid, so imported ids
                // cannot collide with existing ones.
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
                // A matched state takes the current id and the current name spelling, so
                // references to the existing state stay valid.
                _stateIds[userState.Id] = currentState.Id;
                _updatedUserStates.Add(userState.Name);
                metadata.UserStates.Remove(currentState);
                userState.Id = currentState.Id;
                userState.Name = currentState.Name;
                metadata.UserStates.Add(userState);
            }
        }

        private void MergeTypeToMetadata(DMetadata metadata, MType type)
        {

            switch (type.Kind)
            {
                case TypeKind.User:
                    MergeUserType(metadata, type);
                    break;

                case TypeKind.System:
                    MergeSystemType(metadata, type);
                    break;
                default:
                    // Service types of any kind other than System or User are merged as user
                    // types, and MergeUserType changes their kind to User.
                    if (type.IsService && type.Kind != TypeKind.System && type.Kind != TypeKind.User)
                    {
                        MergeUserType(metadata, type);
                    }
                    break;

            }
        }

        private void MergeSystemType(DMetadata metadata, MType type)
        {
            // System types are never added or replaced; only the title and configuration of a
            // same-named current system type are taken, and an unmatched one is ignored.
            var currentType = metadata.Types.FirstOrDefault(ct => ct.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase));
            if (currentType != null)
            {
                currentType.Title = type.Title;
                currentType.Configuration = type.Configuration;
            }
        }

        private void MergeUserType(DMetadata metadata, MType type)
        {
            if (type.IsService && type.Kind != TypeKind.System && type.Kind != TypeKind.User)
            {
                type.Kind = TypeKind.User;
            }
            // The import id is kept because the new-type branch overwrites type.Id, while
            // _inheritedTypes must use import numbering to match _typesMatching keys.
            var oldTypeId = type.Id;
            var currentTypes = metadata.Types.Where(ct => ct.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (!currentTypes.Any())
            {
                // A new type gets an id from Next over the existing type ids, and the
                // imported-to-new mapping is recorded.
                var id = metadata.Types.Next(t => t.Id);
                _typesMatching.Add(type.Id, id);
                type.Id = id;
                metadata.Types.Add(type);
                _addedTypes.Add(type.Title);
                foreach (var attr in type.Attributes) // проходим по всем атрибутам
                {
                    RegisterNumerator(attr);
                }
                MergeEditableForPositionsSource(type.Attributes);
            }
            else
            {
                var currentType = currentTypes.First();
                // With several same-named types, the one whose IsDeleted matches the imported type
                // is preferred; otherwise the first one is used.
                if (currentTypes.Count > 1)
                {
                    var typeWithCurrentIsDeleted = currentTypes.FirstOrDefault(x => x.IsDeleted == type.IsDeleted);
                    if (typeWithCurrentIsDeleted != null)
                    {
                        currentType = typeWithCurrentIsDeleted;
                    }
                }
                if (currentType.Kind == TypeKind.System)
                {
                    throw new InvalidOperationException("System type can not be replaced with User type");
                }

                var typeId = type.Id;
                var newType = MergeType(currentType, type);
                // Adding throws if two imported types share an id.
                _typesMatching.Add(typeId, newType.Id);
                metadata.Types.Remove(currentType);
                metadata.Types.Add(newType);
                _updatesTypes.Add(newType.Title);
            }
            foreach (var attribute in type.Attributes)
            {
                if (attribute.Type == MAttrType.Inherited)
                {
                    var id = InheritedAttributeConfiguration.Deserialize(attribute.Configuration).TypeId;
                    if (_inheritedTypes.TryGetValue(id, out var links))
                    {
                        links.Add(oldTypeId);
                    }
                    else
                    {
                        _inheritedTypes.Add(id, new List<int> { oldTypeId });
                    }
                }
            }
        }

        /// <summary>
        /// Gives user types consecutive sort values in their current order while system types keep
        /// theirs and user types skip over those slots. Example: user A at 0, system S at 1, user B
        /// at 5 gives A 0, skips S, then B tries 1, finds S there and takes 2.
        /// </summary>
        private static void ReindexSortOrder(IReadOnlyCollection<MType> types)
        {
            var lastSortOrder = -1;
            foreach (var type in types.OrderBy(x => x.Sort).ToList())
            {
                if (type.Kind == TypeKind.System)
                {
                    continue;
                }

                var sort = lastSortOrder + 1;

                while (types.FirstOrDefault(x =>x.Sort == sort)?.Kind == TypeKind.System)
                {
                    sort++;
                }

                type.Sort = sort;
                lastSortOrder = sort;
            }
        }

        private static void SaveLinksToDictionary(IDictionary<string, IList<string>> dictionary, IEnumerable<MType> types)
        {
            var typesList = types.ToList();

            foreach (var type in typesList)
            {
                var children = new List<string>();
                // Child ids with no matching type in the same list are dropped.
                foreach (var childId in type.Children)
                {
                    var child = typesList.FirstOrDefault(t => t.Id == childId);
                    if (child != null)
                    {
                        children.Add(child.Name);
                    }
                }
                MergeChildren(dictionary, type, children);
            }
        }

        private static void MergeChildren(IDictionary<string, IList<string>> dictionary, MType type, List<string> children)
        {
            if (dictionary.TryGetValue(type.Name, out var links))
            {
                foreach (var item in children.Where(item => !links.Contains(item)))
                {
                    links.Add(item);
                }
            }
            else
            {
                dictionary.Add(type.Name, children);
            }
        }

        private static void RestoreLinksFromDictionary(IDictionary<string, IList<string>> dictionary, IEnumerable<MType> types)
        {
            var typesList = types.ToList();
            foreach (var type in typesList)
            {
                // Types with no saved entry keep their children as they are.
                if (!dictionary.TryGetValue(type.Name, out var pair))
                {
                    continue;
                }
                type.Children.Clear();
                foreach (var item in pair)
                {
                    // Names are compared with case, and a child resolves only to a type that is
                    // not deleted.
                    var child = typesList.FirstOrDefault(t => t.Name.Equals(item) && !t.IsDeleted);
                    if (child != null)
                    {
                        type.Children.Add(child.Id);
                    }
                }
            }
        }

        /// <summary>
        /// The imported type wins: the result is its clone with the current id and name. Current
        /// attributes missing from the import are appended, and matching imported attributes are
        /// cloned under the current attribute's name spelling.
        /// </summary>
        private MType MergeType(MType currentType, MType newType)
        {
            var mergedType = newType.Clone();
            mergedType.Id = currentType.Id;
            mergedType.Name = currentType.Name;
            foreach (var currentAttribute in currentType.Attributes)
            {
                var attr = mergedType.Attributes.FirstOrDefault(ct => ct.Name.Equals(currentAttribute.Name, StringComparison.OrdinalIgnoreCase));
                if (attr == null)
                {
                    mergedType.Attributes.Add(currentAttribute);
                }
                else
                {
                    var currentAttr = attr.Clone();
                    currentAttr.Name = currentAttribute.Name;
                    mergedType.Attributes.Remove(attr);
                    mergedType.Attributes.Add(currentAttr);
                }
            }

            // Every attribute of the merged type registers its counters, whether it came from
            // the import, the current type, or both.
            foreach (var mergedAttr in mergedType.Attributes)
            {
                RegisterNumerator(mergedAttr);
            }

            MergeEditableForPositionsSource(mergedType.Attributes);

            ReindexSortOrder(mergedType.Attributes);

            return mergedType;
        }

        /// <summary>
        /// Renumbers from zero by the existing order; for example 2, 5, 9 become 0, 1, 2, and ties
        /// keep their list order.
        /// </summary>
        private static void ReindexSortOrder(IEnumerable<MAttribute> attrs)
        {
            var sortedAttrs = attrs.OrderBy(a => a.DisplaySortOrder);
            var nextSort = 0;
            // в атрибутах могут быть дырки, т.к. старые могут быть удалены и не попасть в выборку
            foreach (var attr in sortedAttrs)
            {
                attr.DisplaySortOrder = nextSort;
                nextSort++;
            }
        }

        /// <summary>
        /// Keeps only entries equal to "&amp;" followed by the name of an OrgUnit attribute in the
        /// same list, and a null or empty source becomes an empty array. Example: with an OrgUnit
        /// attribute Dept, the entries "&amp;Dept" and "&amp;Other" reduce to "&amp;Dept".
        /// </summary>
        private static void MergeEditableForPositionsSource(List<MAttribute> attrs)
        {
            foreach (var attr in attrs)
            {
                var source = attr.EditableForPositionsSource;
                if (source != null && (source.Any()))
                {
                    var orgUnitAttrsLocalRolesNames = attrs.Where(attr => attr.Type == MAttrType.OrgUnit).Select(y => "&" + y.Name);
                    attr.EditableForPositionsSource = source.Where(x => orgUnitAttrsLocalRolesNames.Contains(x)).ToArray();
                }
                else
                {
                    attr.EditableForPositionsSource = Array.Empty<string>();
                }
            }
        }

        /// <summary>
        /// Adds one DCounter for each counter description in a Numerator attribute's configuration;
        /// other attributes and empty configurations add nothing, and repeated counter names are
        /// not merged into one.
        /// </summary>
        private void RegisterNumerator(INAttribute resultAttr)
        {
            if (resultAttr != null && resultAttr.Type == MAttrType.Numerator)
            {
                if (string.IsNullOrEmpty(resultAttr.Configuration))
                {
                    return;
                }
                var list = NumeratorDeclarationListSerializer.Deserialize(resultAttr.Configuration);
                foreach (var description in list.Descriptions)
                {
                    var dcounter = new DCounter(description.CounterName)
                    {
                        ResetPeriod = (CounterResetPeriod)description.ResetPeriod,
                        Name = description.CounterName
                    };
                    _counters.Add(dcounter);
                }
            }
        }
    }
}
