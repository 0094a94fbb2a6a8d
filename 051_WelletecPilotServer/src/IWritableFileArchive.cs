/*
 * Adds a settable IsWritable flag and a Verification Status to a disposable IFileArchiveAsync. The
 * factory builds such archives either from a Core.IFileArchiveParameter or from a
 * FileArchiveRecord plus a Guid id.
 */
using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.Server
{
  public interface IWritableFileArchive : IFileArchiveAsync, IDisposable
  {
    bool IsWritable { get; set ; }
    
    Verification Status { get; set; }
  }

  public interface IWritableFileArchiveFactory
  {
    IWritableFileArchive CreateFromParameter(Core.IFileArchiveParameter parameter);

    IWritableFileArchive CreateFromRecord(FileArchiveRecord record, Guid id);
  }
}
