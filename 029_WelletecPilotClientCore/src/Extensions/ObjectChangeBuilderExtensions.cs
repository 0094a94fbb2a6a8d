/*
 * Extension methods on IObjectChangeBuilder that take an IFileStorage and wrap it in
 * FileStorageProvider. The builder's own AddFile and AddLocalFile overloads expect an
 * IFileStorageProvider, so the wrapper adapts the storage to that shape. The replace variants
 * first delete an existing file from the change and then add the document's file, so the change
 * ends up with the new file in place of the old one.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore.Extensions
{
    public static class ObjectChangeBuilderExtensions
    {
        public static INFile AddFile(this IObjectChangeBuilder builder, IDocumentInfo document, IFileStorage fileStorage)
        {
            var fileStorageProvider = new FileStorageProvider(fileStorage);
            return builder.AddFile(document, fileStorageProvider);
        }

        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, string filename, IFileStorage fileStorage)
        {
            // Only the new state's actual file snapshot is searched, and names are compared with
            // exact, case-sensitive equality. If several files share the name, only the first one
            // is deleted.
            var actualFile = builder.Change.New.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name == filename);
            if (actualFile != null)
                builder.DeleteFile(actualFile.Id);

            return builder.AddFile(document, fileStorage);            
        }

        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, Guid fileId, IFileStorage fileStorage)
        {
            // The delete is issued for the given id without first looking the file up in the
            // change.
            builder.DeleteFile(fileId);
            return builder.AddFile(document, fileStorage);            
        }

        public static INFile AddLocalFile(this IObjectChangeBuilder builder, Guid id, string name, DateTime created, DateTime accessed, DateTime modified, IFileStorage fileStorage)
        {
            var fileStorageProvider = new FileStorageProvider(fileStorage);
            return builder.AddLocalFile(id, name, created, accessed, modified, fileStorageProvider);
        }

        public static IObjectChangeBuilder MakeSelfSecret(this IObjectChangeBuilder builder)
        {
            return builder.SetIsSecret(true);
        }
    }

    public class FileStorageProvider : IFileStorageProvider
    {
        private readonly IFileStorage _fileStorage;

        public FileStorageProvider(IFileStorage fileStorage)
        {
            // A null storage is rejected here, so the three wrapper methods call it with no
            // further checks.
            if (fileStorage == null) throw new ArgumentNullException("fileStorage");
            _fileStorage = fileStorage;
        }

        public Stream Create(Guid fileId)
        {
            return _fileStorage.Create(fileId, FileStorageStream.Empty);
        }

        public Stream Open(Guid id)
        {
            return _fileStorage.Open(id);
        }

        public void ClearActualFileId(Guid objId)
        {
            _fileStorage.ClearActualFileId(objId);
        }
    }
}
