/*
 * Adds a Report type and a Report folder type to the metadata where types of those names are
 * missing, saves the metadata as version 20150909, and then creates the report root folder object.
 * GetReportTypes allots ids and sort positions after the current maxima, the types are appended by
 * name, the version is raised and saved. GetReportObjectRoot then finds the folder type by name in
 * that metadata. The root object is written only if its fixed id is not taken.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Linq;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20150909 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get
            {
                return 20150909;
            }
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
                
                // Max throws on an empty type list; e.g. max id 60 and max sort 20 give Report id
                // 61, sort 21 and the folder id 62, sort 22.
                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);
                var pluginTypes = GetReportTypes(ref currentSort, ref lastTypeId);

                // добавление типов, если их нет
                foreach (var type in pluginTypes)
                {
                    // Only the name decides; a type already present keeps its own id, and the
                    // counters advanced for the skipped one leave a gap.
                    if (meta.Types.Any(x => x.Name == type.Name))
                        continue;
                    meta.Types.Add(type);
                }

                meta.Version++;
                await metadataUpdater.UpdateAsync(meta);

                // Must follow the append above, since First fails if the folder type name is not
                // in meta.
                var obj = GetReportObjectRoot(meta);
                // An existing object under ReportRootId is left as is.
                if (null == await objectSelector.SelectAsync(obj.Id))
                    await objectUpdater.UpdateAsync(obj);
            }
        }

        /// <summary>
        /// Создает корневой объект отчетной системы
        /// </summary>
        public static DObject GetReportObjectRoot(DMetadata metadata)
        {
            // No access record is added here, unlike the extension root; the id is the fixed
            // DObject.ReportRootId and the creator id is 0.
            var obj = new DObject
            {
                Id = DObject.ReportRootId,
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "Report_Folder_F2CC6F1D-70E1-4E9B-B32F-BEB3E991318F").Id,
                Created = DateTime.UtcNow
            };
            // The key is the Name of the folder type's attribute defined in GetReportTypes.
            obj.Attributes["Report_folder_name_BDBDEDD1-BFCB-4E2C-BE44-3E4BEBBB58F9"] = (DValue)"Root";
            return obj;
        }

        public static IEnumerable<MType> GetReportTypes(ref int currentSort, ref int lastTypeId)
        {
            var reportType = new MType
            {
                Title = "Report",
                Name = "Report_6088AF81-061E-456E-9225-CF65B7B25368",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.SERVICE,
                HasFiles = true,
                Icon = IconLoader.LoadIcon("report.svg")
            };

            reportType.Attributes.Add(new MAttribute
            {
                Title = "Name",
                Name = "Report_name_D745D627-E7CD-4E3A-B30E-F9EDC1A09D77",
                Type = MAttrType.attrString,
                ShowInTree = true,
                Obligatory = true
            });

            var reportFolder = new MType
            {
                Title = "Report folder",
                Name = "Report_Folder_F2CC6F1D-70E1-4E9B-B32F-BEB3E991318F",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.SERVICE,
                Icon = IconLoader.LoadIcon("report_folder.svg")
            };

            // The folder name is obligatory and shown in the tree; its key matches the one
            // GetReportObjectRoot fills with Root.
            reportFolder.Attributes.Add(new MAttribute
            {
                Title = "Name",
                Name = "Report_folder_name_BDBDEDD1-BFCB-4E2C-BE44-3E4BEBBB58F9",
                Type = MAttrType.attrString,
                ShowInTree = true,
                Obligatory = true,
            });

            reportFolder.Children.Add(reportFolder.Id); // type can be child of himself
            reportFolder.Children.Add(reportType.Id); // type report file is child of report folder
            return new[] { reportType, reportFolder };
        }
    }
}
