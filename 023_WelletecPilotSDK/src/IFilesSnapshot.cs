/*
 * One file set with its creation time, creator id and reason; IDataObject keeps the actual set and
 * the previous ones.
 */
using System;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.SDK
{
    public interface IFilesSnapshot
    {
        DateTime Created { get; }
        int CreatorId { get; }
        string Reason { get; }
        ReadOnlyCollection<IFile> Files { get; }
    }
}
