/*
 * Exposes changes as a read-only dictionary of INChange keyed by Guid.
 */
using System;
using System.Collections.Generic;

using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public interface IProvideChanges
    {
        IReadOnlyDictionary<Guid, INChange> Changes { get; }
    }
}
