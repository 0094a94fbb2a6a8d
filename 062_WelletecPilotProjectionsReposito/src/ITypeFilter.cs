/*
 * Tests an int type id for a match and lists the type names.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ITypeFilter
    {
        bool Matches(int typeId);
        IEnumerable<string> TypeNames { get; }
    }
}
