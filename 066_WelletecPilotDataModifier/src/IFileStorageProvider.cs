/*
 * Creates and opens streams by file Guid, and is notified with an object id and file ids on
 * deletion.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    public interface IFileStorageProvider
    {
        Stream Create(Guid fileId);

        Stream Open(Guid id);

        void OnDeleted(Guid objId, IEnumerable<Guid> fileIds);
    }
}
