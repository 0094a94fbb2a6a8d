/*
 * Tests the round trips of type configuration between MetadataSerialezer, ConfigurationSerializer
 * and ConfigurationControl. Each test builds DMetadata in memory with the Type and Attr helpers,
 * writes it to a file in its own temporary folder, then reads or imports it and checks the result.
 * Import merges into a target and leaves the target's type list as it was: types matched by name
 * ignoring case keep their ids, new ones get the next free id, and child references are rewritten
 * to those ids. XML and binary files are told apart by their extension.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Utils;
using Welletec.Pilot.MyAdmin;
using ExportConfigurationService = Welletec.Pilot.MyAdmin.ImportExportConfig.ExportConfigurationService;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // MyAdmin (005): export of a database's types and attributes to a configuration file and its import into another.
    public class MyAdminConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("myadmin-cfg").FullName;

        /// <summary>
        /// Deletes the folder recursively, together with every file a test wrote into it.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// The title is always the name plus " title"; the import test's GetAddedTypes and
        /// GetUpdatedTypes assertions rely on this.
        /// </summary>
        private static MType Type(int id, string name, TypeKind kind, int sort, params MAttribute[] attributes)
        {
            var type = new MType { Id = id, Name = name, Title = name + " title", Kind = kind, Sort = sort };
            type.Attributes.AddRange(attributes);
            return type;
        }

        private static MAttribute Attr(string name, int order) =>
            new MAttribute { Name = name, Title = name, Type = MAttrType.String, DisplaySortOrder = order };

        [Fact]
        public void Exported_types_and_attributes_read_back_and_merge_into_another_database()
        {
            var source = new DMetadata();
            var project = Type(5, "project", TypeKind.User, 2, Attr("code", 0), Attr("name", 1));
            var document = Type(6, "document", TypeKind.User, 1, Attr("title", 0));
            project.Children.Add(6);
            source.Types.AddRange(new[] { project, document, Type(7, "old", TypeKind.User, 0) });
            // The "old" type is marked deleted so the export can be checked to leave it out.
            source.Types[2].IsDeleted = true;

            var file = Path.Combine(_dir, "types" + ConfigurationSerializer.XML_FILE_EXTENSION);
            var serializer = new ConfigurationSerializer();
            new ExportConfigurationService(serializer, source).Export(file);
            var read = serializer.Deserialize(file).Metadata;

            // Only the two live types come back, so read.Types[1] is project, whose attribute
            // order and child id 6 survive the round trip.
            Assert.Equal(new[] { "document", "project" }, read.Types.Select(t => t.Name));
            Assert.Equal(new[] { "code", "name" }, read.Types[1].Attributes.Select(a => a.Name));
            Assert.Equal(new[] { 6 }, read.Types[1].Children);

            // The target holds a system type and an older "project" with an attribute of its own.
            var target = new DMetadata { Version = 3 };
            target.Types.Add(Type(1, "root", TypeKind.System, 0));
            target.Types.Add(Type(2, "Project", TypeKind.User, 1, Attr("name", 0), Attr("budget", 1)));
            var protoFile = Path.Combine(_dir, "types.pilotcfg");
            // The XML result is rewritten in the binary form that ConfigurationControl imports.
            new MetadataSerialezer().Serialize(protoFile, read);

            var control = new ConfigurationControl(new MetadataSerialezer(), target);
            var result = control.Import(protoFile);

            // Import raises the target's version by one: 3 becomes 4.
            Assert.Equal(4, result.Version);
            Assert.Equal(new[] { "document title" }, control.GetAddedTypes());
            // "project" matched the target's "Project" although the case differs, so it counts as
            // updated, not added.
            Assert.Equal(new[] { "project title" }, control.GetUpdatedTypes());
            var merged = result.Types.Single(t => t.Name == "project");
            var added = result.Types.Single(t => t.Name == "document");
            // The matched type keeps the target's id 2; the new type gets 3, the next free id, not
            // its exported id 6.
            Assert.Equal(2, merged.Id);
            Assert.Equal(3, added.Id);
            // The child reference 6 is rewritten to the new id of document.
            Assert.Equal(new[] { added.Id }, merged.Children);
            // Imported attributes come first in display order and the target's own budget follows
            // them.
            Assert.Equal(new[] { "code", "name", "budget" }, merged.Attributes.OrderBy(a => a.DisplaySortOrder).Select(a => a.Name));
            // The result is a separate object: the target still holds its two original types.
            Assert.Equal(2, target.Types.Count);
        }

        [Fact]
        public void Import_keeps_system_sort_places_and_refuses_a_user_type_over_a_system_type()
        {
            var target = new DMetadata();
            target.Types.Add(Type(1, "root", TypeKind.System, 0));
            target.Types.Add(Type(2, "task", TypeKind.System, 1));
            target.Types.Add(Type(3, "folder", TypeKind.User, 5));
            var file = Path.Combine(_dir, "a.pilotcfg");
            var imported = new DMetadata();
            imported.Types.Add(Type(9, "letter", TypeKind.User, 0));
            new MetadataSerialezer().Serialize(file, imported);

            var result = new ConfigurationControl(new MetadataSerialezer(), target).Import(file);
            // System types keep sorts 0 and 1; user types are renumbered after them, so letter (0)
            // becomes 2 and folder (5) becomes 3.
            Assert.Equal(new[] { ("root", 0), ("task", 1), ("letter", 2), ("folder", 3) },
                result.Types.OrderBy(t => t.Sort).Select(t => (t.Name, t.Sort)));

            // "TASK" matches the system type "task" ignoring case, and importing a user type over
            // it throws.
            imported.Types[0].Name = "TASK";
            new MetadataSerialezer().Serialize(file, imported);
            Assert.Throws<InvalidOperationException>(() => new ConfigurationControl(new MetadataSerialezer(), target).Import(file));
        }

        [Fact]
        public void Binary_configuration_file_is_read_by_extension_and_service_kinds_are_written_as_system()
        {
            var metadata = new DMetadata();
#pragma warning disable CS0618
            // TypeKind.Service is obsolete, so its warning is silenced for this one line.
            metadata.Types.Add(Type(4, "svc", TypeKind.Service, 0));
#pragma warning restore CS0618
            var serializer = new ConfigurationSerializer();
            var xml = Path.Combine(_dir, "k.pilotcfx");
            serializer.Serialize(xml, new SConfiguration { Metadata = metadata });
            // An XML round trip writes the Service kind back as System.
            Assert.Equal(TypeKind.System, serializer.Deserialize(xml).Metadata.Types[0].Kind);

            var binary = Path.Combine(_dir, "k" + ConfigurationSerializer.PROTO_FILE_EXTENSION);
            new MetadataSerialezer().Serialize(binary, metadata);
            // The same Deserialize call reads a binary file written by MetadataSerialezer because
            // of its extension.
            Assert.Equal("svc", serializer.Deserialize(binary).Metadata.Types[0].Name);
        }
    }
}
