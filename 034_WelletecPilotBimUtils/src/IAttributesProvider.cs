/*
 * Declares a source of attributes as a read-only string-to-string map.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public interface IAttributesProvider
    {
        IReadOnlyDictionary<string, string> GetAttributes();
    }
}
