/*
 * Read-only string-to-string settings map backed by DSettingsCollection.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INSettingsCollection : IProvideDto<DSettingsCollection>
    {
        IReadOnlyDictionary<string, string> Values { get; }
    }
}
