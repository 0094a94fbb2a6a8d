/*
 * A read-only map of string settings keys to string values, also supplied as a DSettingsCollection
 * DTO.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INSettingsCollection : IProvideDto<DSettingsCollection>
    {
        IReadOnlyDictionary<string, string> Values { get; }
    }
}
