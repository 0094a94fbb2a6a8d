/*
 * Exposes a dirty flag, the held change and the ids of deleted files.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using Welletec.Pilot.DataClasses;

    public interface IChangeHost
    {
        bool IsDirty { get; }
        INChange Change { get; }
        IEnumerable<Guid> DeletedFileIds { get; }
    }
}
