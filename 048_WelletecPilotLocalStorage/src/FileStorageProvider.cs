/*
 * Adapts an IFileStorage to IFileStorageProvider. New files are created with no base, opens pass
 * straight through, and deleting an object drops only its current-file link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.LocalStorage
{
    public class FileStorageProvider : IFileStorageProvider
    {
        private readonly IFileStorage _fileStorage;

        public FileStorageProvider(IFileStorage fileStorage)
        {
            _fileStorage = fileStorage ?? throw new ArgumentNullException(nameof(fileStorage));
        }

        public Stream Create(Guid fileId) => _fileStorage.Create(fileId, FileStorageStream.Empty);

        public Stream Open(Guid id) => _fileStorage.Open(id);

        /// <summary>
        /// The given file ids are ignored; only the object's Rels entry is cleared.
        /// </summary>
        public void OnDeleted(Guid objId, IEnumerable<Guid> fileIds) => _fileStorage.ClearActualFileId(objId);
    }
}
