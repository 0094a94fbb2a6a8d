/*
 * Adds to the local folder archive a mutable writable flag and a verification status, which starts
 * as valid.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class FileArchiveWritable:FileArchive, IWritableFileArchive
    {
        public FileArchiveWritable(string folder, Guid id, bool checkMd5 = true) 
            : base (folder, id, checkMd5)
        {
            Status = Verification.Valid;
        }
        public bool IsWritable { get; set; }
        public Verification Status { get; set; }
    }
}
