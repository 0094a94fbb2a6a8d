/*
 * Converts user-state attributes from a configuration that lists state names into references to
 * state machines. It adds "none" and "revoked" states to the metadata and builds one linear
 * machine per distinct configuration string. Each such attribute's Configuration is then rewritten
 * to that machine's id. The metadata is saved under a new version, after which the shared
 * S20190524.UpdateAsync in Core migrates object data using that metadata and ObjectUpdaterOld.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.Obsolete;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20190524 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190524;
        /// <summary>
        /// Maps an original configuration string to the id of the machine built for it, so
        /// attributes with the same configuration share one machine across all types. Its count
        /// also numbers the machine titles.
        /// </summary>
        private readonly Dictionary<string, Guid> _createdMachines = new Dictionary<string, Guid>();

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metaSelector = new MetadataSelector(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var metaUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metaSelector.SelectAsync();
                var emptyState = new MUserState { Name = "none", Id = SystemStates.NONE_STATE_ID, Title = "<none>" };
                var revokedState = new MUserState { Name = "revoked", Id = SystemStates.TASK_REVOKED_STATE_ID, Icon = IconLoader.LoadIcon("revoked.svg"), Title = "Revoked" };
                // Both states are added before the loop, so a configuration that lists "none" or
                // "revoked" by name resolves to these states.
                metadata.UserStates.Add(emptyState);
                metadata.UserStates.Add(revokedState);
                foreach (var type in metadata.Types)
                {
                    foreach (var attribute in type.Attributes)
                    {
                        if (attribute.Type == MAttrType.UserState)
                        {
                            // The first attribute seen with a given configuration shapes the
                            // shared machine, including whether "none" leads it for a
                            // non-obligatory attribute.
                            if (!_createdMachines.ContainsKey(attribute.Configuration))
                            {
                                var states = new List<MUserState>();
                                if (!attribute.Obligatory)
                                    states.Add(emptyState);
                                var config = UserStatesConfigurationSerializer.Deserialize(attribute.Configuration);
                                foreach (var stateName in config.UserStates)
                                {
                                    // Names match ignoring case, and the first matching state is
                                    // used. Names with no matching state are silently dropped.
                                    var userState = metadata.UserStates.FirstOrDefault(x => x.Name.Equals(stateName, StringComparison.OrdinalIgnoreCase));
                                    if (userState != null)
                                        states.Add(userState);
                                }
                                var machine = CreateStateMachine(states);
                                _createdMachines.Add(attribute.Configuration, machine.Id);
                                metadata.StateMachines.Add(machine);
                            }
                            
                            // This runs for every user-state attribute, new or cached, so each old
                            // configuration text is replaced by the machine's Guid string.
                            attribute.Configuration = _createdMachines[attribute.Configuration].ToString();
                        }
                    }
                }
                metadata.Version++;
                await metaUpdater.UpdateAsync(metadata);

               // Objects are rewritten only after the updated metadata has been saved.
               using (var objUpdater = new ObjectUpdaterOld(connection))
                using (var selector = new ObjectsAllSelectorLimitOld(connectionPool))
                    await global::Welletec.Pilot.Core.UpdateScripts.S20190524.UpdateAsync(o => objUpdater.UpdateAsync(o), selector, metadata, guidsSelector);
            }
        }

        /// <summary>
        /// Chains the states in list order: each state gets a single transition to the next one,
        /// labelled with the next state's Title, and the last state gets null. Example: [none,
        /// Draft, Done] gives none→Draft, Draft→Done and Done→null. An empty list yields a machine
        /// with no transitions.
        /// </summary>
        private MUserStateMachine CreateStateMachine(List<MUserState> states)
        {
            // This runs before the new id is added to _createdMachines, so the first machine is
            // titled "Group 1" and the second "Group 2".
            var machine = new MUserStateMachine
            {
                Id = Guid.NewGuid(),
                Title = $"Group {_createdMachines.Count + 1}"
            };
            for (int i = 0; i < states.Count; i++)
            {
                var state = states[i];
                if (i + 1 < states.Count)
                {
                    var transition = new MTransition {StateTo = states[i + 1].Id, DisplayName = states[i + 1].Title};
                    machine.StateTransitions.Add(state.Id, new[] {transition});
                }
                else
                {
                    machine.StateTransitions.Add(state.Id, null);
                }
            }
            return machine;
        }
    }
}
