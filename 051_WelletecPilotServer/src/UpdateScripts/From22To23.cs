/*
 * Moves signature data out of a separate "PilotSignatureDefinitions" file into DSignature entries
 * on the XPS-like files of each object, in both the current file list and every file snapshot. The
 * database file name is cut from the connection string and looked up in the server settings to
 * find the database id and its file archive, which supplies the file bodies. For each definition,
 * a matching digital-signature file is found by comparing the signature Id inside its package. An
 * object is written back only when one of its lists lost a definitions file.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Перенос объектов, подписанных по новой схемме в БД, схемы, использованной до (включительно) версии 15.0.911.95
    /// </summary>
    static class From22To23
    {
        public const string UPDATE = @"
PRAGMA user_version = 20150122;
";
        public static void PreUpdate(SQLiteConnection connection)
        {
            // The path is the first ';'-separated property after its first '=', with double quotes
            // trimmed. For example, Data Source="base.dbp";Version=3 yields base.dbp, so the file
            // name must be the first property.
            string connectionString = connection.ConnectionString;
            var firstPropertyValue = connectionString.Split(';')[0];
            int c = firstPropertyValue.IndexOf('=');
            var dbpFilePath = firstPropertyValue.Substring(c + 1).Trim(new[]{'\"'});

            var hostConfiguration = new HostConfiguration(SpecialDirectoryProvider.ServerSettingsFilename);
            var dbConfiguration = hostConfiguration.DatabasesConfiguration;
            var databases = dbConfiguration.GetDatabases();
            // Compared case-insensitively; a database not listed in the settings returns here with
            // no object changed.
            var databaseParameters = databases.FirstOrDefault(x => string.Compare(x.Filename, dbpFilePath, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (databaseParameters == null) 
                return;

            var fileArchivePath = databaseParameters.FileArchiveFolders.First().Folder;
            var fileArchive = new FileArchive(fileArchivePath);

            using (var objectsAllGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                var gids = objectsAllGuidsSelector.Select().ToList();
                foreach (var gid in gids)
                {
                    var dbObject = objectSelector.Select(gid);

                    // Snapshots are processed whether or not the current list changed, and any
                    // changed list leads to a single write.
                    var needUpdate = ProcessFilesList(dbObject.Files, fileArchive, databaseParameters.Id);
                    
                    foreach (var snapshot in dbObject.FilesSnapshots)
                    {
                        if (ProcessFilesList(snapshot.Files, fileArchive, databaseParameters.Id))
                            needUpdate = true;
                    }

                    if (needUpdate)
                        objectUpdater.Update(dbObject);
                }
            }
        }

        /// <summary>
        /// For each XPS-like file, removes the definitions file from the list and adds its entries
        /// as signatures on that XPS-like file. The removal and updated = true happen before
        /// parsing, so an unreadable definitions file is still dropped and the object still saved.
        /// A later XPS-like file finds a definitions file only if another file of that name
        /// remains.
        /// </summary>
        private static bool ProcessFilesList(List<DFile> files, IFileArchive fileArchive, Guid databaseId)
        {
            var updated = false;

            // Copied to a list so the loop can remove files from the source list.
            var xpsAlikeFiles = files.Where(f => FileExtensionHelper.IsXpsAlike(f.Name)).ToList();

            foreach (var file in xpsAlikeFiles)
            {
                var signatureDefinitionsFile = files.FirstOrDefault(f => f.Name.Equals("PilotSignatureDefinitions"));
                if (signatureDefinitionsFile == null)
                    continue;

                files.Remove(signatureDefinitionsFile);
                updated = true;

                using (var ms = new MemoryStream(fileArchive.GetFileChunk(signatureDefinitionsFile.Body.Id, 0, (int)signatureDefinitionsFile.Body.Size)))
                {
                    List<SignatureDefinition> signatureDefinitions;
                    try
                    {
                        signatureDefinitions = SignatureDefinitionSerializer.Deserialize(ms);
                    }
                    catch
                    {
                        continue;
                    }
                    
                    foreach (var signatureDefinition in signatureDefinitions)
                    {
                        // A definition without PositionGuid gets an id derived from the database
                        // id and its integer position, so the same position always yields the same
                        // id.
                        var requestedSignatureId = signatureDefinition.PositionGuid ?? Id2Guid(databaseId, signatureDefinition.PositionId);
                        var dSignature = new DSignature
                        {
                            Id = requestedSignatureId,
                            DatabaseId = databaseId,
                            PositionId = signatureDefinition.PositionId,
                            Role = signatureDefinition.Role,
                            RequestedSigner = signatureDefinition.RequestedSigner,
                        };

                        var signFileId = FindSignFileId(requestedSignatureId, files, fileArchive);
                        if (signFileId != null)
                            dSignature.Sign = signFileId.Value.ToString();

                        file.Signatures.Add(dSignature);
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Returns the body id of the first file whose name contains "PilotDigitalSignature" and
        /// whose package signature Id equals spotId, or null if there is none. Any exception while
        /// reading one file skips to the next file.
        /// </summary>
        private static Guid? FindSignFileId(Guid spotId, IEnumerable<DFile> files, IFileArchive fileArchive)
        {
            foreach (var file in files)
            {
                if (!file.Name.Contains("PilotDigitalSignature"))
                    continue;

                try
                {
                    using (var ms = new MemoryStream(fileArchive.GetFileChunk(file.Body.Id, 0, (int)file.Body.Size)))
                    {
                        var digitalSignature = DigitalSignatureSerializer.Deserialize(ms);

                        using (var dataStream = new MemoryStream(digitalSignature.Data))
                        using (var package = Package.Open(dataStream, FileMode.Open, FileAccess.Read))
                        {
                            var signatureId = GetSignatureId(package);

                            if (signatureId == spotId)
                                return file.Body.Id;

                        }
                    }
                }
                catch
                {
                    // A signature file that cannot be read is skipped and the search goes on.
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the Id attribute of the root element in the first .psdsxs part. A missing part or
        /// a malformed Guid throws, which FindSignFileId catches. A missing attribute gives
        /// Guid.Empty.
        /// </summary>
        private static Guid GetSignatureId(Package signaturePackage)
        {
            var part = signaturePackage.GetParts().First(IsDigitalSignature);
            using (var stream = part.GetStream())
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var xElement = XElement.Load(reader);
                var xAttribute = xElement.Attribute(XName.Get("Id"));
                if (xAttribute != null)
                    return new Guid(xAttribute.Value);
            }
            return Guid.Empty;
        }

        private static bool IsDigitalSignature(PackagePart part)
        {
            return Path.GetExtension(part.Uri.OriginalString) == ".psdsxs";
        }

        /// <summary>
        /// Replaces the first eight hex digits with ffffffff, then overwrites bytes 4 to 7 with the
        /// bytes of id in reverse order. On a little-endian machine, id 1 gives 1,0,0,0, written as
        /// 0,0,0,1, which reads as ffffffff-0000-0100 followed by the database id's last two
        /// groups.
        /// </summary>
        public static Guid Id2Guid(Guid databaseId, int id)
        {
            var bytes = BitConverter.GetBytes(id);

            var bDbId = "ffffffff" + databaseId.ToString().Substring(8);
            var gDbId = new Guid(bDbId);
            var bytesDbId = gDbId.ToByteArray();

            bytesDbId[4] = bytes[3];
            bytesDbId[5] = bytes[2];
            bytesDbId[6] = bytes[1];
            bytesDbId[7] = bytes[0];
            return new Guid(bytesDbId);
        }
    }
}
