/*
 * Declares a callback type that takes limit and offset integers and returns INObject items.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    public delegate IEnumerable<INObject> LoadObjectsLimitDelegate(int limit, int offset);
}
