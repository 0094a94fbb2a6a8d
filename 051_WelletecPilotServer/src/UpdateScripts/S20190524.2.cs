/*
 * Converts user-state attributes from a configuration listing state names into references to
 * generated state machines. It adds the none and revoked states to the metadata. It then builds
 * one linear state machine per distinct configuration string, replaces each attribute's
 * configuration with that machine's Guid, and saves the metadata with a bumped version. Finally it
 * runs the shared core object migration with the updated metadata.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration.Obsolete;

namespace Welletec.Pilot.Server.UpdateScripts
{
	/// <summary>
	/// Create user-state machines
	/// </summary>
	internal class S20190524 : DatabaseUpdateScript
	{
		/// <summary>
		/// Maps an original configuration string to the machine built for it. Attributes with
		/// identical text share one machine, and the count of entries numbers the machine titles.
		/// </summary>
		private readonly Dictionary<string, Guid> _createdMachines = new Dictionary<string, Guid>();

		public override int PragmaToVersion => 20190524;

		public override async Task UpdateMainAsync(SQLiteConnection connection)
		{
			var connectionPool = connection.AsConnectionPool();
			using (var metaSelector = new MetadataSelector(connectionPool))
			using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
			using (var metaUpdater = new MetadataUpdater(connection))
			{
				var metadata = await metaSelector.SelectAsync();
				
				var none = new MUserState { Name = "none", Id = SystemStates.NONE_STATE_ID, Title = "<none>" };
				var TaskRevoked = new MUserState { Name = "revoked", Id = SystemStates.TASK_REVOKED_STATE_ID, Icon = IconLoader.LoadIcon("revoked.svg"), Title = "Revoked" };
				
				metadata.UserStates.Add(none);
				metadata.UserStates.Add(TaskRevoked);

				foreach (var type in metadata.Types)
				{
					foreach (var attribute in type.Attributes)
					{
						if (attribute.Type != MAttrType.attrUserState)
							continue;

						// The first attribute seen with a given configuration decides whether none
						// heads the machine. Later attributes with the same text reuse that
						// machine whatever their Obligatory flag.
						if (!_createdMachines.ContainsKey(attribute.Configuration))
						{
							// create new user state machine
							var states = new List<MUserState>();
							if (!attribute.Obligatory)
							{
								states.Add(none);
							}

							var configuration = UserStatesConfigurationSerializer.Deserialize(attribute.Configuration);
							foreach (var stateName in configuration.UserStates)
							{
								// Lookup ignores case, and unknown names are skipped. Because none
								// and revoked were just added, those names resolve to the new
								// states.
								var state = metadata.UserStates.FirstOrDefault(x => x.Name.Equals(stateName, StringComparison.OrdinalIgnoreCase));
								if(state != null)
									states.Add(state);
							}
		
							var stateMachine = CreateStateMachine(states);
							_createdMachines.Add(attribute.Configuration, stateMachine.Id);

							metadata.StateMachines.Add(stateMachine);
						}

						// From here on, Configuration holds the machine Guid as text, not the
						// original list.
						attribute.Configuration = _createdMachines[attribute.Configuration].ToString();
					}
				}

				metadata.Version++;
				await metaUpdater.UpdateAsync(metadata);
				
				using (var objUpdater = new ObjectUpdaterOld(connection))
				using (var selector = new ObjectsAllSelectorLimitOld(connectionPool))
				{
					// The core routine is fully qualified because this class shares its name; it
					// receives the metadata that already contains the new machines.
					await Welletec.Pilot.Core.UpdateScripts.S20190524.UpdateAsync(o => objUpdater.UpdateAsync(o), selector, metadata, guidsSelector);
				}
			}
		}
		
		/// <summary>
		/// Chains the states in list order. For [none, A, B] it builds none to A, A to B, and B
		/// with a null transition list, so the last state is terminal. The title uses the cache
		/// count plus one, so the first machine is Group 1.
		/// </summary>
		private MUserStateMachine CreateStateMachine(List<MUserState> states)
		{
			var machine = new MUserStateMachine
			{
				Id = Guid.NewGuid(),
				Title = $"Group {_createdMachines.Count + 1}",
			};

			for (var i = 0; i < states.Count; i++)
			{
				var state = states[i];
				if (i + 1 < states.Count)
				{
					var transition = new MTransition {StateTo = states[i + 1].Id, DisplayName = states[i + 1].Title};
					machine.StateTransitions.Add(state.Id, new []{transition});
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
