/*
 * Type filter that tests a single type id and lists the visible type ids.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public interface ITypeFilter
    {
        bool Matches(int typeId);
        IEnumerable<int> GetAllVisibleTypes();
    }
}
