/*
 * A report entry with Guid, name, IType and a set of source type names.
 */
using System;

namespace Welletec.Pilot.SDK.Data
{
    public interface IReportItem
    {
        Guid Id { get; }
        string Name { get; }
        IType Type { get; }
        HashSet<string> SourceTypesNames { get; }
    }
}
