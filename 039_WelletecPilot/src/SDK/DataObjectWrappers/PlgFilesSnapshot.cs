/*
 * Copies one snapshot of an object's files together with its creation time, creator and reason.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgFilesSnapshot : IFilesSnapshot
    {
        public PlgFilesSnapshot(IFilesSnapshot snapshot)
        {
            if (snapshot == null)
                return;

            Created = snapshot.Created;
            CreatorId = snapshot.CreatorId;
            Reason = snapshot.Reason;
            // Each file is rebuilt through PlgFile into a new list, so the snapshot's file entries
            // are also detached copies; a null Files collection throws.
            Files = new ReadOnlyCollection<IFile>(snapshot.Files.Select(f => new PlgFile(f)).ToList<IFile>());
        }

        public DateTime Created { get; }
        public int CreatorId { get; }
        public string Reason { get; }
        public ReadOnlyCollection<IFile> Files { get; }
    }
}
