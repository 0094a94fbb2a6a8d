/*
 * Recomputes the org-unit memberships of people touched by a change to a person or an org unit.
 * The public entry points gather the affected people as DPerson clones keyed by id.
 * InvalidateOrgUnitsAsync then clears their Positions, Groups, BossOf and AllOrgUnits and rebuilds
 * them by walking every non-deleted unit, and the clones are returned. People and units come from
 * the two delegates, which are invoked afresh on each use rather than cached. Paths are found by
 * climbing ParentId links from a unit up to the root unit with id 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
	public class OrgUnitProvider
	{
		/// <summary>
		/// Invoked on each use, so every method sees what the source returns at that moment;
		/// GetPeopleToUpdateAsync invokes it once per matching position.
		/// </summary>
		private readonly System.Func<Task<IReadOnlyDictionary<int, INPerson>>> _getPeopleAsync;
		private readonly System.Func<Task<IReadOnlyDictionary<int, INOrganisationUnit>>> _getAllOrgUnits;

		public OrgUnitProvider(System.Func<Task<IReadOnlyDictionary<int, INPerson>>> getPeopleAsync, System.Func<Task<IReadOnlyDictionary<int, INOrganisationUnit>>> getAllOrgUnits)
		{
			_getPeopleAsync = getPeopleAsync;
			_getAllOrgUnits = getAllOrgUnits;
		}

		/// <summary>
		/// Over people and org units already at hand (the client's older task list, 038 Tasks/).
		/// </summary>
		public OrgUnitProvider(System.Func<IReadOnlyDictionary<int, INPerson>> getPeople, System.Func<IReadOnlyDictionary<int, INOrganisationUnit>> getAllOrgUnits)
			: this(() => Task.FromResult(getPeople()), () => Task.FromResult(getAllOrgUnits()))
		{
		}

		/// <summary>
		/// Returns clones of the given person and of everyone who shares a position with them as
		/// holder, vice or permanent vice, with memberships rebuilt; the given person's own clone
		/// comes from the argument, so a changed inactive flag decides who now fills those
		/// positions.
		/// </summary>
		public async Task<List<DPerson>> GetDependentPersonInactiveChangesAsync(INPerson person)
		{
			var peopleToUpdate = await GetPeopleToUpdateAsync(person);

			var allPeople = await _getPeopleAsync();

			await InvalidateOrgUnitsAsync(peopleToUpdate, allPeople);

			return peopleToUpdate.Values.ToList();
		}

		/// <summary>
		/// Collects clones of everyone linked to orgUnit: its holder, people whose Positions (or
		/// AllOrgUnits when affectsHierarchy is true) contain it, its group members and bosses, and
		/// the ids the unit lists; duplicates collapse by id, and ids missing from the people
		/// source are skipped.
		/// </summary>
		public async Task<List<DPerson>> GetDependentOrgUnitChangesAsync(INOrganisationUnit orgUnit, bool affectsHierarchy)
		{
			var peopleToUpdate = new Dictionary<int, DPerson>();

			var people = await _getPeopleAsync();

			if (people.TryGetValue(orgUnit.Person, out var mainPerson))
			{
				peopleToUpdate[mainPerson.Id] = mainPerson.Clone();
			}

			var peopleOnPosition = people.Where(p => affectsHierarchy ? p.Value.AllOrgUnits.Contains(orgUnit.Id) : p.Value.Positions.Contains(orgUnit.Id));
			foreach (var person in peopleOnPosition)
			{
				peopleToUpdate[person.Key] = person.Value.Clone();
			}

			var peopleOnGroup = people.Where(p => p.Value.Groups.Contains(orgUnit.Id));
			foreach (var person in peopleOnGroup)
			{
				peopleToUpdate[person.Key] = person.Value.Clone();
			}

			var peopleBoss = people.Where(p => p.Value.BossOf.Contains(orgUnit.Id));
			foreach (var person in peopleBoss)
			{
				peopleToUpdate[person.Key] = person.Value.Clone();
			}

			foreach (var vicePersonId in orgUnit.VicePersons)
			{
				if (people.TryGetValue(vicePersonId, out var vicePerson))
				{
					peopleToUpdate[vicePersonId] = vicePerson.Clone();
				}
			}

			foreach (var permanentVicePersonId in orgUnit.PermanentVicePersons)
			{
				if (people.TryGetValue(permanentVicePersonId, out var permanentVicePerson))
				{
					peopleToUpdate[permanentVicePersonId] = permanentVicePerson.Clone();
				}
			}

			foreach (var groupPersonId in orgUnit.GroupPersons)
			{
				if (people.TryGetValue(groupPersonId, out var groupPerson))
				{
					peopleToUpdate[groupPersonId] = groupPerson.Clone();
				}
			}

			await InvalidateOrgUnitsAsync(peopleToUpdate, people);

			return peopleToUpdate.Values.ToList();
		}

		/// <summary>
		/// Returns the holder, even if inactive, followed by the active vice if there is one; the
		/// holder is left out when its id is not found.
		/// </summary>
		public async Task<List<INPerson>> GetCurrentPersonsInPositionAsync(INOrganisationUnit position)
		{
			var result = new List<INPerson>();

			var allPeople = await _getPeopleAsync();

			if (allPeople.TryGetValue(position.Person, out var mainPerson))
			{
				result.Add(mainPerson);
			}

			var activeVice = await GetActiveViceAsync(position);
			if (activeVice != null)
			{
				result.Add(activeVice);
			}

			return result;
		}

		/// <summary>
		/// The synchronous form of GetCurrentPersonsInPositionAsync, for a provider made over data at hand.
		/// </summary>
		public List<INPerson> GetCurrentPersonsInPosition(INOrganisationUnit position)
		{
			// With delegate-backed async sources this blocks the calling thread until loading
			// completes.
			return GetCurrentPersonsInPositionAsync(position).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Returns null while the holder exists and is active; otherwise, including when the holder
		/// id is unknown, returns the first active vice in VicePersons order, or null if none is
		/// active.
		/// </summary>
		public async Task<INPerson> GetActiveViceAsync(INOrganisationUnit position)
		{
			var people = await _getPeopleAsync();

			people.TryGetValue(position.Person, out var mainPerson);

			if (mainPerson != null && !mainPerson.IsInactive) return null;

			foreach (var vicePersonId in position.VicePersons)
			{
				if (people.TryGetValue(vicePersonId, out var vicePerson))
				{
					if (!vicePerson.IsInactive)
						return vicePerson;
				}
			}

			return null;
		}

		/// <summary>
		/// Only Position units where the person is holder, vice or permanent vice count, and each
		/// person on those positions is cloned once, keeping the first clone per id. For example,
		/// if person 7 is a vice on position 20 held by 3, the result holds clones of 3 and 7 plus
		/// any other vices of 20.
		/// </summary>
		private async Task<Dictionary<int, DPerson>> GetPeopleToUpdateAsync(INPerson person)
		{
			var allPositions = (await _getAllOrgUnits()).Values;

			var personPositions = allPositions.Where(p => p.Person == person.Id);
			var vicePositions = allPositions.Where(p => p.VicePersons.Contains(person.Id));
			var permanentVicePositions = allPositions.Where(p => p.PermanentVicePersons.Contains(person.Id));

			var dOrganisationUnits = personPositions.Union(vicePositions).Union(permanentVicePositions);
			var result = new Dictionary<int, DPerson>();
			foreach (var position in dOrganisationUnits)
			{
				if (position.Kind != OrgUnitKind.Position)
					continue;

				var peopleIds = new HashSet<int>();
				peopleIds.Add(position.Person);
				peopleIds.UnionWith(position.VicePersons);
				peopleIds.UnionWith(position.PermanentVicePersons);

				var allPeople = await _getPeopleAsync();

				var people = allPeople.Where(pair => peopleIds.Contains(pair.Key));

				foreach (var personPair in people)
				{
					if (!result.TryGetValue(personPair.Key, out var n))
						result.Add(personPair.Key, personPair.Value.Clone());
				}
			}

			// Replaces any clone loaded from the source with one of the passed person, so their
			// new state drives the rebuild, and includes them even when they hold no positions.
			result[person.Id] = person.Clone();
			
			return result;
		}

		private async Task InvalidateOrgUnitsAsync(Dictionary<int, DPerson> changedPeople, IReadOnlyDictionary<int, INPerson> allPeople)
		{
			var allOrgUnits = await _getAllOrgUnits();

			// Clearing first makes the rebuild start from nothing, so memberships from removed or
			// deleted units do not linger.
			foreach (var person in changedPeople.Values)
			{
				person.Positions.Clear();
				person.Groups.Clear();
				person.BossOf.Clear();
				person.AllOrgUnits.Clear();
			}

			foreach (var orgUnit in allOrgUnits.Values)
			{
				if (orgUnit.IsDeleted)
					continue;
				switch (orgUnit.Kind)
				{
					case OrgUnitKind.Position:
						InvalidatePositions(changedPeople, orgUnit, allPeople, allOrgUnits);
						break;
					case OrgUnitKind.Group:
						InvalidateGroups(changedPeople, allOrgUnits, orgUnit);
						break;
					// Departments add no membership directly; they appear only through paths
					// climbed from positions and groups.
					case OrgUnitKind.Department:
						break;
					default:
						// Any other kind aborts the whole rebuild.
						throw new System.NotSupportedException();
				}
			}
		}

		/// <summary>
		/// The holder always gets the position, placed first in Positions, and each changed
		/// permanent vice gets it too; only when the holder is missing or inactive does it pass to
		/// the first active vice.
		/// </summary>
		private static void InvalidatePositions(Dictionary<int, DPerson> changedPeople, INOrganisationUnit position, IReadOnlyDictionary<int, INPerson> allPeople, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
		{
			DPerson main = null;

			if (changedPeople.TryGetValue(position.Person, out main))
			{
				main.Positions.Insert(0, position.Id);
				OnPositionAdded(main, position, orgUnits);
			}

			// An unchanged holder is read from allPeople only for its inactive flag; this copy is
			// never stored.
			if (main == null && allPeople.TryGetValue(position.Person, out var person))
				main = person.Clone();

			foreach (var pPersonId in position.PermanentVicePersons)
			{
				if (changedPeople.TryGetValue(pPersonId, out var personToUpdate))
				{
					personToUpdate.Positions.Add(position.Id);
					OnPositionAdded(personToUpdate, position, orgUnits);
				}
			}

			if (main != null && !main.IsInactive) return;

			// Vices are tried in order and the first active one wins; if that one is not among the
			// changed people the loop stops without updating anyone, so a later vice never takes
			// the position.
			foreach (var vicePersonId in position.VicePersons)
			{
				if (changedPeople.TryGetValue(vicePersonId, out var vPerson))
				{
					if (!vPerson.IsInactive)
					{
						vPerson.Positions.Add(position.Id);
						OnPositionAdded(vPerson, position, orgUnits);
						break;
					}
				}
				else if (allPeople.TryGetValue(vicePersonId, out var p))
				{
					if (!p.IsInactive)
						break;
				}
			}
		}

		/// <summary>
		/// Adds the group and all its ancestors up to the root to Groups and AllOrgUnits of each
		/// changed member; a group not connected to the root adds nothing.
		/// </summary>
		private static void InvalidateGroups(IReadOnlyDictionary<int, DPerson> changedPeople, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits, INOrganisationUnit group)
		{
			foreach (var personId in group.GroupPersons)
			{
				if (!changedPeople.TryGetValue(personId, out var person))
					continue;

				var path = FindPathToPosition(group.Id, orgUnits);

				foreach (var destination in path)
				{
					person.Groups.Add(destination);
					person.AllOrgUnits.Add(destination);
				}
			}
		}

		/// <summary>
		/// For a boss position, the unit whose Children lists it is added to BossOf; the position
		/// and its ancestors are merged into AllOrgUnits in every case.
		/// </summary>
		internal static void OnPositionAdded(DPerson person, INOrganisationUnit position, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
		{
			if (position.IsBoss)
			{
				var parent = orgUnits.Values.FirstOrDefault(x => x.Children.Contains(position.Id));
				if (parent != null)
					person.BossOf.Add(parent.Id);
			}

			person.AllOrgUnits.UnionWith(FindPathToPosition(position.Id, orgUnits));
		}

		/// <summary>
		/// Returns ids from positionId up to the root unit with id 0, target first; empty when
		/// there is no unit 0 or the chain reaches ParentId -1 first. FindPath throws if positionId
		/// is missing from orgUnits.
		/// </summary>
		public static IEnumerable<int> FindPathToPosition(int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
		{
			var path = new List<int>();

			if (orgUnits.TryGetValue(0, out var root) && FindPath(root, positionId, orgUnits, path))
			{
				return path;
			}

			return Enumerable.Empty<int>();
		}

		/// <summary>
		/// Climbs ParentId links from positionId toward start and, on reaching it, appends the
		/// visited ids to path. With units 9→5→0, FindPath(unit 0, 9) appends [9, 5, 0] and returns
		/// true; a repeated id or an unknown id throws, and reaching -1 returns false with path
		/// untouched.
		/// </summary>
		public static bool FindPath(INOrganisationUnit start, int positionId, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits, List<int> path)
		{
			if (!orgUnits.ContainsKey(start.Id)) throw new System.Exception($"'orgUnits' Dictionary doesn't contains info about initial unit 'start' with id = {start.Id}");
			if (!orgUnits.ContainsKey(positionId)) throw new System.Exception($"'orgUnits' Dictionary doesn't contains info about target unit 'positionId' = {positionId}");

			var loopDetection = new List<int>();
			var current = positionId;

			do
			{
				if (loopDetection.Contains(current)) throw new System.Exception($"Path recursion detected from start.Id = {start.Id} to 'positionId' = {positionId}");
				loopDetection.Add(current);

				if (current == start.Id)
				{
					path.AddRange(loopDetection);
					return true;
				}

				if (orgUnits.TryGetValue(current, out var unit))
					current = unit.ParentId;
				else throw new System.Exception($"'orgUnits' Dictionary doesn't contains info about unit with id = {current}");
			} while (current != -1);

			return false;
		}
	}
}
