/*
 * Holds remark kinds as an IList. ITypeConfigurationParser produces it from a type's configuration
 * string.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IRemarksConfiguration
    {
        IList<RemarkKind> Kinds { get; }
    }
}
