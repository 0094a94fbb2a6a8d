/*
 * Extension helpers over IObjectsRepository that read type metadata and user-state machines for
 * issue and remark types. Issue and remark state lookups both parse a user-state attribute's
 * configuration to get a state-machine id. They then resolve the machine from GetUserStateMachines
 * and expand it through GetStatesOfStateMachine. Remark types are the children of the
 * "bim_modelRemarksFolder" type and are exposed keyed by integer id or by name.
 */
using Welletec.Pilot.SDK;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimUtils;
using System.Collections.Concurrent;
using SystemStates = Welletec.Pilot.DataClasses.SystemStates;

namespace Welletec.Pilot.BimViewer.Tools
{
    public static class RepositoryExtensions
    {
        public static IEnumerable<IUserState> GetIssuesStates(this IObjectsRepository repository, string journalTypeName)
        {
            var type = repository.GetType(journalTypeName);

            // Expects the journal type to carry an attribute named "issueStates" whose
            // configuration holds the state-machine id.
            var stateAttr = type.Attributes.FirstOrDefault(x => x.Name == "issueStates");

            var config = stateAttr.ParsedConfiguration();

            // If no machine matches the configured id, null is passed on and
            // GetStatesOfStateMachine returns an empty list.
            var stateMachine = repository.GetUserStateMachines().FirstOrDefault(x => x.Id == config.UserStateConfiguration.StateMachineId);
            
            return repository.GetStatesOfStateMachine(stateMachine);
        }

        public static IEnumerable<IUserState> GetRemarksStates(this IObjectsRepository repository, bool includingDeletedTypes)
        {
            // Keyed by state id, so a state machine shared by several remark types contributes its
            // states only once.
            var resultStatesById = new Dictionary<Guid, IUserState>();
            var folder = repository.GetType("bim_modelRemarksFolder");
            foreach (var rootChildId in folder.Children)
            {
                var rootChildType = repository.GetType(rootChildId);
                // Deleted remark types count only when includingDeletedTypes is true, and service
                // types are always skipped.
                if (rootChildType.IsDeleted && !includingDeletedTypes)
                    continue;
                if (rootChildType.IsService)
                    continue;
                foreach (var attr in rootChildType.Attributes)
                {
                    Guid stateMachineId;

                    // Only UserState attributes name a state machine, so attributes of other types
                    // are ignored.
                    if (attr.Type == AttributeType.UserState)
                    {
                        var config = attr.ParsedConfiguration();
                        stateMachineId = config.UserStateConfiguration.StateMachineId;

                        var stateMachine = repository.GetUserStateMachines().FirstOrDefault(x => x.Id == stateMachineId);
                      
                        var currentStates = repository.GetStatesOfStateMachine(stateMachine);
                        foreach (var userState in currentStates)
                        {
                            // The first occurrence of a state id wins, and later duplicates are
                            // skipped.
                            if(!resultStatesById.ContainsKey(userState.Id))
                                resultStatesById.Add(userState.Id, userState);
                        }
                    }
                }
            }

            return resultStatesById.Values.ToList();
        }

        public static IReadOnlyDictionary<int, IType> GetRemarksTypes(this IObjectsRepository repository)
        {
            var folder = repository.GetType("bim_modelRemarksFolder");
            // An absent or deleted folder gives an empty read-only dictionary instead of null.
            // ToDictionary throws if two children resolve to the same Id.
            if (folder != null && !folder.IsDeleted)
                return new ReadOnlyDictionary<int, IType>(
                    folder.Children
                        .Select(x => repository.GetType(x))
                        .ToDictionary(x => x.Id, x => x)
                    );

            return new ReadOnlyDictionary<int, IType>(new Dictionary<int, IType>());
        }

        public static IReadOnlyDictionary<string, IType> GetRemarksTypesByName(this IObjectsRepository repository)
        {
            var folder = repository.GetType("bim_modelRemarksFolder");
            // This variant also guards against null Children. Two child types with the same Name
            // make ToDictionary throw.
            if (folder != null && !folder.IsDeleted && folder.Children != null)
                return new ReadOnlyDictionary<string, IType>(
                    folder.Children
                        .Select(x => repository.GetType(x))
                        .ToDictionary(x => x.Name, x => x)
                );
            
            return new ReadOnlyDictionary<string, IType>(new Dictionary<string, IType>());
        }

        public static IEnumerable<IUserState> GetStatesOfStateMachine(this IObjectsRepository repository, IUserStateMachine stateMachine)
        {
            List<IUserState> currentStates = new List<IUserState>();

            // A null machine yields an empty list.
            if(stateMachine == null)
                return currentStates;

            // Builds an id lookup over all user states on every call.
            var allUserStates = repository.GetUserStates().ToList().
                ToDictionary(k => k.Id, v => v);

            // The result holds the source states of the machine's transitions, in the key order of
            // StateTransitions. A source id that is missing from the lookup makes the indexer
            // throw KeyNotFoundException.
            foreach (var sourceStateId in stateMachine.StateTransitions.Keys)
            {
                IUserState sourceState = allUserStates[sourceStateId];
                currentStates.Add(sourceState);
            }

            return currentStates;
        }

        public static bool IsNone(this IUserState state)
        {
            // A state counts as none only when its id equals the system TASK_NONE_STATE_ID.
            return state.Id == SystemStates.TASK_NONE_STATE_ID;
        }

        public static IEnumerable<IType> GetTypesByNames(this IObjectsRepository repository, IEnumerable<string> names)
        {
            // Null or empty names return an empty array without querying the repository.
            if (names == null || !names.Any())
                return Array.Empty<IType>();

            // Deleted types are excluded, and two non-deleted types that share a name would make
            // ToDictionary throw.
            var typesDictionary = repository.GetTypes().Where(x => !x.IsDeleted).ToDictionary(x => x.Name, y => y);
            // Unknown names are dropped. The output keeps the order of names and repeats duplicate
            // names. Select is deferred, so lookups run when the caller enumerates.
            return names.Where(x => typesDictionary.ContainsKey(x)).Select(x => typesDictionary[x]);
        }
    }
}
