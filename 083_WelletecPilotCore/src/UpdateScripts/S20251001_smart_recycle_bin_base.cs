/*
 * Update script that adds a recycle-bin folder type to the metadata, then builds a folder of that
 * type under the root object, holding two smart folders of type 1. The metadata is saved first
 * with a raised version, so the new type id exists before any object that uses it is written. All
 * four objects get LastChange equal to the last changeset id plus one. They are saved root first
 * and then listed in a changeset with that same id. Titles and the folder name follow the
 * metadata's language as CyrillicHelper detects it.
 */
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20251001_smart_recycle_bin_base
    {
        private const string NAME_ATTRIBUTE = "name";

        public static async Task UpdateAsync(Func<Task<DMetadata>> getMetadataAsync,
            Func<Guid, Task<DObject>> getObjectAsync,
            Func<Task<long>> getLastChangesetAsync,
            Func<DMetadata, Task> updateMetadataAsync,
            Func<DObject, Task> updateObjectAsync,
            Func<DChangeset, Task> updateChangesetAsync)
        {
            var metadata = await getMetadataAsync();
            // The language is decided once from the current type titles, before the new type and
            // its own title are added.
            var helper = new CyrillicHelper(metadata);

            // 1) Тип «Папка корзин»
            var recycleBinFolderTypeTitle = helper.IsCyrillic ? "Папка корзин" : "Recycle bin folder";
            var recycleBinFolderTypeNameAttributeTitle = helper.IsCyrillic ? "Наименование" : "Name";
            var recycleBinFolderName = helper.IsCyrillic ? "Корзина" : "Recycle Bin";
            var personalRecycleBinTitle = helper.IsCyrillic ? "Удалённые мной" : "Deleted by me";
            var adminRecycleBinTitle = helper.IsCyrillic ? "Все удалённые" : "All deleted";
            // Id and Sort are each one past the current maximum, so the new type comes last; Max
            // throws if the metadata has no types. Children lists type id 1, the type given to
            // both smart folders below.
            var recycleBinFolderType = new MType
            {
                Id = metadata.Types.Max(x => x.Id) + 1,
                Sort = metadata.Types.Max(x => x.Sort) + 1,
                Children = { 1 },
                Icon = GetIcon("recycle_bin.svg"),
                Name = "recycle_bin_folder",
                Title = recycleBinFolderTypeTitle,
                Attributes =
                {
                    new MAttribute
                    {
                        // The same NAME_ATTRIBUTE constant is the key under which the folder
                        // object stores its name value.
                        Name = NAME_ATTRIBUTE,
                        Title = recycleBinFolderTypeNameAttributeTitle,
                        ShowInTree = true,
                        Type = MAttrType.String,
                        Obligatory = true
                    }
                }
            };
            metadata.Types.Add(recycleBinFolderType);

            metadata.Version++;
            await updateMetadataAsync(metadata);

            // 2) Корень: новый LastChange
            var now = DateTime.UtcNow;
            // One changeset id is reserved here and shared by all four objects and by the
            // changeset record written at the end.
            var nextChangesetId = await getLastChangesetAsync() + 1;
            var rootObject = await getObjectAsync(DObject.RootId);
            // The root gets the new LastChange because its Children list gains the folder and the
            // root is saved again.
            rootObject.LastChange = nextChangesetId;

            // 3) Папка «Корзина»
            var recycleBinFolder = new DObject
            {
                Id = Guid.NewGuid(),
                ParentId = rootObject.Id,
                Created = now,
                ModifiedDate = now,
                TypeId = recycleBinFolderType.Id,
                Access =
                        {
                            new AccessRecord(0, 0, Guid.Empty,
                                new Access
                                {
                                    AccessLevel = (AccessLevel)5,
                                    Inheritance = AccessInheritance.InheritUntilSecret,
                                    Type = AccessType.Allow
                                })
                        },
                LastChange = nextChangesetId,
                Attributes =
                        {
                            { NAME_ATTRIBUTE, recycleBinFolderName }
                        }
            };
            // The folder's SecretInfo names its own id as secret parent, at level 0; both child
            // objects name the folder instead.
            recycleBinFolder.SecretInfo = new SecretInfo(parentId: recycleBinFolder.Id, level: 0, modifyDate: now);
            // The context is the parent's context plus the parent id, so it lists the ancestors
            // from the top down to the direct parent.
            recycleBinFolder.Context.AddRange(rootObject.Context);
            recycleBinFolder.Context.Add(rootObject.Id);

            // This adds to the root's in-memory child list, which is stored when the root is saved
            // at the end.
            rootObject.Children.Add(recycleBinFolder);

            // 6) Дочерний объект 1 — Персональная корзина (Удалённые мной)
            var personalRecycleBin = new DObject
            {
                Id = Guid.NewGuid(),
                ParentId = recycleBinFolder.Id,
                Created = now,
                ModifiedDate = now,
                TypeId = 1,
                LastChange = nextChangesetId,
                Attributes =
                        {
                            { "SmartFolderTitle 3AE3FFC8-A776-4E61-87D0-FFD8B50CBBA8", personalRecycleBinTitle },
                            { "SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37", "→state InRecycleBin →deletedby me; →level 0; →sortby &deletedDate ↑; →contextentireDatabase" },
                            { "SearchContextObjectId 257E6DB2-F3A3-4231-83D4-DB57C3FF059E",DObject.RootId.ToString()}
                        },
                Access =
                        {
                            new AccessRecord(0, 0, Guid.Empty,
                                new Access
                                {
                                    AccessLevel = (AccessLevel)4,
                                    Inheritance = AccessInheritance.None,
                                    Type = AccessType.Allow
                                })
                        }
            };
            // The personal bin's search criteria differ from the admin bin's only by the
            // deleted-by-me clause; the title key, criteria key and context object id are the same
            // in both.
            personalRecycleBin.SecretInfo = new SecretInfo(parentId: recycleBinFolder.Id, level: 0, modifyDate: now);
            // Children copy the folder's full context, which already ends with the root id, and
            // then append the folder id.
            personalRecycleBin.Context.AddRange(recycleBinFolder.Context);
            personalRecycleBin.Context.Add(recycleBinFolder.Id);

            recycleBinFolder.Children.Add(personalRecycleBin);

            // 7) Дочерний объект 2 — Общая корзина (Все удалённые)
            var adminRecycleBin = new DObject
            {
                Id = Guid.NewGuid(),
                ParentId = recycleBinFolder.Id,
                Created = now,
                ModifiedDate = now,
                TypeId = 1,
                LastChange = nextChangesetId,
                Attributes =
                        {
                            { "SmartFolderTitle 3AE3FFC8-A776-4E61-87D0-FFD8B50CBBA8", adminRecycleBinTitle },
                            { "SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37", "→state InRecycleBin →level 0; →sortby &deletedDate ↑; →contextentireDatabase" },
                            { "SearchContextObjectId 257E6DB2-F3A3-4231-83D4-DB57C3FF059E",DObject.RootId.ToString()}
                        }
            };
            // Unlike the personal bin, this object gets no access records of its own; its
            // SecretInfo, like the personal bin's, names the folder.
            adminRecycleBin.SecretInfo = new SecretInfo(parentId: recycleBinFolder.Id, level: 0, modifyDate: now);
            adminRecycleBin.Context.AddRange(recycleBinFolder.Context);
            adminRecycleBin.Context.Add(recycleBinFolder.Id);

            recycleBinFolder.Children.Add(adminRecycleBin);

            // Parents are saved before children, and the changeset naming exactly these four ids
            // is written last.
            await updateObjectAsync(rootObject);
            await updateObjectAsync(recycleBinFolder);
            await updateObjectAsync(personalRecycleBin);
            await updateObjectAsync(adminRecycleBin);

            var changeset = new DChangeset(nextChangesetId, Guid.NewGuid(), new[] { rootObject.Id, recycleBinFolder.Id, personalRecycleBin.Id, adminRecycleBin.Id });
            await updateChangesetAsync(changeset);
        }

        /// <summary>
        /// Loads an embedded resource of this assembly whose manifest name ends with resourceName;
        /// First throws InvalidOperationException when no name matches.
        /// </summary>
        private static byte[] GetIcon(string resourceName)
        {
            using (var ms = new MemoryStream())
            using (var resourceStream = GetResourceStream(typeof(S20251001_smart_recycle_bin_base).GetTypeInfo().Assembly, resourceName))
            {
                resourceStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            var names = assembly.GetManifestResourceNames();
            // Matching by suffix ignores the namespace prefix in manifest names; if several names
            // end the same way, the first one listed wins.
            return assembly.GetManifestResourceStream(names.First(x => x.EndsWith(resourceName)));
        }
    }
}
