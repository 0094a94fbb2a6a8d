/*
 * Settable folder, id and writable flag describing one file archive.
 */
using System;

namespace Welletec.Pilot.Server.Core
{
    public interface IFileArchiveParameter
    {
        string Folder { get; set; }
        Guid Id { get; set; }
        bool IsWritable { get; set; }
    }
}
