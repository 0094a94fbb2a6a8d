/*
 * Contract for a cache of storage data: read-only properties return cached values, the
 * On...Changed methods report new data so stale values can be dropped, and two SetListener
 * overloads attach change listeners.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface ICacheStorage : IDisposable
    {
        INMetadata Metadata { get; }
        IReadOnlyDictionary<int, INPerson> People { get; }
        IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits { get; }
        INChangeset LastChangeset { get; }

        void OnMetadataChanged(INMetadata metadata);
        void OnPeopleChanged(IEnumerable<INPerson> people);
        void OnOrganisationUnitsChanged(IEnumerable<INOrganisationUnit> orgUnits);
        void OnLastChangesetChanged(INChangeset changeset);

        void SetListener(IMetadataChangedListener listener);
        void SetListener(IPeopleChangedListener listener);
    }
}
