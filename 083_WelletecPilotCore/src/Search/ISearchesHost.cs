/*
 * Holds searches. Each is added with a person, a response channel and delegates for people by
 * positions and user states, and is removed by definition id; the host receives changes and, as a
 * listener, changed people.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchesHost : IPeopleChangedListener, IDisposable
    {
        void AddSearch(DSearchDefinition searchDefinition,
                       INPerson person,
                       ISearchResponseChannel responseChannel,
                       Func<IReadOnlyDictionary<int, INPerson>> getPeopleByPositions,
                       Func<IReadOnlyDictionary<string, INUserState>> getUserStates);

        void RemoveSearch(Guid searchDefinitionId);

        void OnChange(IReadOnlyList<INChange> changes);
    }
}
