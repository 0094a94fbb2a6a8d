/*
 * Node of the organisational tree identified by int ids: ParentId and Children link units, Kind
 * tells unit sorts apart, and Person, VicePersons, PermanentVicePersons and GroupPersons hold the
 * person ids attached to it.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INOrganisationUnit : IProvideDto<DOrganisationUnit>, IClonableTo<DOrganisationUnit>
    {
        int Id { get; }

        string Title { get; }

        OrgUnitKind Kind { get; }

        bool IsDeleted { get; }

        bool IsBoss { get; }

        bool IsCanceled { get; }

        int ParentId { get; }

        IReadOnlyList<int> Children { get; }

        long LastChange { get; }

        int Person { get; }

        IReadOnlyList<int> VicePersons { get; }

        IReadOnlyList<int> PermanentVicePersons { get; }

        IReadOnlyList<int> GroupPersons { get; }
    }
}
