/*
 * Files captured together with a creation time, creator and reason; Clone yields a DFilesSnapshot,
 * and AssignTo writes into an existing one.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface INFilesSnapshot : IClonableTo<DFilesSnapshot>
    {
        DateTime Created { get; }
        int CreatorId { get; }
        string Reason { get; }
        IReadOnlyList<INFile> Files { get; }

        void AssignTo(DFilesSnapshot snapshot);
    }
}
