/*
 * Moves file content between the server and local disk. Download streams a server file in chunks
 * into a temp file and reports percent progress on an operation. The upload methods push a local
 * file back, either as a new snapshot of an existing object or as a new project file, and copy the
 * source object's access records onto the change. UploadNewFileVersion picks its target through an
 * IFC_SOURCE relation, then through a sibling with the same title, and falls back to UploadNewFile
 * when neither exists.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Common;
using PilotFilesListener.Operations;
using PilotFilesListener.Settings;

namespace PilotFilesListener
{
    internal class FilesController : IFilesController
    {
        private readonly IFileArchiveApi _fileArchive;
        private readonly ListenerSettings _settings;
        private readonly IBackend _backend;
        private readonly IFileStorageProvider _storageProvider;
        private readonly IModifierFactory _modifierFactory;

        public FilesController(IFileArchiveApi fileArchive, ListenerSettings settings, IBackend backend, IFileStorageProvider storageProvider, IModifierFactory modifierFactory)
        {
            _fileArchive = fileArchive;
            _settings = settings;
            _backend = backend;
            _storageProvider = storageProvider;
            _modifierFactory = modifierFactory;
        }

        public string Download(INFile file, IOperationBuilder operation)
        {
            // The library's SpecialDirectoryProvider is named in full because the
            // PilotFilesListener class of that name has no GetTempPath.
            string tempFolder = Path.Combine(Welletec.Pilot.Common.SpecialDirectoryProvider.GetTempPath(), "Pilot-Bim");
            // The temp name is the file id with the extension of the file's name, so a second
            // download of the same file deletes and replaces the earlier copy.
            string tempPath = Path.Combine(tempFolder, Path.ChangeExtension(file.Id.ToString(), Path.GetExtension(file.Name)));

            if(File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }

            if (!Directory.Exists(tempFolder)) { Directory.CreateDirectory(tempFolder); }

            using (var writer = new BinaryWriter(File.OpenWrite(tempPath)))
            {
                // This is the archive offset of the file's first byte, and each chunk is read at
                // that base plus the bytes already written (file.Size - fileSize). With a size of
                // 2621440 and a ChunkSize of 1048576, the reads are 1048576, 1048576 and 524288
                // bytes at +0, +1048576 and +2097152, and progress reports 40, 80 and 100.
                long position = _fileArchive.GetFilePosition(file.Id);
                long fileSize = file.Size;
                // A zero-size file skips the loop and leaves an empty file, so the progress
                // division never sees zero.
                while (fileSize > 0)
                {
                    int chunkSize = fileSize > _settings.ChunkSize ? _settings.ChunkSize : (int)fileSize;
                    var arrayDownloaded = _fileArchive.GetFileChunk(file.Id, position + file.Size - fileSize, chunkSize);
                    writer.Write(arrayDownloaded);
                    fileSize -= chunkSize;

                    var progress = (int) Math.Round((100.0 * (file.Size - fileSize)) / file.Size);
                    operation.ChangeProgress(ServerOperationStatus.Download, progress);
                }

                writer.Close();
            }

            return tempPath;
        }

        public void UploadNewFileVersion(string filePath, INObject sourceFile, string newName)
        {
            Guid fileId;

            // An empty Id is treated as no IFC_SOURCE relation on the source.
            var sourceRel = sourceFile.Relations.FirstOrDefault(x => x.Name == "IFC_SOURCE");

            if (sourceRel.Id.Equals(Guid.Empty))
            {
                var relFile = sourceFile.ParentId;

                // Searches the source's siblings (the children of its parent) for one whose $Title
                // equals newName, fetching each child from the backend in turn.
                var outFile = _backend.GetObject(relFile)
                    .Children.Select(c => _backend.GetObject(c.ObjectId))
                    .FirstOrDefault(c => c.Attributes.ContainsKey("$Title") &&
                                         c.Attributes["$Title"].StrValue == newName);

                if (outFile is null)
                {
                    UploadNewFile(filePath, sourceFile.ParentId, sourceFile, newName);
                    return;
                }

                fileId = outFile.Id;
            }
            else
            {
                fileId = sourceRel.TargetId;
            }

            var fileGuid = Guid.NewGuid();
            var fileInfo = new DocumentInfo(filePath, filePath);
            _storageProvider.Create(fileGuid);

            var modifier = _modifierFactory.GetModifier(_backend);
            var builder = modifier.EditObject(fileId).CreateSnapshot(sourceFile.ActualFileSnapshot.Reason);

            builder.AddFile(fileInfo, _storageProvider);
            CopyDirectiveAccessRights(sourceFile, builder);
            modifier.Apply();
        }

        public void UploadNewFile(string filePath, Guid parentId, INObject sourceFile, string name)
        {
            var fileGuid = Guid.NewGuid();
            _storageProvider.Create(fileGuid);

            var modifier = _modifierFactory.GetModifier(_backend);
            var builder = modifier.CreateProjectFile(fileGuid, parentId, name);
            builder.SetAttribute("pilot_bim_file_auto_processing", (DValue)1L);

            var fileInfo = new DocumentInfo(filePath, filePath);
            builder.AddFile(fileInfo, _storageProvider);
            CopyDirectiveAccessRights(sourceFile, builder);

            // Links the source to the new object under IFC_SOURCE, the relation
            // UploadNewFileVersion checks first, so later versions of this source go into this
            // object as snapshots.
            modifier.AddRelation(sourceFile.Id, fileGuid, RelationType.Reference, "IFC_SOURCE");
            modifier.Apply();
        }

        private static void CopyDirectiveAccessRights(INObject source, IObjectChangeBuilder destination)
        {
            // A null source or a null access list copies nothing.
            if(source?.Access is null) { return; }

            foreach (var accessRecord in source.Access)
            {
                // Each record keeps its org unit, level, expiry and inheritance but is written
                // with AccessType.Object.
                destination.AddAccessRecord(accessRecord.OrgUnitId, accessRecord.Access.AccessLevel,
                    accessRecord.Access.ValidThrough, accessRecord.Access.Inheritance, AccessType.Object);
            }
        }
    }
}
