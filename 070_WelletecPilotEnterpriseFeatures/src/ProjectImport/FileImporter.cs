/*
 * Imports files from one source directory into objects through the XPS import manager, and chooses
 * the import action an XML node needs. ImportFile finds the file under the directory, decides
 * whether it carries signatures and updates the unsigned counter in the shared ImportReport. It
 * then either unpacks an attached-signature container or hands the file to the plain overload.
 * Helper methods compare MD5 hashes to tell whether a new version is needed and build document
 * paths. ImportActionFactory picks the action from the node's attributes and the existing object.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.Updater.Interface;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    internal class FileImporter : IFileImporter
    {
        private readonly string _directoryPath;
        private readonly ImportReport _importReport;
        private readonly IXpsImportManager _importManager;
        private readonly IContext _ctx;
        private readonly ILoadedObjectsManager _loadedObjectsManager;
        private readonly IFileSystem _fileSystem;

        public FileImporter(string directoryPath, ImportReport importReport, IXpsImportManager importManager, IContext ctx, ILoadedObjectsManager loadedObjectsManager)
        {
            _directoryPath = directoryPath;
            _importReport = importReport;
            _importManager = importManager;
            _ctx = ctx;
            _loadedObjectsManager = loadedObjectsManager;
            _fileSystem = new FileSystemImpl();
        }

        public Guid ImportFile(Guid objectId, bool create, ImportFile file, IModifier modifier, DateTime? created, DateTime? modified, DateTime? accessed)
        {
            // A missing file throws ImportException before anything is counted. A document counts
            // as signed when its XPS already holds digital signatures or when signature requests
            // are listed for it.
            var filePath = GetFilePathOrThrow(file.FileName);
            var attachedSignature = HasOldSignatures(filePath) || file.SignatureRequests.Any();
            // Only newly created documents with no signature increment DocumentsAddedNotSigned;
            // updates of existing objects are never counted here.
            if (create && !attachedSignature)
            {
                _importReport.DocumentsAddedNotSigned++;
            }
            // If the file is flagged as an attached-signature container and loads as one with a
            // supported document, the extracted content is saved and imported with
            // KeepContentUnchanged set. A failed load or an unsupported document falls through to
            // importing the file itself.
            if (file.IsAttachedSignature && AttachedSignature.TryLoad(filePath, out var sign))
            {
                if (sign.IsSupportedDocument)
                {
                    var xps = sign.SaveContent(filePath);
                    var d = new DocumentInfo(xps, null, null, null, created, modified, accessed) { KeepContentUnchanged = true };
                    return _importManager.Process(d, modifier, objectId, _ctx, attachedSignature, null, _loadedObjectsManager);
                }
            }

            return ImportFile(objectId, filePath, Path.GetFileName(filePath), attachedSignature, modifier, created, modified, accessed);
        }

        public Guid ImportFile(Guid objectId, string filePath, string fileName, bool hasSignatures, IModifier modifier, DateTime? created, DateTime? modified, DateTime? accessed)
        {
            return _importManager.Process(new DocumentInfo(filePath, fileName, null, null, created, modified, accessed), modifier, objectId, _ctx, hasSignatures, null, _loadedObjectsManager);
        }

        public DocumentInfo GetDocument(string relativePath, string locationName)
        {
            return new DocumentInfo(_fileSystem.CombinePath(_directoryPath, relativePath, locationName));
        }

        /// <summary>
        /// Only XPS-like files are opened and searched for signatures; any other file type returns
        /// false without being read.
        /// </summary>
        public bool HasOldSignatures(string filePath)
        {
            var hasSignature = false;

            if (FileExtensionHelper.IsXpsAlike(filePath))
            {
                using (var document = File.OpenRead(filePath))
                {
                    hasSignature = new DigitalSignatureExporter().ExportFromXps(document).Count > 0;
                }
            }

            return hasSignature;
        }

        /// <summary>
        /// Hashes the file at the directory combined with relativePath and locationName, then
        /// compares it with the stored hash. Different hashes mean the content changed and a new
        /// version is needed. The file must exist, because File.OpenRead throws otherwise.
        /// </summary>
        public bool IsNeedCreateNewVersion(Md5 oldFileMd5, string relativePath, string locationName)
        {
            Md5 newFileMd5;
            using (var file = File.OpenRead(_fileSystem.CombinePath(_directoryPath, relativePath, locationName)))
            {
                newFileMd5 = FileHelper.ComputeMd5(file);
            }

            return !Equals(oldFileMd5, newFileMd5);
        }

        /// <summary>
        /// Looks directly under the import directory, or under its relativePath subfolder when one
        /// is given. The exception text is the standard file-not-found message followed by the full
        /// path.
        /// </summary>
        public string GetFilePathOrThrow(string fileName, string relativePath = null)
        {
            var dirPath = _directoryPath;
            if (relativePath != null)
            {
                dirPath = Path.Combine(_directoryPath, relativePath);
            }

            var filePath = Path.Combine(dirPath, fileName);
            if (File.Exists(filePath) == false)
                throw new ImportException(new StringBuilder().Append(new FileNotFoundException().Message).Append(" ").Append(filePath).ToString());
            return filePath;
        }
    }

    public class ImportActionFactory
    {
        /// <summary>
        /// The checks run in a fixed order and the first match wins. A non-empty shortcut id gives
        /// Shortcut even for an existing object. A missing object gives Create. An existing object
        /// with no file name gives CreateEmpty. An XPS-like file whose object already has an
        /// XPS-like file in its actual snapshot gives CompareXps. Anything else gives AnyFiles; for
        /// example, an existing object with file a.xps but no XPS-like file in its snapshot. A
        /// shortcut value that is not a GUID makes Guid.Parse throw.
        /// </summary>
        public static ImportAction GetAction(XmlNode node, IObject currentObject, bool isObjectExist)
        {
            var shortcut = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.ShortCutId);
            if (!string.IsNullOrEmpty(shortcut) && Guid.Parse(shortcut) != Guid.Empty) 
            {
                return ImportAction.Shortcut;
            }
            if (!isObjectExist)
            {
                return ImportAction.Create;
            }

            var file = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.FileName);
            if (string.IsNullOrEmpty(file))
            {
                return ImportAction.CreateEmpty;
            }

            if (FileExtensionHelper.IsXpsAlike(file))
            {
                if (currentObject.ActualFileSnapshot.Files.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p.Name)) != null)
                {
                    return ImportAction.CompareXps;
                }
            }

            return ImportAction.AnyFiles;
        }
    }
}
