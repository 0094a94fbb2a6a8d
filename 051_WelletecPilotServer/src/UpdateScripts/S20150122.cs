/*
 * Moves signature data in every object's file lists, in the current list and in each earlier file
 * snapshot, into signature requests on the XPS-like files. UpdateMainAsync finds the database in
 * the server settings and opens its first file archive. It then loads each object and passes its
 * file lists to ProcessFilesList. ProcessFilesList reads and removes the
 * "PilotSignatureDefinitions" file and turns each definition in it into a DSignatureRequest.
 * FindSignFileId links a request to a "PilotDigitalSignature" file whose package Id matches. Only
 * objects whose lists changed are written back.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150122 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20150122; }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            // The first segment of the connection string is taken as the data source, for example
            // Data Source="C:\db.dbp" becomes C:\db.dbp once the text after '=' is unquoted.
            var databaseFilenameDbp = connection.ConnectionString.Split(';')[0];
            var databaseFilename = databaseFilenameDbp.Substring(databaseFilenameDbp.IndexOf('=') + 1).Trim('"');

            var hostConfiguration = new Server.Core.ConfigurationSerializer(SpecialDirectoryProvider.ServerSettingsFilename).Deserialize();
            // The match is case-insensitive; a database missing from the settings leaves the
            // script with nothing to do.
            var databaseParameters = hostConfiguration.Databases.FirstOrDefault(x => string.Compare(x.Filename, databaseFilename, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (databaseParameters == null)
                return;
            // First requires the database to have at least one archive folder and throws
            // otherwise; only that first folder is used to read file bodies.
            var archiveFolderParameters = databaseParameters.FileArchiveFolders.First();
            var fileArchive = new FileArchive(archiveFolderParameters.Folder, archiveFolderParameters.Id, true);

            var connectionPool = connection.AsConnectionPool();
            using (var objectsAllGuidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                // All object ids are read into a list before any object is updated.
                var objectsToProcess = (await objectsAllGuidsSelector.SelectAsync()).ToList();

                for (int index = 0; index < objectsToProcess.Count; index++)
                {
                    var objectId = objectsToProcess[index];
                    var dObject = await objectSelector.SelectAsync(objectId);

                    // The object counts as changed if its current list or any earlier snapshot's
                    // list changed.
                    var objectIsChanged = ProcessFilesList(dObject.Files, fileArchive, databaseParameters.Id);

                    foreach (var dFilesSnapshot in dObject.PreviousFileSnapshots)
                    {
                        if (ProcessFilesList(dFilesSnapshot.Files, fileArchive, databaseParameters.Id))
                            objectIsChanged = true;
                    }

                    if (objectIsChanged)
                        await objectUpdater.UpdateAsync(dObject);
                }
            }
        }

        /// <summary>
        /// Returns true once a definitions file has been removed from the list, even if its
        /// contents could not be read.
        /// </summary>
        private static bool ProcessFilesList(List<DFile> files, IFileArchiveAsync fileArchive, Guid databaseId)
        {
            bool fileChanged = false;
            // Loops over a copy because the definitions file is removed from the list inside the
            // loop.
            foreach (var file in files.ToList())
            {
                if (!FileExtensionHelper.IsXpsAlike(file.Name))
                    continue;

                // Each XPS-like file takes the first definitions file still in the list, so with a
                // single definitions file only the first XPS-like file receives the requests.
                var signatureFile = files.FirstOrDefault(f => f.Name.Equals(@"PilotSignatureDefinitions"));
                if (signatureFile == null)
                    continue;

                files.Remove(signatureFile);
                fileChanged = true;
                // Reads the whole body in one chunk from offset 0 and blocks until the async read
                // finishes; Size is cast to int.
                using (var stream = new MemoryStream(fileArchive.GetFileChunkAsync(signatureFile.Body.Id, 0, (int)signatureFile.Body.Size, null).GetAwaiter().GetResult()))
                {
                    List<SignatureDefinition> signaturesDefinitionsList;
                    try
                    {
                        signaturesDefinitionsList = SignatureDefinitionSerializer.Deserialize(stream);
                    }
                    catch
                    {
                        // On a parse failure this moves on to the next file; the definitions file
                        // stays removed and fileChanged stays true, but no requests are added.
                        continue;
                    }

                    foreach (var sd in signaturesDefinitionsList)
                    {
                        // A stored PositionGuid wins; otherwise the Id is derived from the
                        // database id and PositionId.
                        var destinationId = sd.PositionGuid ?? Id2Guid(databaseId, sd.PositionId);
                        var signature = new DSignatureRequest
                        {
                            Id = destinationId,
                            DatabaseId = databaseId,
                            PositionId = sd.PositionId,
                            Role = sd.Role,
                            RequestedSigner = sd.RequestedSigner
                        };

                        // Every file in the list is searched again for each definition.
                        var signatureFileId = FindSignFileId(destinationId, files, fileArchive);
                        if (signatureFileId != null)
                            signature.Sign = signatureFileId.Value.ToString();

                        file.SignatureRequests.Add(signature);
                    }
                }
            }
            return fileChanged;
        }

        /// <summary>
        /// Returns the body ID of the first digital-signature file whose package carries the given
        /// Id. A file that cannot be read or parsed is skipped and the search goes on.
        /// </summary>
        private static Guid? FindSignFileId(Guid spotId, IEnumerable<DFile> files, IFileArchiveAsync fileArchive)
        {
            // The match is on a substring, so any name containing the marker counts.
            foreach (var file in files)
            {
                if (!file.Name.Contains("PilotDigitalSignature"))
                    continue;

                try
                {
                    // The data is nested three deep: the archive bytes hold a serialized
                    // DigitalSignature, whose Data holds an OPC package that is opened read-only.
                    using (var sourceStreem = new MemoryStream(fileArchive.GetFileChunkAsync(file.Body.Id, 0, (int)file.Body.Size, null).GetAwaiter().GetResult()))
                    using (var innerMemoryStream = new MemoryStream(((DigitalSignatureSerializer.Deserialize(sourceStreem))).Data))
                    using (var signaturePackage = Package.Open(innerMemoryStream, FileMode.Open, FileAccess.Read))
                    {
                        if (GetSignatureId(signaturePackage) == spotId)
                            return file.Body.Id;
                    }
                }
                catch
                {
                    // A failure anywhere in reading, deserializing, opening or parsing skips this
                    // file.
                    continue;
                }
            }

            return null;
        }

        private static Guid GetSignatureId(Package signaturePackage)
        {
            // First throws if the package has no .psdsxs part; the caller's catch skips that file.
            using (var signatureStream = signaturePackage.GetParts().First(IsDigitalSignature).GetStream())
            {
                // Reads the Id attribute of the part's root XML element; a missing attribute gives
                // Guid.Empty, and a malformed value makes new Guid throw, which the caller's catch
                // handles.
                var idAttribute = XElement.Load(signatureStream).Attribute(XName.Get("Id"));
                return idAttribute != null ? new Guid(idAttribute.Value) : Guid.Empty;
            }
        }

        private static bool IsDigitalSignature(PackagePart part)
        {
            // The extension comparison is exact and case-sensitive.
            return Path.GetExtension(part.Uri.OriginalString) == ".psdsxs";
        }

        /// <summary>
        /// Replaces the first group of the database id with ffffffff, then writes the int into
        /// bytes 4–7 most significant byte first (on a little-endian machine). For id 1 those bytes
        /// become 00 00 00 01, so the text form reads ffffffff-0000-0100-… followed by the last two
        /// groups of the database id.
        /// </summary>
        public static Guid Id2Guid(Guid databaseId, int id)
        {
            var idBytes = BitConverter.GetBytes(id);
            // Substring(8) keeps everything from the first hyphen onward, so only the first eight
            // hex digits are replaced.
            var guidBytes = new Guid("ffffffff" + databaseId.ToString().Substring(8)).ToByteArray();

            // Bytes 4–7 of ToByteArray hold the second and third groups, so only the last two
            // groups of the database id are kept.
            guidBytes[4] = idBytes[3];
            guidBytes[5] = idBytes[2];
            guidBytes[6] = idBytes[1];
            guidBytes[7] = idBytes[0];

            return new Guid(guidBytes);
        }
    }

    /// <summary>
    /// Holds one signature definition as a serializable record with public fields.
    /// </summary>
    [Serializable]
    public class SignatureDefinition
    {
        public int PositionId;

        public string RequestedSigner;

        public string Role;

        /// <summary>
        /// When null, ProcessFilesList derives the request Id with Id2Guid.
        /// </summary>
        public Guid? PositionGuid;
    }

    internal static class SignatureDefinitionSerializer
    {
        /// <summary>
        /// The returned stream is left positioned at its end; Deserialize rewinds before reading.
        /// </summary>
        public static MemoryStream Serialize(this List<SignatureDefinition> sdList)
        {
            var stream = new MemoryStream();

            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, sdList);

            return stream;
        }

        public static List<SignatureDefinition> Deserialize(Stream stream)
        {
            // Rewinding lets a stream that was just written be read without the caller resetting
            // it.
            stream.Position = 0;
            var binFormatter = new BinaryFormatter { Binder = new SignatureDefinitionOld2NewBinder() };
            // The as cast gives null if the graph is not a List<SignatureDefinition>.
            return binFormatter.Deserialize(stream) as List<SignatureDefinition>;
        }

        class SignatureDefinitionOld2NewBinder : SerializationBinder
        {
            /// <summary>
            /// The assembly name is ignored. Any type name containing the List name maps to
            /// List&lt;SignatureDefinition&gt;, an exact System.Guid maps to itself, and every
            /// other name maps to SignatureDefinition.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName.Contains("System.Collections.Generic.List"))
                    return typeof(List<SignatureDefinition>);

                if (typeName.Equals("System.Guid"))
                    return Type.GetType(typeName);

                return typeof(SignatureDefinition);
            }
        }
    }

    [Serializable]
    public class DigitalSignature
    {
        /// <summary>
        /// Set only by the constructor; callers only ever get copies of it.
        /// </summary>
        private readonly byte[] _rawBytes;

        public byte[] Data
        {
            // Each read returns a fresh clone, so changing the result never changes the stored
            // bytes.
            get { return (byte[])_rawBytes.Clone(); }
        }

        /// <summary>
        /// The input is copied, so later changes to the caller's array have no effect; a null input
        /// throws when its Length is read.
        /// </summary>
        public DigitalSignature(byte[] sourseBytes)
        {
            _rawBytes = new byte[sourseBytes.Length];
            sourseBytes.CopyTo(_rawBytes, 0);
        }
    }

    internal static class DigitalSignatureSerializer
    {
        /// <summary>
        /// The stream is returned positioned at its end.
        /// </summary>
        public static Stream Serialize(this DigitalSignature ds)
        {
            var stream = new MemoryStream();

            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, ds);

            return stream;
        }

        public static DigitalSignature Deserialize(Stream stream)
        {
            // Rewinds so a stream fresh from Serialize can be read directly.
            stream.Position = 0;
            var binFormatter = new BinaryFormatter { Binder = new DigitalSignatureBinder() };
            return binFormatter.Deserialize(stream) as DigitalSignature;
        }

        class DigitalSignatureBinder : SerializationBinder
        {
            /// <summary>
            /// Every type name, whatever its assembly, is bound to DigitalSignature.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                return typeof(DigitalSignature);
            }
        }
    }
}
