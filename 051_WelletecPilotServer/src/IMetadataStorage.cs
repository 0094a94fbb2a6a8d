/*
 * Keeps the current metadata, the types cache and lookup tables of people, organisation units and
 * user states. Callers push new data in through the On...Changed methods. Listeners can be
 * registered for metadata changes and for people changes. The two getters report the last change
 * ids for people and for org units.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using IMetadataChangedListener = Welletec.Pilot.DataModifier.IMetadataChangedListener;

namespace Welletec.Pilot.Server
{
  public interface IMetadataStorage : IDisposable
  {
    INMetadata Metadata { get; }
    
    IServerTypesCache TypesCache { get; }

    IReadOnlyDictionary<int, INPerson> People { get; }

    IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits { get; }

    IReadOnlyDictionary<int, INPerson> PeopleByPositions { get; }

    /// <summary>
    /// Each login maps to a List, so one login can resolve to several people.
    /// </summary>
    IReadOnlyDictionary<string, List<INPerson>> PeopleByLogin { get; }

    IReadOnlyDictionary<string, INUserState> UserStatesByIds { get; }

    void OnMetadataChanged(INMetadata metadata);

    void OnPeopleChanged(IReadOnlyList<INPerson> changedPeople);

    void OnOrganisationUnitsChanged(IReadOnlyList<INOrganisationUnit> changedOrgUnits);

    void OnLastChangesetChanged(INChangeset changeset);

    void AddMetadataChangedListener(IMetadataChangedListener listener);

    void SetPeopleChangedListener(IPeopleChangedListener listener);

    long GetLastPeopleChangeId();

    long GetLastOrgUnitsChangeId();
  }
}
