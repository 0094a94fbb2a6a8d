/*
 * Implements ISearchesHost with empty members. Added searches are not stored, RemoveSearch has
 * nothing to remove, and object and people changes are dropped, so no search ever sends results
 * through its response channel.
 */
using Welletec.Pilot.DataClasses;
namespace Welletec.Pilot.Core.Search
{
    public class NullSearchesHost : ISearchesHost
    {
        /// <summary>
        /// The two lookup delegates are never invoked.
        /// </summary>
        public void AddSearch(DSearchDefinition searchDefinition, INPerson person, ISearchResponseChannel responseChannel,
            System.Func<System.Collections.Generic.IReadOnlyDictionary<int, INPerson>> getPeopleByPositions, System.Func<System.Collections.Generic.IReadOnlyDictionary<string, INUserState>> getUserStates)
        {
        }

        public void RemoveSearch(System.Guid searchDefinitionId)
        {
        }

        public void OnChange(System.Collections.Generic.IReadOnlyList<INChange> changes)
        {
        }

        public void OnPeopleChanged(System.Collections.Generic.IReadOnlyList<INPerson> people)
        {
        }

        public void Dispose()
        {
        }
    }
}
