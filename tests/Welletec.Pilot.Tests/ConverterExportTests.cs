/*
 * Drives the converter's exporters against scripted PDM answers and records what each one sends to
 * the Pilot import API. Each test builds the PDM host as PdmHost proxies that answer calls by
 * name. The test Table stands in for the PDM's result sets, and the api proxy collects the
 * upserted types, states, files, chunks, units and persons for the assertions. Any host or api
 * call a test gives no answer for throws, so each test also pins down which calls its exporter is
 * allowed to make.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.Core;
using FileHelper = Welletec.Pilot.Common.Utils.FileHelper;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using Xunit;
using Answers = System.Collections.Generic.Dictionary<string, System.Func<object[], object>>;
using PdmHost = Welletec.Pilot.Tests.ConverterPluginTests.PdmHost;
using TypeKind = Welletec.Pilot.DataClasses.TypeKind;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// 084's exporters: MetadataExporter makes Pilot types of the PDM's types, their attributes,
    /// states and links; FilesExporter makes files of documents and uploads their content.
    /// </summary>
    public class ConverterExportTests
    {
        /// <summary>A PDM result table: rows of fields by name.</summary>
        private class Table : IPluginDataSet
        {
            /// <summary>
            /// Rows in the order given, and the order in which the exporter reads them.
            /// </summary>
            private readonly List<Dictionary<string, object>> _rows;
            /// <summary>
            /// Cursor over the filtered rows. First and Next move it, and Eof compares it with the
            /// current filtered count.
            /// </summary>
            private int _index;

            public Table(params Dictionary<string, object>[] rows) { _rows = rows.ToList(); }

            // The host keeps only the rows its "_FIELD=value" filter names while Filtered is set.
            private List<Dictionary<string, object>> Rows => !Filtered ? _rows
                : _rows.Where(r => r.TryGetValue(Filter.Split('=')[0], out var v) && v?.ToString() == Filter.Split('=')[1]).ToList();
            /// <summary>
            /// Read as "FIELD=value" and split on '=' each time Rows is read, so a value containing
            /// '=' would not match.
            /// </summary>
            public string Filter { get; set; }
            public bool Filtered { get; set; }
            public int RecordCount => Rows.Count;
            /// <summary>
            /// Counts the fields of the first unfiltered row, and is 0 for an empty table.
            /// </summary>
            public int FieldCount => _rows.FirstOrDefault()?.Count ?? 0;
            public bool Eof => _index >= Rows.Count;
            public void First() => _index = 0;
            public void Next() => _index++;
            /// <summary>
            /// Locate and AsDateTime throw, so a test fails if an exporter uses them.
            /// </summary>
            public bool Locate(string fieldName, object value) => throw new NotSupportedException();
            /// <summary>
            /// Gives null past the end or for a field the row lacks, so a missing field looks the
            /// same as an empty one.
            /// </summary>
            public string AsString(string fieldName) => Eof || !Rows[_index].TryGetValue(fieldName, out var v) ? null : v?.ToString();
            /// <summary>
            /// Convert.ToInt32 accepts both the int and the string ids used in the rows. A missing
            /// field or a read past the end gives 0.
            /// </summary>
            public int AsInteger(string fieldName) => Eof || !Rows[_index].TryGetValue(fieldName, out var v) ? 0 : Convert.ToInt32(v);
            public DateTime AsDateTime(string fieldName) => throw new NotSupportedException();
        }

        /// <summary>
        /// Builds one row from name and value pairs. A duplicate name makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, object> Row(params (string, object)[] fields) => fields.ToDictionary(f => f.Item1, f => f.Item2);

        [Fact]
        public void Pdm_types_become_pilot_types_with_icons_sort_orders_states_and_links()
        {
            // The PDM lists three types. Only Проект has _CANBEPROJECT set, Документ has one
            // attribute (kind 1) and two states (kind 2), and Проект links to Документ (kind 4).
            // Every other type and kind query gets an empty table.
            var main = PdmHost.Create<IAppMain>(new Answers
            {
                ["GetStateList"] = _ => new Table(Row(("_ID", "1"), ("_NAME", "Существует")), Row(("_ID", "2"), ("_NAME", "Проектирование"))),
                ["GetTypeList"] = _ => new Table(
                    Row(("_ID", 10), ("_TYPENAME", "Проект"), ("_DOCUMENT", 0), ("_CANBEPROJECT", 1), ("_ATTRNAME", "#GUID")),
                    Row(("_ID", 11), ("_TYPENAME", "Документ"), ("_DOCUMENT", 1), ("_CANBEPROJECT", 0), ("_ATTRNAME", "#GUID")),
                    Row(("_ID", 12), ("_TYPENAME", "#Файл"), ("_DOCUMENT", 1), ("_CANBEPROJECT", 0), ("_ATTRNAME", "#GUID"))),
                ["GetInfoAboutType"] = a => ((string)a[0], (int)a[1]) switch
                {
                    ("Документ", 1) => new Table(Row(("_NAME", "Обозначение документа"), ("_ATTRTYPE", 1), ("_OBLIGATORY", 1))),
                    ("Документ", 2) => new Table(Row(("_NAME", "Существует")), Row(("_NAME", "Проектирование"))),
                    ("Проект", 4) => new Table(Row(("_NAME", "Документ"), ("_LINKTYPE", "Состав"), ("_DIRECTION", 1))),
                    _ => new Table(),
                },
                ["GetInfoAboutCard"] = _ => new Table(),
            });
            var configurator = PdmHost.Create<IAppConfigurator>(new Answers
            {
                // Both types stand first in the PDM's order: the second gets the next free one.
                ["GetSortTypes"] = _ => new Table(Row(("_NAME", "Проект"), ("_ORDER", 0)), Row(("_NAME", "Документ"), ("_ORDER", 0))),
                ["GetSortTree"] = _ => new Table(),
                ["GetSortTable"] = _ => new Table(),
            });
            // Exposes the two scripted parts through the property getters the exporter reads.
            var app = PdmHost.Create<IAppProvider>(new Answers { ["get_AppMain"] = _ => main, ["get_AppConfigurator"] = _ => configurator });
            var upserted = new List<MType>();
            var states = new List<MUserState>();
            // Records the types and user states in the order they are sent. Both answers return
            // null.
            var api = PdmHost.Create<IImportApi>(new Answers
            {
                ["UpsertType"] = a => { upserted.Add((MType)a[0]); return null; },
                ["UpdateState"] = a => { states.AddRange((IEnumerable<MUserState>)a[0]); return null; },
            });
            var progress = PdmHost.Create<IProgressUpdateListener>(new Answers { ["ProgressUpdated"] = _ => null });
            // Four types already exist, with ids 0 to 3 and the highest Sort of 5, so the new
            // types are expected to take ids 4 and 5 and sorts 6 and 7.
            var info = new DDatabaseImportInfo { Metadata = new DMetadata() };
            info.Metadata.Types.Add(new MType { Id = 0, Name = "Root", Title = "Root" });
            info.Metadata.Types.Add(new MType { Id = 1, Name = "Project_folder", Title = "Project folder" });
            info.Metadata.Types.Add(new MType { Id = 2, Name = "File", Title = "File" });
            info.Metadata.Types.Add(new MType { Id = 3, Name = "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8", Title = "Shortcut", Sort = 5 });

            // The exporter shares the same app with its ImportCache. The progress listener only
            // swallows updates.
            var exporter = new MetadataExporter(info, app, new PluginDataSetExporter(progress), api, new ImportCache(app), progress, true, new ReferenceBook());
            exporter.ExportObjectTypes();

            // The PDM's file type is the predefined File type.
            Assert.Equal(new[] { "Project", "Document", "File", "Root" }, upserted.Select(t => t.Name));
            var project = upserted[0];
            var document = upserted[1];
            // Project takes the first free id, 4, and Sort 6, one past Shortcut's 5, even though
            // the PDM gives it order 0.
            Assert.Equal((4, 6, TypeKind.User, true), (project.Id, project.Sort, project.Kind, project.IsMountable));
            // Document takes id 5 and Sort 7. It has files because _DOCUMENT is 1, and it cannot
            // be mounted because _CANBEPROJECT is 0.
            Assert.Equal((5, 7, true, false), (document.Id, document.Sort, document.HasFiles, document.IsMountable));
            Assert.Equal(Converter.Properties.Resources.Project, project.Icon);
            // The Состав link from Проект to Документ, direction 1, makes Document the project's
            // only child type.
            Assert.Equal(new[] { 5 }, project.Children);
            // Only the type that can be a project is expected under the predefined Root.
            Assert.Equal(new[] { 4 }, info.Metadata.Types[0].Children);

            // "Обозначение документа" becomes Document_code, as the fixed attribute names give.
            // _ATTRTYPE 1 is expected to map to Integer, and _OBLIGATORY 1 to Obligatory.
            var code = document.Attributes.Single(a => a.Name == "Document_code");
            Assert.Equal((MAttrType.Integer, true), (code.Type, code.Obligatory));
            // The two state names from query kind 2 become one UserState attribute named States.
            var stateAttribute = document.Attributes.Single(a => a.Name == "States");
            Assert.Equal((MAttrType.UserState, AttributeUniquenessType.NotUnique), (stateAttribute.Type, stateAttribute.UniquenessType));
            Assert.Contains("<string>Design</string>", stateAttribute.Configuration);
            // Of the two PDM states, only the second is sent as a user state, under the name
            // Design. The same name is written into the attribute's configuration.
            Assert.Equal(new[] { "Design" }, states.Select(s => s.Name));
        }

        [Fact]
        public void A_card_tab_order_of_two_digits_is_read_whole()
        {
            // Every type query gets the same one-row card table, and its one attribute carries its
            // layout in _PROPERTIES.
            var main = PdmHost.Create<IAppMain>(new Answers
            {
                ["GetInfoAboutType"] = _ => new Table(Row(("_NAME", "Карточка документа"))),
                ["GetInfoAboutCard"] = _ => new Table(Row(("_NAME", "Обозначение"), ("_PROPERTIES", "TabOrder=12"))),
            });
            var configurator = PdmHost.Create<IAppConfigurator>(new Answers
            {
                ["GetSortTypes"] = _ => new Table(),
                ["GetSortTree"] = _ => new Table(),
                ["GetSortTable"] = _ => new Table(),
            });
            var app = PdmHost.Create<IAppProvider>(new Answers { ["get_AppMain"] = _ => main, ["get_AppConfigurator"] = _ => configurator });

            // Reads the TabOrder value after '='. The assertion needs all of "12", not just the
            // first digit.
            new ImportCache(app).GetAttrCardSortOrderAndHeight("Обозначение", "Документ", out var sortOrder, out _);

            Assert.Equal(12, sortOrder);
        }
    

        /// <summary>
        /// Reports one file and an existing report. The MD5 lookup and log writes throw, so the
        /// upload path must not touch them.
        /// </summary>
        private class FileReport : IFileReportLogger
        {
            public int FilesCount => 1;
            public bool IsReportExists() => true;
            public Md5 GetMd5(int fileId) => throw new NotSupportedException();
            public void WriteReportLog(int fileId, Guid pilotFileId) => throw new NotSupportedException();
        }

        [Fact]
        public void A_document_becomes_a_file_whose_content_goes_up_in_1_MiB_chunks_before_it_is_archived()
        {
            // Each chunk is recorded as (file body id, chunk length, offset).
            var chunks = new List<(Guid, int, long)>();
            DFileBody archived = null;
            var api = PdmHost.Create<IImportApi>(new Answers
            {
                ["UploadFileChunk"] = a => { chunks.Add(((Guid)a[0], ((byte[])a[1]).Length, (long)a[2])); return null; },
                ["PutFileInArchive"] = a => { archived = (DFileBody)a[0]; return null; },
            });
            // The host answers nothing, so any host call from these two methods would throw in
            // PdmHost.Invoke.
            var exporter = new FilesExporter(PdmHost.Create<IAppProvider>(new Answers()), api, new FileReport());
            // 2 MiB + 5 = 2,097,157 bytes splits into chunks of 1,048,576 at offset 0, 1,048,576
            // at offset 1,048,576, and 5 at offset 2,097,152.
            var content = new byte[2 * 1024 * 1024 + 5];
            // A fixed seed makes the content, and so its MD5, the same on every run.
            new Random(1).NextBytes(content);
            var written = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);

            // The third argument is expected as Created and the fourth as Modified. The stream
            // factory serves the content whose size and MD5 are asserted.
            var file = exporter.GetAnnotationDFile(new DocumentInfo("Annotation_1", () => new MemoryStream(content), written.AddDays(-1), written, written));
            // Uploading takes its own stream, separate from the factory in DocumentInfo.
            exporter.UploadFileToServer(file.Body, new MemoryStream(content));

            Assert.Equal(("Annotation_1", content.LongLength, FileHelper.ComputeMd5(content), written, written.AddDays(-1)),
                (file.Name, file.Body.Size, file.Body.Md5, file.Body.Modified, file.Body.Created));
            Assert.Equal(new[] { (file.Body.Id, 1048576, 0L), (file.Body.Id, 1048576, 1048576L), (file.Body.Id, 5, 2097152L) }, chunks);
            // Archiving is expected to take the same body object that GetAnnotationDFile built.
            Assert.Same(file.Body, archived);
            // A document without its file times is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => exporter.GetAnnotationDFile(new DocumentInfo("a", () => new MemoryStream(), DateTime.MinValue, written, written)));
        }

        [Fact]
        public void Pdm_role_tree_becomes_org_units_and_a_shared_position_is_split_per_person()
        {
            // Two users. Only ivanov has _IS_ADMIN set.
            var main = PdmHost.Create<IAppMain>(new Answers
            {
                ["GetInfoAboutCurrentBase"] = _ => new Table(
                    Row(("_ID_USER", 1), ("_USERNAME", "ivanov"), ("_FULLUSERNAME", "Ivanov"), ("_IS_ADMIN", 1)),
                    Row(("_ID_USER", 2), ("_USERNAME", "petrov"), ("_FULLUSERNAME", "Petrov"), ("_IS_ADMIN", 0))),
            });
            // A chain Org → Dept → Engineer, with the two logins as _TYPE 0 rows under Engineer
            // (id 102). Both people therefore share one position.
            var workFlow = PdmHost.Create<IAppWorkFlow>(new Answers
            {
                ["GetRoleTree"] = _ => new Table(
                    Row(("_ID", 100), ("_NAME", "Org"), ("_TYPE", 3), ("_PARENT", 0)),
                    Row(("_ID", 101), ("_NAME", "Dept"), ("_TYPE", 2), ("_PARENT", 100)),
                    Row(("_ID", 102), ("_NAME", "Engineer"), ("_TYPE", 1), ("_PARENT", 101)),
                    Row(("_ID", 103), ("_NAME", "ivanov"), ("_TYPE", 0), ("_PARENT", 102)),
                    Row(("_ID", 104), ("_NAME", "petrov"), ("_TYPE", 0), ("_PARENT", 102))),
            });
            var app = PdmHost.Create<IAppProvider>(new Answers { ["get_AppMain"] = _ => main, ["get_AppWorkFlow"] = _ => workFlow });
            var units = new List<DOrganisationUnit>();
            var people = new List<DPerson>();
            var api = PdmHost.Create<IImportApi>(new Answers
            {
                ["CreateOrganisationUnit"] = a => { units.Add((DOrganisationUnit)a[0]); return null; },
                ["UpsertPerson"] = a => { people.Add((DPerson)a[0]); return null; },
            });
            var progress = PdmHost.Create<IProgressUpdateListener>(new Answers { ["ProgressUpdated"] = _ => null });
            // The exporter and AnonymousPersonService share this cache.
            var cache = new OrganozationUnitsCache();
            var exporter = new OrganizationUnitsExporter(app, api, new PluginDataSetExporter(progress), cache,
                PdmHost.Create<Common.IExceptionListener>(new Answers()), log4net.LogManager.GetLogger(typeof(ConverterExportTests)), new AnonymousPersonService(cache));

            // The units are cached before Export sends them.
            exporter.CacheOrganizationUnits();
            exporter.Export();

            // A root unit is added with id 0. Org, Dept and Engineer follow as 1 to 3, and the
            // copy of Engineer for the second holder takes 4.
            Assert.Equal(new[] { (0, "root"), (1, "Org"), (2, "Dept"), (3, "Engineer"), (4, "Engineer") }, units.Select(u => (u.Id, u.Title)));
            // The copy is added to Dept's children beside the original, giving [3, 4].
            Assert.Equal(new[] { new[] { 1 }, new[] { 2 }, new[] { 3, 4 } }, units.Take(3).Select(u => u.Children.ToArray()));
            // The first holder keeps the position; the second gets a copy of it under the same department.
            Assert.Equal((1, 2), (units[3].Person, units[4].Person));
            var petrov = people.Single(p => p.Login == "petrov");
            Assert.Equal(new[] { 4 }, petrov.Positions);
            Assert.False(petrov.IsAdmin);
            // petrov belongs to root, Org, Dept and his own copy 4, but not to ivanov's position
            // 3.
            Assert.Equal(new[] { 0, 1, 2, 4 }, petrov.AllOrgUnits.OrderBy(x => x));
            Assert.True(people.Single(p => p.Login == "ivanov").IsAdmin);
        }
    }
}
