/*
 * One saved set of files with creation time, creator, reason and deleted flag, offering Clone for
 * a new DFilesSnapshot and AssignTo for an existing one.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INFilesSnapshot : IClonableTo<DFilesSnapshot>, IProvideDto<DFilesSnapshot>
    {
        DateTime Created { get; }

        int CreatorId { get; }

        string Reason { get; }

        IReadOnlyList<INFile> Files { get; }

        bool IsDeleted { get; }

        void AssignTo(DFilesSnapshot snapshot);
    }
}
