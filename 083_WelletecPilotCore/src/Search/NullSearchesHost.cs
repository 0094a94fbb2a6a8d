using Welletec.Pilot.DataClasses;
namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Searches host that ignores all registration and change notifications.
    /// </summary>
    public class NullSearchesHost : ISearchesHost
    {
        public void AddSearch(DSearchDefinition searchDefinition, DPerson person, ISearchResponseChannel responseChannel)
        {
        }

        public void RemoveSearch(System.Guid searchDefinitionId)
        {
        }

        public void OnChange(DChange change)
        {
        }

        public void Dispose()
        {
        }
    }
}
