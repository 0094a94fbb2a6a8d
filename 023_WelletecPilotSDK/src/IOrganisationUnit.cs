/*
 * Describes one node of the organisation tree. Children holds the int ids of the child units, not
 * the units themselves.
 */
using System.Collections.ObjectModel;

namespace Welletec.Pilot.SDK
{
    public interface IOrganisationUnit
    {
        ReadOnlyCollection<int> Children { get; }
        bool IsPosition { get; }
        bool IsChief { get; }
        bool IsDeleted { get; }
        string Title { get; }
        int Id { get; }
    }
}
