/*
 * Models one exported document node and fills its file and signature entries after the files are
 * saved. The constructor copies the creation time and the first file's timestamps, and for a
 * shortcut it also takes the shortcut's id and parent. SetFilesAndSignatures turns the save
 * results into relative file names and DocumentFile entries. It then picks the document's main
 * FileName and attaches signature requests. The ShouldSerialize methods keep empty or redundant
 * elements out of the XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Document : ExportObjectGost
    {
        /// <summary>
        /// Set up at once so EcmChildren and ShouldSerializeEcmChildren have a collection to work
        /// with.
        /// </summary>
        private Children _ecmChildren = new Children();

        /// <summary>
        /// The parent must not be null, because its ExportContext is read before the body runs.
        /// </summary>
        public Document(IDocumentObject storageObject, ExportObjectGost parent, IDocumentObject shortCut = null)
            : base(storageObject, parent.ExportContext, parent)
        {
            FileName = string.Empty;
            // The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss string with no time zone offset.
            Created = storageObject.Created.ToString("s");
            // Only the first file's timestamps are copied; with no files the three values stay 0.
            if (storageObject.Files.Any())
            {
                FileCreated = storageObject.Files[0].Created.Ticks;
                FileAccessed = storageObject.Files[0].Accessed.Ticks;
                FileModified = storageObject.Files[0].Modified.Ticks;
            }

            // For a shortcut, ShortCutId gets the shortcut's own id and ParentId the shortcut's
            // parent, so the node sits where the shortcut is.
            if (shortCut != null)
            {
                ShortCutId = shortCut.Id;
                ParentId = shortCut.ParentId;
            }

            // SelectedSnapshot is read without a null check.
            SnapshotReason = storageObject.SelectedSnapshot.Reason;
            // Starts empty; SetFilesAndSignatures fills it.
            Files = new DocumentFiles();
        }

        public Document() { }

        [XmlAttribute]
        public string Created { get; set; }

        [XmlAttribute]
        public long FileCreated { get; set; }

        [XmlAttribute]
        public long FileAccessed { get; set; }

        [XmlAttribute]
        public long FileModified { get; set; }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public string SnapshotReason { get; set; }

        [XmlElement]
        public DocumentFiles Files { get; set; }

        [XmlElement]
        public Children EcmChildren
        {
            get
            {
                _ecmChildren = _ecmChildren ?? new Children();

                return _ecmChildren;
            }
            set
            {
                _ecmChildren = value;
            }
        }

        [XmlAttribute]
        public Guid ShortCutId { get; set; }

        [XmlIgnore]
        public bool IsShortCut => ShortCutId != Guid.Empty;

        public static bool IsDocumentEntity(string name)
        {
            return "Document" == name;
        }

        /// <summary>
        /// With one file and no signature requests the Files element is left out, because the
        /// Document's own FileName and timestamps already describe that file; two or more files
        /// always write it.
        /// </summary>
        public bool ShouldSerializeFiles()
        {
            if (Files.File.Count > 1)
                return true;

            if (Files.File.Count == 1 && Files.File[0].SignatureRequests.SignatureRequest.Any())
                return true;

            return false;
        }

        /// <summary>
        /// Writes the element only when at least one child folder or document exists.
        /// </summary>
        public bool ShouldSerializeEcmChildren()
        {
            return _ecmChildren != null &&
                   (_ecmChildren.Document.Any() || _ecmChildren.Folder.Any());
        }

        public bool ShouldSerializeShortCutId()
        {
            return IsShortCut;
        }

        /// <summary>
        /// Handles three kinds of save result. A plain file adds a DocumentFile. A merged-signature
        /// result adds no DocumentFile and only maps its signature files to the saved name and to
        /// their short ids. An attached-signature result does both for its main file and its
        /// signatures. A null entry is skipped. A file id that appears twice makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public void SetFilesAndSignatures(IList<SaveFileResultBase> savedFiles)
        {
            var fileNames = new Dictionary<Guid, string>();
            var shortIds = new Dictionary<Guid, string>();
            foreach (var file in savedFiles)
            {
                if (file == null)
                    continue;

                // String.Replace removes every occurrence of the project folder location in the
                // path, not only a leading one.
                var savedFileName = Path.Combine(LocationPath, file.SavedFileName).Replace(ExportContext.Project.ProjectFolderLocation, "");
                savedFileName = RemoveFirstFolder(savedFileName);
                // The names already collected are passed in, so each new name is checked against
                // the files met so far.
                savedFileName = StringExtensions.ResolveFileName(savedFileName, fileNames);
                if (file is SaveFileResult)
                {
                    var save = file as SaveFileResult;
                    fileNames.Add(save.File.Id, savedFileName);
                    Files.File.Add(new DocumentFile { Source = save.File, FileName = savedFileName, FileCreated = save.File.Created.Ticks, FileAccessed = save.File.Accessed.Ticks, FileModified = save.File.Modified.Ticks });
                    continue;
                }

                if (file is MergedSignatureSaveFileResult)
                {
                    var merged = file as MergedSignatureSaveFileResult;
                    foreach (var signFile in merged.RelatedFiles)
                    {
                        fileNames.Add(signFile.File.Id, savedFileName);
                        shortIds.Add(signFile.File.Id, signFile.ShortId);
                    }
                    continue;
                }

                if (file is AttachedSignatureSaveFileResult)
                {
                    var attached = file as AttachedSignatureSaveFileResult;
                    fileNames.Add(attached.File.Id, savedFileName);
                    Files.File.Add(new DocumentFile { Source = attached.File, FileName = savedFileName, FileCreated = attached.File.Created.Ticks, FileAccessed = attached.File.Accessed.Ticks, FileModified = attached.File.Modified.Ticks});
                    foreach (var signFile in attached.RelatedFiles)
                    {
                        fileNames.Add(signFile.File.Id, savedFileName);
                        shortIds.Add(signFile.File.Id, signFile.ShortId);
                    }
                }
            }

            // FileName is chosen before the signature requests are attached, and only from entries
            // that have a DocumentFile.
            FileName = GetSuitableFileName(Files.File, fileNames);
            foreach (var file in Files.File)
                SetSignatureRequests(file, fileNames, shortIds);
        }

        /// <summary>
        /// Collects the names of the given files in list order and returns the first one that
        /// IsXpsOrPdfAlike accepts, or else the first name. For example, names a.dwg then b.pdf
        /// give b.pdf. It returns an empty string when no file has a name.
        /// </summary>
        private string GetSuitableFileName(List<DocumentFile> files, Dictionary<Guid, string> fileNames)
        {
            var names = new List<string>();
            foreach (var file in files)
            {
                string name;
                if (fileNames.TryGetValue(file.Source.Id, out name))
                    names.Add(name);
            }

            if (names.Count > 0)
                return names.FirstOrDefault(x => x.IsXpsOrPdfAlike()) ?? names[0];

            return string.Empty;
        }

        /// <summary>
        /// The signature file is found through the last sign id of each request. When no short id
        /// was recorded, ShortSignId stays null and is left out of the XML.
        /// </summary>
        private void SetSignatureRequests(DocumentFile file, Dictionary<Guid, string> fullNames, Dictionary<Guid, string> signatureShortIds)
        {
            foreach (INSignatureRequest request in file.Source.SignatureRequests)
            {
                Guid signatureFileId = GetSignatureFileId(request);
                string signatureFileName;
                // A request whose signature file was not saved is skipped, and later requests for
                // this file are still processed.
                if (!fullNames.TryGetValue(signatureFileId, out signatureFileName))
                    continue;

                string shortId;
                signatureShortIds.TryGetValue(signatureFileId, out shortId);

                var signatureRequest = new SignatureRequest
                {
                    CadesType = request.LastSignCadesType.ToString(),
                    PublicKeyOid = request.PublicKeyOid,
                    Id = request.Id,
                    SignatureFileName = signatureFileName,
                    ShortSignId = shortId
                };

                file.SignatureRequests.SignatureRequest.Add(signatureRequest);
            }
        }

        /// <summary>
        /// With no signs this returns Guid.Empty; otherwise only the last entry of Signs is used.
        /// </summary>
        private Guid GetSignatureFileId(INSignatureRequest request)
        {
            if (!request.Signs.Any())
                return Guid.Empty;

            return new Guid(request.Signs.Last());
        }

        /// <summary>
        /// Splits on the directory separator and drops the first segment. For example,
        /// Proj\Docs\a.pdf becomes Docs\a.pdf. A path with one segment such as a.pdf comes back
        /// unchanged, because the loop does not run and the last part is added back.
        /// </summary>
        private static string RemoveFirstFolder(string path)
        {
            var parts = path.Split(Path.DirectorySeparatorChar);
            var result = string.Empty;

            for (int i = 1; i < parts.Length - 1; i++)
                result += parts[i] + Path.DirectorySeparatorChar;

            result += parts.Last();
            return result;
        }
    }
}
