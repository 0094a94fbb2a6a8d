// Stand-in for Xbim.Common's IItemSet<T> (Xbim.Essentials): the list type of an entity's
// aggregate attributes (a face's bounds, a polyline's points, ...).
using System.Collections.Generic;

namespace Xbim.Common
{
    public interface IItemSet<T> : IList<T>
    {
    }
}
