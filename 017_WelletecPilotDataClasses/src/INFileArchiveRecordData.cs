/*
 * Archive record: id, name, creation date and whether it is writable, backed by
 * DFileArchiveRecordData.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INFileArchiveRecordData : IProvideDto<DFileArchiveRecordData>
    {
        Guid Id { get; }

        string Name { get; }

        DateTime CreationDate { get; }

        bool IsWritable { get; }
    }
}
