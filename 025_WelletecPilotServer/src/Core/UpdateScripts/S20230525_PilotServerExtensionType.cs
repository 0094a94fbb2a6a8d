/*
 * Registers a user object type for server extensions, then moves extension folders from disk into
 * objects of that type. UpdateAsync runs three steps in a fixed order. The metadata step adds the
 * type and returns its new id, or returns null when a type with that name already exists; in that
 * case the script stops at once, so running it again changes nothing. Otherwise the id is used to
 * grant access on the extensions root and to type each migrated object. Each non-empty subfolder
 * of an "Extensions" directory beside the database becomes a zip archive. The archive's body goes
 * to the file archive through the caller's delegates and is linked to its object by a mediator
 * record.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.Server.Core.UpdateScripts;

public static class S20230525_PilotServerExtensionType
{
    public static int Version => 20230525;

    /// <summary>
    /// The existence check in UpdateMetadataAsync matches this exact, case-sensitive name. Changing
    /// it would let a rerun add a second extension type.
    /// </summary>
    private const string PILOT_SERVER_EXTENSION_TYPE_NAME = "$PilotServerExtension";
    private const string PILOT_SERVER_EXTENSION_TYPE_TITLE_EN = "Pilot-Server extension";
    private const string PILOT_SERVER_EXTENSION_TYPE_TITLE_RU = "Расширение Pilot-Server";
    private const string PILOT_SERVER_EXTENSION_TYPE_ICON = "pilot_server_extension_type_icon.svg";

    /// <summary>
    /// The attribute name, not the title, is the key stored in DObject.Attributes by
    /// MigrateExtensionsAsync. Titles are only display text, chosen by language.
    /// </summary>
    private const string NAME_ATTRIBUTE_NAME = "Extension_name 53522556-0749-46DE-913E-EDA195AD1299";
    private const string NAME_ATTRIBUTE_TITLE_EN = "Name";
    private const string NAME_ATTRIBUTE_TITLE_RU = "Наименование";

    private const string ADDITIONAL_INFO_ATTRIBUTE_NAME = "Extension_additional 9A428222-2031-4F5E-A367-C5BAA18DFCA5";
    private const string ADDITIONAL_INFO_ATTRIBUTE_TITLE_EN = "Additional info";
    private const string ADDITIONAL_INFO_ATTRIBUTE_TITLE_RU = "Дополнительная информация";

    public static async Task UpdateAsync(
        Func<Guid, Task<DObject>> objectSelector,
        Func<DObject, Task> objectUpdater,
        Func<Task<DMetadata>> metadataSelector,
        Func<DMetadata, Task> metadataUpdater,
        Action<Guid, byte[], long> uploadFileToFa,
        Action<DFileBody> addFileToFa,
        Func<Guid, Guid, Guid, Task> addFaMediatorRecord,
        string dbPath,
        Guid faId)
    {
        // A null result means the type was already present. Returning here keeps the access record
        // and the extension objects from being added twice.
        var pilotServerExtensionTypeId = await UpdateMetadataAsync(metadataSelector, metadataUpdater);
        if (pilotServerExtensionTypeId == null)
        {
            return;
        }

        await UpdateObjectsAsync(objectSelector, objectUpdater, pilotServerExtensionTypeId.Value);
        await MigrateExtensionsAsync(objectSelector, objectUpdater, uploadFileToFa, addFileToFa, addFaMediatorRecord, dbPath, faId, pilotServerExtensionTypeId.Value);
    }

    // Возвращает id созданного типа объекта extension.
    private static async Task<int?> UpdateMetadataAsync(Func<Task<DMetadata>> metadataSelector,
        Func<DMetadata, Task> metadataUpdater)
    {
        var metadata = await metadataSelector();

        // The language of all three titles is decided once, from the existing metadata, through
        // IsCyrillic.
        var cyrillicHelper = new CyrillicHelper(metadata);
        
        if (metadata.Types.Any(t => t.Name.Equals(PILOT_SERVER_EXTENSION_TYPE_NAME)))
        {
            return null;
        }

        // New ids continue after the highest ones in use: with type ids up to 57 and sorts up to
        // 40, the new type gets id 58 and sort 41. Max throws if Types is empty.
        var id = metadata.Types.Max(t => t.Id) + 1;
        var sort = metadata.Types.Max(t => t.Sort) + 1;
        metadata.Types.Add(
            new MType
            {
                Name = PILOT_SERVER_EXTENSION_TYPE_NAME,
                Title = cyrillicHelper.IsCyrillic ? PILOT_SERVER_EXTENSION_TYPE_TITLE_RU : PILOT_SERVER_EXTENSION_TYPE_TITLE_EN,
                Id = id,
                Sort = sort,
                Kind = TypeKind.User,
                HasFiles = true,
                Icon = IconLoader.LoadIcon(PILOT_SERVER_EXTENSION_TYPE_ICON),
                Attributes =
                {
                    new MAttribute
                    {
                        Name = NAME_ATTRIBUTE_NAME,
                        Title = cyrillicHelper.IsCyrillic ? NAME_ATTRIBUTE_TITLE_RU : NAME_ATTRIBUTE_TITLE_EN,
                        DisplaySortOrder = 1,
                        Type = MAttrType.String,
                        Obligatory = true,
                        ShowInTree = true
                    },
                    new MAttribute
                    {
                        Name = ADDITIONAL_INFO_ATTRIBUTE_NAME,
                        Title = cyrillicHelper.IsCyrillic ? ADDITIONAL_INFO_ATTRIBUTE_TITLE_RU : ADDITIONAL_INFO_ATTRIBUTE_TITLE_EN,
                        DisplaySortOrder = 2,
                        Type = MAttrType.String,
                        ShowInTree = true
                    }
                }
            });
        // First throws if no type is named "Extension_folder". At that point the new type exists
        // only in the in-memory metadata, because nothing has been saved yet. Adding the id to
        // Children registers the new type among the folder type's children.
        var extensionFolderType = metadata.Types.First(t => t.Name == "Extension_folder");
        extensionFolderType.Children.Add(id);
        // The version is bumped once, just before the single save, so the change is stored as one
        // new metadata version.
        metadata.Version++;
        await metadataUpdater(metadata);
        return id;
    }

    private static async Task UpdateObjectsAsync(Func<Guid, Task<DObject>> objectSelector, Func<DObject, Task> objectUpdater, int pilotServerExtensionTypeId)
    {
        var extensionsRootObj = await objectSelector(DObject.ExtensionRootId);
        // The Allow record grants Full access on the extensions root, never expires
        // (DateTime.MaxValue) and covers only objects of the new type id.
        extensionsRootObj.Access.Add(new AccessRecord(0, 0,
            DObject.ExtensionRootId,
            new Access(AccessLevel.Full, DateTime.MaxValue, AccessInheritance.InheritUntilSecret, AccessType.Allow,
                new[] { pilotServerExtensionTypeId })));
        await objectUpdater(extensionsRootObj);
    }

    private static async Task MigrateExtensionsAsync(Func<Guid, Task<DObject>> objectSelector,
        Func<DObject, Task> objectUpdater,
        Action<Guid, byte[], long> uploadFileToFa,
        Action<DFileBody> addFileToFa,
        Func<Guid, Guid, Guid, Task> addFaMediatorRecord,
        string dbPath, Guid faId, int pilotServerExtensionTypeId)
    {
        // The folder sits beside the database file: a dbPath of C:\data\base.dbp gives
        // C:\data\Extensions. When it is missing, the type and the access record stay in place and
        // nothing is migrated.
        var extensionRootDirPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dbPath)!, "Extensions");
        if (!System.IO.Directory.Exists(extensionRootDirPath))
        {
            return;
        }

        // One creator id and one UTC timestamp are shared by every object, snapshot and file body
        // this run creates.
        var creatorId = 0;
        var timestamp = DateTime.UtcNow;
        // Для каждой отдельной папки создается ZIP‑архив, отдельный объект типа $PilotServerExtension,
        // загружается архив в proto_file_archive, для объекта добавляется запись в fa_mediator.
        foreach (var dir in System.IO.Directory.GetDirectories(extensionRootDirPath))
        {
            // Only top-level files count. A folder that holds nothing but subfolders is skipped,
            // even if those subfolders contain files.
            if (!System.IO.Directory.EnumerateFiles(dir).Any())
            {
                continue;
            }

            // Each extension gets its own temp directory with a fresh GUID name, so archives with
            // the same name cannot meet. CreateFromDirectory throws if the target file already
            // exists.
            var tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            System.IO.Directory.CreateDirectory(tempPath);

            // The folder name becomes both the Name attribute and the archive name: a folder
            // "Tools" gives "Tools.zip".
            var extensionName = new System.IO.DirectoryInfo(dir).Name;
            var archiveFileName = extensionName + ".zip";
            var archivePath = System.IO.Path.Combine(tempPath, archiveFileName);
            System.IO.Compression.ZipFile.CreateFromDirectory(dir, archivePath);

            DFile extensionFile;
            // The stream is opened only to read the archive's length and MD5. It is closed before
            // the bytes are read again for upload.
            using (var fs = System.IO.File.OpenRead(archivePath))
            {
                extensionFile = new DFile
                {
                    Name = archiveFileName,
                    CreatorId = creatorId,
                    Body = new DFileBody
                    {
                        Id = Guid.NewGuid(),
                        Created = timestamp,
                        Modified = timestamp,
                        Accessed = timestamp,
                        Size = fs.Length,
                        Md5 = FileHelper.ComputeMd5(fs)
                    }
                };
            }

            // The root is fetched again on every pass, after the previous pass saved it. Each new
            // child is therefore added to the stored root, not to a copy taken before the loop.
            var extensionsRootObj = await objectSelector(DObject.ExtensionRootId);

            // Context lists the root's parent and then the root itself. Only the obligatory Name
            // attribute is set, and the additional-info attribute stays empty.
            var extensionObj = new DObject
            {
                Id = Guid.NewGuid(),
                ParentId = DObject.ExtensionRootId,
                TypeId = pilotServerExtensionTypeId,
                CreatorId = creatorId,
                Created = timestamp,
                Context = { extensionsRootObj.ParentId, extensionsRootObj.Id },
                Attributes = { { NAME_ATTRIBUTE_NAME, extensionName } },
                ActualFileSnapshot =
                {
                    CreatorId = creatorId,
                    Created = timestamp,
                    Files = { extensionFile }
                }
            };

            extensionsRootObj.Children.Add(new DChild
            {
                ObjectId = extensionObj.Id,
                TypeId = extensionObj.TypeId
            });

            // The new object is saved before the root that now lists it as a child.
            await objectUpdater(extensionObj);
            await objectUpdater(extensionsRootObj);

            // The whole archive is read into memory for the upload. The body is then registered,
            // and the mediator record ties body id, object id and archive id together.
            var archiveFileContent = System.IO.File.ReadAllBytes(archivePath);
            uploadFileToFa(extensionFile.Body.Id, archiveFileContent, 0);
            addFileToFa(extensionFile.Body);
            await addFaMediatorRecord(extensionFile.Body.Id, extensionObj.Id, faId);

            // The temp directory is removed recursively, but only after the upload and both
            // archive records are done.
            System.IO.Directory.Delete(tempPath, true);
        }
    }
}
