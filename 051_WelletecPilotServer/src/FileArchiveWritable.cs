using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Local folder volume with a writable flag. Status starts Valid and becomes WriteAccessForbidden
    /// when a marker check fails (the check changes it only on failure).
    /// </summary>
    class FileArchiveWritable : FileArchive, IWritableFileArchive
    {
        public FileArchiveWritable(string folder, Guid id, bool checkMd5 = true) : base(folder, id, checkMd5)
        {
            Status = Verification.Valid;
        }

        public bool IsWritable { get; set; }

        public Verification Status { get; set; }
    }
}
