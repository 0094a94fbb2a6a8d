/*
 * Update script to version 20150909 that adds Report and Report folder types and creates the
 * report root object, in the same order as S20150615. It numbers the types after the current
 * maximum id and sort and appends those not yet present by name. It then raises the version and
 * saves, and writes the root only if its id is still free.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150909 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20150909; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var objectSelector = new ObjectSelectorOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))

            {
                var meta = await metadataSelector.SelectAsync();

                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                // Max throws on an empty type list, so at least one type must exist.
                var typeId = meta.Types.Max(t => t.Id);
                var sort = meta.Types.Max(t => t.Sort);

                // Both types take an id and a sort position even when one is skipped because its
                // name exists.
                foreach (var type in GetReportTypes(ref sort, ref typeId))
                {
                    // Если не нашли, значит еще не добавлен
                    if (!meta.Types.Any(x => x.Name == type.Name))
                    {
                        meta.Types.Add(type);
                    }
                }

                meta.Version++;
                await metadataUpdater.UpdateAsync(meta);

                var rootModel = GetReportObjectRoot(meta);
                // Checking for an existing object keeps a rerun from replacing the root.
                if (await objectSelector.SelectAsync(rootModel.Id) == null)
                {
                    await objectUpdater.UpdateAsync(rootModel);
                }
            }
        }
        /// <summary>
        /// The root takes DObject.ReportRootId and the report folder type's id. First throws if the
        /// metadata lacks that type, and unlike the extension root, no access record is added.
        /// </summary>
        public static DObject GetReportObjectRoot(DMetadata metadata)
        {
            // The attribute key equals the name attribute of the report folder type in
            // GetReportTypes.
            return new DObject
            {
                Id = DObject.ReportRootId,
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "Report_Folder_F2CC6F1D-70E1-4E9B-B32F-BEB3E991318F").Id,
                Created = DateTime.UtcNow,
                Attributes =
                    {["Report_folder_name_BDBDEDD1-BFCB-4E2C-BE44-3E4BEBBB58F9"] = "Root"}
            };
        }

        /// <summary>
        /// Builds the two types with consecutive ids and sort positions taken through the ref
        /// counters.
        /// </summary>
        public static IEnumerable<MType> GetReportTypes(ref int currentSort, ref int lastTypeId)
        {
            var report = new MType
            {
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Title = "Report",
                Name = "Report_6088AF81-061E-456E-9225-CF65B7B25368",
                Kind = TypeKind.Service,
                HasFiles = true,
                Icon = IconLoader.LoadIcon("report.svg"),
                Attributes = {
                    new MAttribute {
                        Title = "Name",
                        Name = "Report_name_D745D627-E7CD-4E3A-B30E-F9EDC1A09D77",
                        Type = MAttrType.String,
                        ShowInTree = true,
                        Obligatory = true
                    }
                }
            };

            // The folder's id is assigned before Children is filled. So a lastTypeId of 60 on
            // entry gives Report 61 and the folder 62, and Children lists 62 and 61: the folder
            // itself and Report.
            var reportFolder = new MType
            {
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Title = "Report folder",
                Name = "Report_Folder_F2CC6F1D-70E1-4E9B-B32F-BEB3E991318F",
                Kind = TypeKind.Service,
                Icon = IconLoader.LoadIcon("report_folder.svg"),
                Attributes = {
                        new MAttribute {
                            Title = "Name",
                            Name = "Report_folder_name_BDBDEDD1-BFCB-4E2C-BE44-3E4BEBBB58F9",
                            Type = MAttrType.String,
                            ShowInTree = true,
                            Obligatory = true
                        },
                    },
                Children = {
                    lastTypeId,
                    lastTypeId - 1
                }

            };

            return new[] { report, reportFolder };
        }
    }
}
