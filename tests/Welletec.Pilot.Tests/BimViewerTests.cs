/*
 * Tests for the BIM viewer's model checking, search, remarks filtering, conditions export, camera,
 * versioning, security, placement, unit formatting and style services, run with xUnit. Each test
 * instance builds its own small model in a fresh temporary directory: a project, two walls with
 * Pset_WallCommon properties, and a door. It indexes every node and attribute set, then opens a
 * search index reader over the result. The IDS tests write a file with Ids, turn its applicability
 * facets into an AND search set, round-trip that set through JSON and search the index with it.
 * Other tests replace SDK interfaces with DispatchProxy doubles: Fake answers property getters
 * from name/value pairs, and ModifierCalls records each modifier call. Dispose releases the index
 * reader the constructor opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Bim.Search.Indexer;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Builders;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.Bim.Search.SDK.Services;
using Welletec.Pilot.BimIds;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Search;
using Xbim.InformationSpecifications;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The viewer's model checker (041): an IDS file's applicability facets turned by BimIdsParser into
    /// a search set, run against a model part's search index made by 077's indexer.
    /// </summary>
    public class BimViewerTests : IDisposable
    {
        /// <summary>
        /// Static, so every test instance names its model part and index file with the same id;
        /// each instance still writes into its own directory.
        /// </summary>
        private static readonly Guid ModelPartId = Guid.NewGuid();
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh, uniquely named
        /// temporary directory for the model, the index and any IDS files.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wp-bimv-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Element ids the tests compare search results against; they are new for each instance, so
        /// results from another test's model can never match them.
        /// </summary>
        private readonly Guid _project = Guid.NewGuid(), _fireWall = Guid.NewGuid(), _thinWall = Guid.NewGuid(), _door = Guid.NewGuid();
        /// <summary>
        /// Opened last in the constructor and disposed in Dispose; Find searches through it.
        /// </summary>
        private IModelSearchIndexReader _index;

        /// <summary>
        /// The {0} placeholder in the schema location is filled with the IDS version, so a test can
        /// write a file that declares a version other than 1.0.
        /// </summary>
        private const string Head = "<ids:ids xmlns:ids=\"http://standards.buildingsmart.org/IDS\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" " +
                                    "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://standards.buildingsmart.org/IDS http://standards.buildingsmart.org/IDS/{0}/ids.xsd\">";

        /// <summary>
        /// Writes a complete IDS document with a single specification named "S" for IFC4, whose
        /// applicability holds the given facet XML and whose requirements are empty. It returns the
        /// new file's path.
        /// </summary>
        private string Ids(string applicability, string version = "1.0")
        {
            // A GUID file name per call lets one test write several IDS files side by side.
            var path = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".ids");
            // string.Format only substitutes the version into Head; the rest is appended as is, so
            // braces in the applicability text cannot disturb the formatting.
            File.WriteAllText(path, string.Format(Head, version) + "<ids:info><ids:title>Walls</ids:title></ids:info><ids:specifications>" +
                                    "<ids:specification name=\"S\" ifcVersion=\"IFC4\"><ids:applicability minOccurs=\"0\" maxOccurs=\"unbounded\">" + applicability +
                                    "</ids:applicability><ids:requirements/></ids:specification></ids:specifications></ids:ids>");
            return path;
        }

        /// <summary>
        /// Builds a model node. Its properties, if any, go into a single Pset_WallCommon set; a
        /// node with none gets null attributes rather than an empty set.
        /// </summary>
        private static IfcNode Node(Guid id, Guid parent, string type, string name, params ElementProperty[] wallCommon) =>
            new IfcNode { Guid = id, ParentGuid = parent, Type = type, Name = name, Attributes = wallCommon.Length == 0 ? null : new[] { new ElementPropertySet { Name = "Pset_WallCommon", Properties = wallCommon } } };

        /// <summary>
        /// Writes the model database, then builds the search index from what the database reader
        /// returns. The index therefore holds exactly the nodes and attributes that were stored.
        /// </summary>
        public BimViewerTests()
        {
            var model = Path.Combine(_dir, "model.bm");
            // The writer is disposed before the reader opens the same file, so everything written
            // reaches the file first.
            using (var writer = new ModelPartDatabaseWriter(model))
            {
                using (var transaction = writer.BeginTransaction())
                {
                    // The project has Guid.Empty as its parent, and the other three nodes hang
                    // under it. The fire wall (REI60, width 0.3) and the thin wall (REI30, width
                    // 0.12) differ in both properties, which lets the range, enumeration and
                    // pattern tests each pick a different subset.
                    foreach (var node in new[]
                             {
                                 Node(_project, Guid.Empty, "IfcProject", "Project"),
                                 Node(_fireWall, _project, "IfcWall", "Fire wall", new ElementProperty { Name = "FireRating", Value = "REI60" }, new ElementProperty { Name = "Width", Value = 0.3 }),
                                 Node(_thinWall, _project, "IfcWall", "Thin wall", new ElementProperty { Name = "FireRating", Value = "REI30" }, new ElementProperty { Name = "Width", Value = 0.12 }),
                                 Node(_door, _project, "IfcDoor", "Door")
                             })
                        writer.AddNode(node, new DateTime(2026, 3, 1));
                    // Nodes added inside the transaction are stored only once it commits; indexes
                    // are created after the commit, on the finished data.
                    transaction.Commit();
                }
                writer.CreateIndexes();
            }
            // The reader and the indexer share one using statement, so both are disposed before
            // the index file is opened below.
            using (var reader = new ModelPartDatabaseReader(model, new PartialModelPartInfo(ModelPartId)))
            using (var indexer = new ModelPartSearchIndexer(_dir, ModelPartId))
            {
                // Each node's common properties are indexed under its own GUID, with the part name
                // given as "Part A".
                foreach (var node in reader.GetAllUniqueNodes())
                    indexer.IndexProperties(node.Guid, new[] { IndexUtils.GetCommonProperties(node, ModelPartId, "Part A") });
                // Each attribute entry is indexed under its key, so property sets such as
                // Pset_WallCommon become searchable alongside the common properties.
                foreach (var item in reader.GetAllUniqueAttributes())
                    indexer.IndexProperties(item.Key, item.Value);
            }
            // The index file is named after the model part id with the .indexbm2 extension in the
            // test directory; the zip test below relies on that name too.
            _index = SearchIndexReaderService.GetSearchIndexService(new Dictionary<Guid, string> { { ModelPartId, Path.Combine(_dir, $"{ModelPartId}.indexbm2") } });
        }

        /// <summary>
        /// Closes the index reader. The temporary directory itself stays on disk.
        /// </summary>
        public void Dispose() => _index.Dispose();

        /// <summary>Every applicability facet of the file's specification goes into one AND search set, as the checker's import does.</summary>
        private Guid[] Find(string idsFile) => _index.Search(SearchSet(idsFile), 100).Select(r => r.GlobalIdReadable).OrderBy(g => g).ToArray();

        /// <summary>
        /// Find uses this set with a limit of 100 results and sorts the readable global ids, so
        /// comparisons do not depend on the order the index returns.
        /// </summary>
        private static SearchSetState SearchSet(string idsFile)
        {
            // Single throws unless the file holds exactly one specification, which is always the
            // case for files written by Ids.
            var specification = Xids.Load(new FileInfo(idsFile), null).AllSpecifications().Single();
            // With And, an element must satisfy every facet; for example, the IFCWALL entity plus
            // FireRating REI60 leaves only the fire wall.
            var builder = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.And);
            // The second argument of ParseFacet is null in every call here.
            foreach (var facet in specification.Applicability.Facets)
                BimIdsParser.ParseFacet(facet, null, builder);
            // Serializing to JSON and reading it back means the search runs on a deserialized
            // state, so anything the serializer dropped would change the results.
            var serializer = new SearchSetSerializer();
            return serializer.DeserializeFromJson(serializer.SerializeToJson(builder.Build()));
        }

        /// <summary>
        /// A model with two child model parts and one child of another type. Only the part whose
        /// file snapshot carries an index contributes to the search results.
        /// </summary>
        [Fact]
        public void The_add_ons_model_search_unpacks_the_index_each_model_part_carries_and_leaves_out_a_part_without_one()
        {
            // Packs the index file built by the constructor into a zip, with an entry named after
            // the model part id.
            var zip = Path.Combine(_dir, "part.indexzbm2");
            using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
                System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, Path.Combine(_dir, $"{ModelPartId}.indexbm2"), $"{ModelPartId}.indexbm2");
            // The snapshot's index file is found by its .indexzbm2 name; its content comes from
            // the file provider below.
            var indexFile = Fake.Of<IFile>(("Id", Guid.NewGuid()), ("Name", "model.indexzbm2"));
            // Builds a files snapshot whose Files list holds the given files.
            IFilesSnapshot Files(params IFile[] files) => Fake.Of<IFilesSnapshot>(("Files", new ReadOnlyCollection<IFile>(files)));
            var part = Fake.Of<IDataObject>(("Id", ModelPartId), ("DisplayName", "Part A"), ("ActualFileSnapshot", Files(Fake.Of<IFile>(("Name", "model.bm")), indexFile)));
            // The second part has an empty snapshot, so it has no index to unpack.
            var unprocessed = Fake.Of<IDataObject>(("Id", Guid.NewGuid()), ("DisplayName", "Part B"), ("ActualFileSnapshot", Files()));
            // TypesByChildren maps both parts to type id 1 and a third child to type id 2. The
            // repository below gives the model part type id 1, so only the first two children
            // count as model parts.
            var model = Fake.Of<IDataObject>(("TypesByChildren", new Dictionary<Guid, int> { { part.Id, 1 }, { unprocessed.Id, 1 }, { Guid.NewGuid(), 2 } }));
            // The GetType entry is special-cased in Fake.Invoke because the name clashes with
            // object.GetType. Any type name other than the model part name gets id 3.
            var repository = Fake.Of<IObjectsRepository>(("GetType", (Func<string, IType>)(name => Fake.Of<IType>(("Id", name == BimSystemTypeNames.ModelPart ? 1 : 3)))),
                ("LoadObjectAsync", System.Threading.Tasks.Task.FromResult(model)), ("LoadObjectsAsync", System.Threading.Tasks.Task.FromResult(new[] { part, unprocessed })));

            // The file provider returns the one stream opened on the zip. .Result blocks until the
            // service is built.
            var search = new BimViewer.SDK.Search.ModelSearchManager(repository, Fake.Of<IFileProvider>(("OpenRead", File.OpenRead(zip)))).GetModelSearchServiceAsync(Guid.NewGuid()).Result;
            var ids = Ids("<ids:entity><ids:name><ids:simpleValue>IFCWALL</ids:simpleValue></ids:name></ids:entity>");

            // Both walls are expected, each paired with the model part id; the door and the
            // project are not. Both sides are sorted by element id so order does not matter.
            Assert.Equal(new[] { (ModelPartId, _fireWall), (ModelPartId, _thinWall) }.OrderBy(x => x.Item2),
                search.Search(SearchSet(ids), 100).Select(x => (x.ModelPartId, x.ElementId)).OrderBy(x => x.Item2));
            ((IDisposable)search).Dispose();
        }

        /// <summary>
        /// An IDS file that names both an entity and a property finds only the elements matching
        /// both.
        /// </summary>
        [Fact]
        public void An_IDS_files_applicability_finds_the_model_elements_it_names()
        {
            // Entity IFCWALL matches both walls, and FireRating REI60 narrows the result to the
            // fire wall.
            var ids = Ids("<ids:entity><ids:name><ids:simpleValue>IFCWALL</ids:simpleValue></ids:name></ids:entity>" +
                          "<ids:property dataType=\"IFCLABEL\"><ids:propertySet><ids:simpleValue>Pset_WallCommon</ids:simpleValue></ids:propertySet>" +
                          "<ids:baseName><ids:simpleValue>FireRating</ids:simpleValue></ids:baseName><ids:value><ids:simpleValue>REI60</ids:simpleValue></ids:value></ids:property>");

            // The version found is discarded here; the next test checks it.
            Assert.True(BimIdsParser.IsValidIDSFile(ids, out _));
            Assert.Equal(new[] { _fireWall }, Find(ids));
        }

        /// <summary>
        /// A file declaring 0.9.7 is refused, and the out parameter reports the version read from
        /// the file.
        /// </summary>
        [Fact]
        public void Only_IDS_version_1_0_is_accepted_and_the_version_found_is_told()
        {
            Assert.False(BimIdsParser.IsValidIDSFile(Ids("", "0.9.7"), out var version));
            Assert.Equal("0.9.7", version);
        }

        /// <summary>
        /// Checks the validator used by the import: a valid file gives an empty error string, and
        /// an invalid one lists every reason.
        /// </summary>
        [Fact]
        public void The_import_refuses_a_file_that_is_not_IDS_1_0_or_has_a_specification_without_applicability_and_says_why()
        {
            // A 1.0 file with one entity facet passes validation.
            Assert.True(IdsSchemaValidator.IsValidIDSFile(Ids("<ids:entity><ids:name><ids:simpleValue>IFCWALL</ids:simpleValue></ids:name></ids:entity>"), out var none));
            Assert.Equal("", none);

            // The applicability is empty here, so the version and the missing facet are both
            // reported, each on its own line.
            Assert.False(IdsSchemaValidator.IsValidIDSFile(Ids("", "0.9.7"), out var errors));
            // Splitting on Environment.NewLine shows the messages come in this order: version
            // first, then the specification.
            Assert.Equal(new[] { "IDS version 0.9.7 is not supported, only 1.0.", "Specification 'S' has no applicability facet." },
                errors.Split(Environment.NewLine));

            // Well-formed XML whose root element is not <ids> is also refused.
            var notIds = Path.Combine(_dir, "walls.xml");
            File.WriteAllText(notIds, "<walls/>");
            Assert.False(IdsSchemaValidator.IsValidIDSFile(notIds, out errors));
            Assert.Contains("not <ids>", errors);
        }

        /// <summary>
        /// Each XML Schema restriction in a property value is checked against the two walls' stored
        /// values.
        /// </summary>
        [Fact]
        public void Values_of_a_facet_become_alternatives_ranges_bounds_and_patterns()
        {
            // Every query also includes the IFCWALL entity facet, so the door and project never
            // match.
            var wall = "<ids:entity><ids:name><ids:simpleValue>IFCWALL</ids:simpleValue></ids:name></ids:entity>";
            // Builds a Pset_WallCommon property facet with the given data type, property name and
            // raw value XML.
            string Property(string dataType, string name, string value) =>
                $"<ids:property dataType=\"{dataType}\"><ids:propertySet><ids:simpleValue>Pset_WallCommon</ids:simpleValue></ids:propertySet>" +
                $"<ids:baseName><ids:simpleValue>{name}</ids:simpleValue></ids:baseName><ids:value>{value}</ids:value></ids:property>";

            // Width in (0.12, 0.3]: the lower bound is exclusive, so only the fire wall.
            Assert.Equal(new[] { _fireWall }, Find(Ids(wall + Property("IFCLENGTHMEASURE", "Width",
                "<xs:restriction base=\"xs:double\"><xs:minExclusive value=\"0.12\"/><xs:maxInclusive value=\"0.3\"/></xs:restriction>"))));

            // Two enumerated values: either one matches.
            Assert.Equal(new[] { _fireWall, _thinWall }.OrderBy(g => g), Find(Ids(wall + Property("IFCLABEL", "FireRating",
                "<xs:restriction base=\"xs:string\"><xs:enumeration value=\"REI30\"/><xs:enumeration value=\"REI60\"/></xs:restriction>"))));

            // A pattern is a regular expression over the value.
            Assert.Equal(new[] { _thinWall }, Find(Ids(wall + Property("IFCLABEL", "FireRating",
                "<xs:restriction base=\"xs:string\"><xs:pattern value=\"REI[0-3]0\"/></xs:restriction>"))));
        }

        /// <summary>
        /// Bounds written as "0.12" and "0.3" must still be read with a decimal point when the
        /// current culture uses a comma.
        /// </summary>
        [Fact]
        public void A_range_bound_of_an_IDS_file_reads_the_same_on_a_machine_whose_culture_writes_a_decimal_comma()
        {
            // The same query as the range case above; only the culture differs.
            var wall = "<ids:entity><ids:name><ids:simpleValue>IFCWALL</ids:simpleValue></ids:name></ids:entity>";
            var width = "<ids:property dataType=\"IFCLENGTHMEASURE\"><ids:propertySet><ids:simpleValue>Pset_WallCommon</ids:simpleValue></ids:propertySet>" +
                        "<ids:baseName><ids:simpleValue>Width</ids:simpleValue></ids:baseName><ids:value>" +
                        "<xs:restriction base=\"xs:double\"><xs:minExclusive value=\"0.12\"/><xs:maxInclusive value=\"0.3\"/></xs:restriction></ids:value></ids:property>";
            // The previous culture is saved so the finally block can restore it for whatever runs
            // next on this thread.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // ru-RU writes decimals with a comma, so parsing "0.12" with the current culture would
            // not give 0.12.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                // The expected result equals the invariant-culture one: only the fire wall lies in
                // (0.12, 0.3].
                Assert.Equal(new[] { _fireWall }, Find(Ids(wall + width)));
            }
            finally
            {
                // Restored even when the assertion fails.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// RemarksFilterString equality ignores the order of types and states and treats a null
        /// phrase like an empty one. It still tells apart different sets and phrases.
        /// </summary>
        [Fact]
        public void A_remarks_filter_is_the_same_whatever_the_order_of_its_types_and_states()
        {
            // The remarks list is filtered again only when the filter changed: types and states
            // are sets, and no phrase text is the same as an empty one.
            var open = Guid.NewGuid();
            // The phrase is null here but "" in the filter it is compared with.
            var filter = new RemarksFilterString("wall", null, new[] { 1, 2 }, new[] { open, Guid.Empty });

            // Types {1,2} against {2,1} and states in swapped order still compare equal.
            Assert.Equal(filter, new RemarksFilterString("wall", "", new[] { 2, 1 }, new[] { Guid.Empty, open }));
            // Dropping type 1 makes the filters unequal, so the sets are compared in full, not
            // just for overlap.
            Assert.NotEqual(filter, new RemarksFilterString("wall", "", new[] { 2 }, new[] { Guid.Empty, open }));
            // A different phrase with the same types and states is a different filter.
            Assert.NotEqual(filter, new RemarksFilterString("door", null, new[] { 1, 2 }, new[] { open, Guid.Empty }));
        }

        /// <summary>What the remarks search context offers the grammar: one remark state and one yes/no attribute.</summary>
        private class RemarkPresets : Theme.Controls.SearchBox.Grammar.ISearchExpressionContext
        {
            /// <summary>
            /// Only here to satisfy the interface; no test in this file sets it.
            /// </summary>
            public bool IsInvariantCulture { get; set; }

            /// <summary>
            /// Offers the preset "open" for a remark state argument and "ready" for a yes/no
            /// attribute name, and nothing for other tokens. The first argument is what the
            /// assertions below read back as the token id.
            /// </summary>
            public IEnumerable<Theme.Controls.SearchBox.PresetItems.IPresetItem> GetPresetItems(Theme.Controls.SearchBox.Grammar.IToken target) =>
                target is BimViewer.Viewer.Remarks.Search.Tokens.RemarkStateArgumentToken ? new[] { new Theme.Controls.SearchBox.PresetItems.PresetItem("open", "Open") }
                : target is BimViewer.Tools.Search.BooleanAttributeNameToken ? new[] { new Theme.Controls.SearchBox.PresetItems.PresetItem("ready", "Ready") }
                : new Theme.Controls.SearchBox.PresetItems.IPresetItem[0];

            /// <summary>
            /// Returns the proposed next tokens unchanged, so any token order the grammar itself
            /// allows is accepted.
            /// </summary>
            public IList<Theme.Controls.SearchBox.Grammar.IToken> ValidateNextTokens(Theme.Controls.SearchBox.Grammar.ISearchExpression expression,
                Theme.Controls.SearchBox.Grammar.IToken token, IList<Theme.Controls.SearchBox.Grammar.IToken> nextTokens) => nextTokens;
        }

        /// <summary>
        /// The query is written with the display text "Ready" and the localized yes string, and the
        /// attribute token must resolve to the preset id "ready".
        /// </summary>
        [Fact]
        public void A_remarks_query_filters_on_a_yes_no_attribute()
        {
            // The aliases and the yes string come from resources, so the query matches whichever
            // language the resources are built for.
            var expression = new RemarksSearchExpressionFactory().Parse(
                $"{BimViewer.Properties.Resources.AttributeTokenAlias} Ready: {BimViewer.Properties.Resources.YesString};", new RemarkPresets());

            // On failure, the message shows the expression's own validation text.
            Assert.True(expression.IsValid, expression.GetValidationErrorText());
            // Exactly one boolean attribute name token is expected.
            Assert.Equal("ready", expression.Tokens.OfType<BimViewer.Tools.Search.BooleanAttributeNameToken>().Single().Id);
        }

        /// <summary>
        /// A state written as "Open" resolves to the preset id "open". The trailing "wall" text
        /// does not stop the expression from being valid.
        /// </summary>
        [Fact]
        public void A_remarks_query_filters_on_the_remarks_state()
        {
            var expression = new RemarksSearchExpressionFactory().Parse($"{BimViewer.Properties.Resources.IssueStateTokenAlias} Open; wall", new RemarkPresets());

            Assert.True(expression.IsValid, expression.GetValidationErrorText());
            // Exactly one remark state argument token is expected.
            Assert.Equal("open", expression.Tokens.OfType<BimViewer.Viewer.Remarks.Search.Tokens.RemarkStateArgumentToken>().Single().Id);
        }

        /// <summary>
        /// Traces which change events the dictionary raises for add, same-value set, replace,
        /// missing remove and remove.
        /// </summary>
        [Fact]
        public void The_conditions_wizards_checked_items_tell_each_entry_added_or_removed_once()
        {
            // The export wizard's Move is enabled again on each change of its checked items.
            var items = new ObservableDictionary<Guid, string>();
            // Each event is recorded as "Action Value" so the full sequence can be compared at
            // once.
            var told = new List<string>();
            items.CollectionChanged += (s, e) => told.Add($"{e.Action} {e.Value}");
            var id = Guid.NewGuid();

            items.Add(id, "wall");
            // Assigning the value already stored raises no event, as the expected list shows.
            items[id] = "wall";
            // Replacing a value is reported as Remove of the old value followed by Add of the new
            // one.
            items[id] = "door";
            // Removing an unknown key returns false and raises nothing.
            Assert.False(items.Remove(Guid.NewGuid()));
            Assert.True(items.Remove(id));

            // Four events in total: the same-value assignment and the missing remove add none.
            Assert.Equal(new[] { "Add wall", "Remove wall", "Add door", "Remove door" }, told);
            Assert.Empty(items);
        }

        /// <summary>An SDK object of the repository made of the property values given (test data).</summary>
        public class Fake : DispatchProxy
        {
            /// <summary>
            /// Maps each member name to the value it should return; it is filled right after the
            /// proxy is created.
            /// </summary>
            private Dictionary<string, object> _values;

            /// <summary>
            /// Creates a proxy implementing T whose members answer from the given pairs. A
            /// duplicate name makes ToDictionary throw.
            /// </summary>
            public static T Of<T>(params (string Name, object Value)[] values)
            {
                // DispatchProxy.Create makes an object that both implements T and derives from
                // Fake, which is why the cast through object below works.
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._values = values.ToDictionary(v => v.Name, v => v.Value);
                return proxy;
            }

            /// <summary>
            /// Answers every interface call made on the proxy.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Only the GetType entry is called as a function, with the call's first argument,
                // because GetType takes a name and cannot be answered by a stored value.
                if (method.Name == "GetType")
                    return ((Func<string, IType>)_values["GetType"])((string)args[0]);
                // Strips "get_" so a property getter such as get_Id finds the "Id" entry, while
                // methods are looked up by their plain name. Anything not configured returns
                // default: zero, false or Guid.Empty for value types, null otherwise.
                return _values.TryGetValue(method.Name.Replace("get_", ""), out var value) ? value
                    : method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        /// <summary>
        /// Exports a mix of conditions objects and checks which are kept, how the schema's bounds
        /// and links come out, and which parents are recorded.
        /// </summary>
        [Fact]
        public void The_conditions_export_sorts_checked_objects_by_type_and_keeps_what_they_refer_to()
        {
            // Records each type name looked up, in order; the list's length also supplies the ids.
            var typeNames = new List<string>();
            // Each lookup gets the next id, counting from 1, so every type the provider asks for
            // gets a distinct id.
            var repository = Fake.Of<IObjectsRepository>(("GetType", (Func<string, IType>)(name =>
            {
                typeNames.Add(name);
                return Fake.Of<IType>(("Id", typeNames.Count), ("Name", name));
            })));
            var types = new JournalsTypeProvider(repository);
            // Builds a data object with a fresh id. Missing attributes become an empty dictionary,
            // and each (name, target) pair becomes a relation.
            IDataObject Object(IType type, string name, Guid parent, Dictionary<string, object> attributes = null, params (string, Guid)[] relations) =>
                Fake.Of<IDataObject>(("Id", Guid.NewGuid()), ("ParentId", parent), ("Type", type), ("DisplayName", name),
                    ("Attributes", attributes ?? new Dictionary<string, object>()),
                    ("Relations", new ReadOnlyCollection<IRelation>(relations.Select(r => Fake.Of<IRelation>(("Name", r.Item1), ("TargetId", r.Item2))).ToList())));
            // Three separate root ids, so the model's recorded parents can be told apart.
            Guid schemasRoot = Guid.NewGuid(), setsRoot = Guid.NewGuid(), journalsRoot = Guid.NewGuid();

            // The only search set carrying a searchRequest attribute.
            var walls = Object(types.GetSearchSetType(), "Walls", setsRoot, new Dictionary<string, object> { { "searchRequest", "{walls}" } });
            var unfinished = Object(types.GetSearchSetType(), "Unfinished", setsRoot);
            // The minimum bound is stored as the long 1 and no maximum is set. Both links point to
            // the walls search set.
            var schema = Object(types.GetAnalyticSchemaType(), "Fire rating", schemasRoot, new Dictionary<string, object> { { "minOccures", 1L } },
                ("bimMCApplicability_1", walls.Id), ("bimMCRequirement_1", walls.Id));
            // A collision journal whose two relations both point to the walls set.
            var clashes = Object(types.GetCollisionJournalType(), "Walls x walls", journalsRoot, null, ("bimRelationA", walls.Id), ("bimRelationB", walls.Id));
            // Type id 99 with the name "File" matches none of the types the provider gave out.
            var other = Object(Fake.Of<IType>(("Id", 99), ("Name", "File")), "model.ifc", setsRoot);

            var model = new ExportConditionsService(types).ExportModel(new List<IDataObject> { walls, unfinished, schema, clashes, other }, schemasRoot, setsRoot, journalsRoot);

            // A search set with no request is not moved; the schema keeps its search sets and
            // bounds, a missing bound being -1; an object of no conditions type is left out.
            Assert.Equal(new[] { walls.Id }, model.SearchSetExportModels.Select(m => m.Id));
            // Single: exactly one schema is exported.
            var exported = model.SchemaExportModels.Single();
            // With no maximum stored, MaxOccurs comes out as -1.
            Assert.Equal((AnalyticSchemaType.Schema, 1L, -1L), (exported.ModelType, exported.MinOccurs, exported.MaxOccurs));
            Assert.Equal(new[] { walls.Id }, exported.ApplicabilitySearchSets);
            // The bimRelationA link supplies the journal's Left list.
            Assert.Equal(new[] { walls.Id }, model.CollisionJournalModels.Single().Left);
            Assert.Equal((schemasRoot, setsRoot, journalsRoot), (model.SchemaMainParent, model.SearchSetMainParent, model.JournalMainParent));
        }

        /// <summary>
        /// Compares the obsolete camera wrapper with CameraPosition3 for a point about a million
        /// units from the origin.
        /// </summary>
        [Fact]
        public void The_add_ons_camera_takes_the_view_point_as_pivot_and_only_the_old_form_loses_precision()
        {
            // The renderer's camera as the BIM SDK hands it to add-ons: far from the origin the
            // obsolete single-precision form moves the point, the newer forms keep it and the up direction.
            var camera = new BimUtils.CameraPosition { X = 1000000.3, ViewX = 2000000.7, ViewY = 5, EyeZ = -1, Angle = 45, UpZ = 1 };
#pragma warning disable CS0618
            // The obsolete type is used on purpose, so the CS0618 warning is switched off around
            // this line only.
            var old = new BimViewer.SDK.CameraPosition(camera);
#pragma warning restore CS0618
            // Used through the ICameraPosition3 interface, as add-ons see it.
            Bim.SDK.ICameraPosition3 current = new BimViewer.SDK.CameraPosition3(camera);

            // The pivot is taken from ViewX and ViewY. X stays a double, while EyeZ, Angle and UpZ
            // are compared as floats.
            Assert.Equal((2000000.7, 5d, 1000000.3, -1f, 45f, 1f), (current.PivotX, current.PivotY, current.X, current.EyeZ, current.Angle, current.UpZ));
            // The old form keeps the pivot only as a float. Near 2,000,000 floats are 0.125 apart,
            // so 2000000.7 is held as 2000000.75, and the expected value is cast the same way.
            Assert.Equal((float)2000000.7, old.PivotX);
            // Near 1,000,000 floats are 0.0625 apart, so 1000000.3 becomes 1000000.3125 and no
            // longer equals the double.
            Assert.NotEqual(camera.X, (double)old.X);
        }

        /// <summary>
        /// A part's previous snapshot (day 1) holds two .bm files and an index file; its current
        /// snapshot (day 5) holds one .bm file.
        /// </summary>
        [Fact]
        public void A_model_parts_versions_are_its_bm_files_by_snapshot_and_a_later_snapshot_starts_with_a_rebuild()
        {
            // Builds a file with a fresh id, the given name, and the given day of the month as its
            // creation date.
            IFile File(string name, int day) => Fake.Of<IFile>(("Id", Guid.NewGuid()), ("Name", name), ("Created", new DateTime(2026, 3, day)));
            // Builds a snapshot with the given creation day and files.
            IFilesSnapshot Snapshot(int day, params IFile[] files) =>
                Fake.Of<IFilesSnapshot>(("Created", new DateTime(2026, 3, day)), ("Files", new ReadOnlyCollection<IFile>(files)));
            var sourceFile = Guid.NewGuid();
            // Every version should report this person as creator; the repository's GetPerson
            // returns it.
            var author = Fake.Of<IPerson>();
            // Within the old snapshot, b.bm is listed before a.bm but was created a day later,
            // which tests that files are sorted by creation.
            var part = Fake.Of<IDataObject>(("Id", Guid.NewGuid()), ("RelatedSourceFiles", new ReadOnlyCollection<Guid>(new[] { sourceFile })),
                ("ActualFileSnapshot", Snapshot(5, File("c.bm", 5))),
                ("PreviousFileSnapshots", new ReadOnlyCollection<IFilesSnapshot>(new[] { Snapshot(1, File("b.bm", 2), File("a.bm", 1), File("a.indexbm2", 1)) })));

            // The ".bm" extension filter leaves a.indexbm2 out of the versions.
            var snapshots = new BimViewer.Data.BimModelSource.ModelPartVersionBuilder(part, Fake.Of<IObjectsRepository>(("GetPerson", author)), ".bm").BuildVersions();

            // Oldest snapshot first, its .bm files by creation; only the later snapshot's first file is a rebuild.
            Assert.Equal(new[] { "a.bm", "b.bm", "c.bm" }, snapshots.SelectMany(x => x.Versions).Select(v => v.File.Name));
            // Only c.bm, the first file of the later snapshot, is marked as a rebuild.
            Assert.Equal(new[] { false, false, true }, snapshots.SelectMany(x => x.Versions).Select(v => v.IsRebuild));
            // snapshots[1] is the current snapshot, so the day 1 snapshot comes first.
            Assert.Equal(new DateTime(2026, 3, 5), snapshots[1].SnapshotCreated);
            // Every version carries the part id, the part's single related source file, and the
            // same creator.
            Assert.All(snapshots.SelectMany(x => x.Versions), v => Assert.Equal((part.Id, sourceFile, author), (v.ModelPartId, v.SourceFileId, v.Creator)));
        }

        /// <summary>
        /// InitStorage must block until the repository's subscription delivers the model object.
        /// </summary>
        [Fact]
        public void A_report_waits_for_the_models_storage_until_the_repository_reports_the_model()
        {
            // A Subject lets the test decide when the model object arrives.
            var model = new System.Reactive.Subjects.Subject<IDataObject>();
            var repository = Fake.Of<IObjectsRepository>(("SubscribeObjects", (IObservable<IDataObject>)model));
            // Runs on a thread-pool task because InitStorage blocks, and the test thread must stay
            // free to push the model.
            var opening = System.Threading.Tasks.Task.Run(() => new BimViewer.Reports.ReportModelStorage(repository, null, Guid.NewGuid()).InitStorage());

            // Still unfinished after 300 ms, while no object has been delivered.
            Assert.False(opening.Wait(300));
            // A default Fake data object is enough to release the wait.
            model.OnNext(Fake.Of<IDataObject>());
            // After the object arrives, the task must finish within five seconds.
            Assert.True(opening.Wait(5000));
            Assert.True(opening.Result.IsLoaded);
        }

        /// <summary>
        /// Two builds for the same snapshot, one after the other, both run and both finish without
        /// reporting an error.
        /// </summary>
        [Fact]
        public void A_snapshot_cache_build_that_ends_well_is_awaited_without_error_and_a_later_call_builds_again()
        {
            // The service reports failures through this callback; an empty list means none
            // occurred.
            var errors = new List<Exception>();
            var builds = 0;
            var service = new BimViewer.Data.BimModelSource.BimCacheInitializationService(errors.Add);
            var snapshot = Guid.NewGuid();

            // Wait(5000) returns true only if the first build's task completed in time.
            Assert.True(service.RunSingle(snapshot, () => builds++).Wait(5000));
            // The snapshot id is the same, yet the second call builds again, so a completed build
            // is not reused.
            Assert.True(service.RunSingle(snapshot, () => builds++).Wait(5000));
            // The counter shows both builds ran.
            Assert.Equal(2, builds);
            Assert.Empty(errors);
        }

        /// <summary>
        /// The entries mix an attribute reference, a position id, and two entries the permission
        /// ignores.
        /// </summary>
        [Fact]
        public void An_attributes_edit_permission_names_positions_by_id_and_by_the_objects_org_unit_attributes()
        {
            // "&Owner" names an attribute holding positions, "12" a position; the rest is ignored.
            var permission = new Welletec.Pilot.BimViewer.Security.AttributePermissionInfo(new[] { "&Owner", "12", "x", "" });
            // "Other" is not named by the permission, so its 9 must not appear in the result.
            var attributes = new Dictionary<string, object> { ["Owner"] = new[] { 5, 7 }, ["Other"] = new[] { 9 } };

            // The position 12 comes first, then the Owner attribute's 5 and 7 in their stored
            // order.
            Assert.Equal(new[] { 12, 5, 7 }, permission.ExtractAllOrgUnits(attributes));
            // Packing back keeps only the two entries that were understood.
            Assert.Equal(new[] { "&Owner", "12" }, permission.PackToStringArray());
        }

        /// <summary>
        /// The person holds position 7 and the repository grants ViewEdit. Access depends on the
        /// object's state, and the Owner attribute may be edited only by the positions listed in
        /// the object's Manager attribute.
        /// </summary>
        [Fact]
        public void The_viewers_access_keeps_a_recycled_objects_rights_gives_an_excluded_one_none_and_lets_the_named_positions_edit()
        {
            var person = Fake.Of<IPerson>(("Id", 1), ("AllOrgUnits", new ReadOnlyCollection<int>(new[] { 7 })));
            // GetCurrentAccess answers ViewEdit, so that is the level the security service starts
            // from.
            var security = new Welletec.Pilot.BimViewer.Security.SecurityService(Fake.Of<IObjectsRepository>(
                ("GetCurrentPerson", person), ("GetCurrentAccess", DataClasses.AccessLevel.ViewEdit)));
            // "&Manager" means the positions that may edit Owner are read from the object's
            // Manager attribute.
            var owner = Fake.Of<IAttribute>(("Name", "Owner"), ("EditableForPositionsSource", new[] { "&Manager" }));
            // Builds an object in the given state whose Manager attribute holds one position.
            IDataObject Obj(DataClasses.ObjectState state, int manager) => Fake.Of<IDataObject>(
                ("ObjectStateInfo", Fake.Of<IStateInfo>(("State", state))),
                ("Type", Fake.Of<IType>(("Attributes", new ReadOnlyCollection<IAttribute>(new[] { owner })))),
                ("Attributes", new Dictionary<string, object> { ["Manager"] = new[] { manager } }));

            // An object in the recycle bin keeps the current access.
            Assert.Equal(DataClasses.AccessLevel.ViewEdit, security.CalcAccess(Obj(DataClasses.ObjectState.InRecycleBin, 7)));
            // An excluded object gets no access, even though the person is its manager.
            Assert.Equal(DataClasses.AccessLevel.None, security.CalcAccess(Obj(DataClasses.ObjectState.Excluded, 7)));
            // Manager 7 matches the person's position, so the edit is allowed; manager 8 below
            // does not match.
            Assert.True(security.CanChangeAttribute("Owner", Obj(DataClasses.ObjectState.Alive, 7)));
            Assert.False(security.CanChangeAttribute("Owner", Obj(DataClasses.ObjectState.Alive, 8)));
        }

        /// <summary>
        /// A placement made as the coordination attributes' edit makes it is stored in an
        /// attribute, read back, and applied to a point.
        /// </summary>
        [Fact]
        public void A_model_parts_placement_keeps_its_translation_and_rotation_through_its_attribute_and_turns_points()
        {
            // Made as the coordination attributes' edit makes it, stored and read back as the model part does.
            var placement = ((ModelPartPlacement)ModelPartPlacement.EmptyModelPartPlacement().Clone())
                .SetTranslation(new Vector3d(10, 20, 30)).SetXYZRotation(new Vector3d(0.3, -0.5, 1.2));
            // The string form is what goes into the bim_transformation attribute.
            var stored = ModelPartPlacement.Serializer.SerializeToString(placement);
            var part = Fake.Of<IDataObject>(("Attributes", (IDictionary<string, object>)new Dictionary<string, object> { ["bim_transformation"] = stored }));

            // Reads the placement back the way remarks do.
            var read = BimViewer.Viewer.Remarks.RemarkObjectExtensions.GetTransformationFromAttributes(part);
            // Takes the translation and the XYZ rotation out of the placement read back.
            var (t, r) = (read.GetTranslation(), read.GetXYZRotation());
            // A quarter turn about Z: x' = x·cos − y·sin = 1·0 − 2·1 = −2, y' = x·sin + y·cos =
            // 1·1 + 2·0 = 1, and z stays 3.
            var turned = ModelPartPlacement.EmptyModelPartPlacement().SetXYZRotation(new Vector3d(0, 0, Math.PI / 2)) * new Vector3d(1, 2, 3);

            Assert.Equal(new Vector3d(10, 20, 30), t);
            // Rounded to nine decimals, because converting the rotation back from the stored form
            // can add tiny floating-point differences.
            Assert.Equal(new[] { 0.3, -0.5, 1.2 }, new[] { r.X, r.Y, r.Z }.Select(x => Math.Round(x, 9)));
            Assert.Equal(new[] { -2d, 1, 3 }, new[] { turned.X, turned.Y, turned.Z }.Select(x => Math.Round(x, 9)));
            // A non-zero translation and rotation must not be taken for the identity.
            Assert.False(read.IsIdentity());
        }

        /// <summary>
        /// Checks GetUnitShort for a prefixed unit (millimetre) and an unprefixed one (degree).
        /// </summary>
        [Fact]
        public void The_viewers_placement_units_are_coded_as_the_ifc_parser_codes_units()
        {
            // Kind in the high byte, the prefix's power of ten in the low one (milli = -3 = 0xFD).
            Assert.Equal((short)((short)Bim.ParserIfc.IfcParsingContext.BimUnit.Metre << 8 | 0xFD),
                BimViewer.Converters.IfcAttributeFormatter.GetUnitShort(UnitPrefix.ENUM_MILLI, BimViewer.Converters.Unit.Meter));
            // No prefix leaves the low byte zero.
            Assert.Equal((short)((short)Bim.ParserIfc.IfcParsingContext.BimUnit.Degree << 8),
                BimViewer.Converters.IfcAttributeFormatter.GetUnitShort(BimViewer.Converters.Unit.Angle));
        }

        /// <summary>
        /// The row text depends on the unit code, the value's type, and the localized resources.
        /// </summary>
        [Fact]
        public void A_property_row_shows_its_value_with_its_units_prefix_and_name_and_a_yes_no_value_as_text()
        {
            // A length in millimetres coded as the IFC parser codes it, a yes/no value, a value without unit.
            var length = new ElementProperty { Name = "Width", Value = 12.5, Unit = BimViewer.Converters.IfcAttributeFormatter.GetUnitShort(UnitPrefix.ENUM_MILLI, BimViewer.Converters.Unit.Meter) };
            // The yes/no value is wrapped in a DValue with BoolValue set.
            var flag = new ElementProperty { Name = "IsExternal", Value = new DataClasses.DValue { BoolValue = true } };
            var plain = new ElementProperty { Name = "Mark", Value = "A1" };

            // {12.5} is formatted with the current culture, so the expected text uses the same
            // decimal separator as the row. The unit text is the localized milli prefix followed
            // by the metre name.
            Assert.Equal($"{12.5} {BimViewer.Properties.Resources.SiUnitPrefixMilli}{BimViewer.Properties.Resources.SiUnitMetre}",
                new BimViewer.Viewer.ObjectsBrowser.ObjectProperties.ObjectPropertyItem(length, "Pset").PropertyValue);
            // A true yes/no value is shown as the localized yes string.
            Assert.Equal(BimViewer.Properties.Resources.YesString, new BimViewer.Viewer.ObjectsBrowser.ObjectProperties.ObjectPropertyItem(flag, "Pset").PropertyValue);
            // A value without a unit is shown as is.
            Assert.Equal("A1", new BimViewer.Viewer.ObjectsBrowser.ObjectProperties.ObjectPropertyItem(plain, "Pset").PropertyValue);
        }
        /// <summary>
        /// Edits a style that has three links, passing two new links and one changed link. It
        /// checks which links are removed and which are created.
        /// </summary>
        [Fact]
        public void Editing_a_style_keeps_its_unchanged_links_and_replaces_a_dropped_or_recoloured_one()
        {
            // Links as the style dialog writes them: "bimStyleRelation:" + "A,R,G,B:Hidden".
            var repository = Fake.Of<IObjectsRepository>(("GetType", (Func<string, IType>)(name => Fake.Of<IType>(("Name", name)))));
            // Kept keeps its colour, recoloured changes colour, dropped is not in the new list,
            // and added is new.
            Guid kept = Guid.NewGuid(), recoloured = Guid.NewGuid(), dropped = Guid.NewGuid(), added = Guid.NewGuid();
            // Each link has a fresh id, and its name is the relation prefix followed by the colour
            // and hidden flag.
            IRelation Link(Guid target, string linkType) => Fake.Of<IRelation>(("Id", Guid.NewGuid()), ("TargetId", target), ("Name", "bimStyleRelation:" + linkType));
            var style = Fake.Of<IDataObject>(("Id", Guid.NewGuid()), ("Relations", new ReadOnlyCollection<IRelation>(new[]
                { Link(kept, "255,255,0,0:False"), Link(recoloured, "255,255,0,0:False"), Link(dropped, "255,0,0,255:True") })));
            // The modifier records its calls instead of changing anything.
            var modifier = ModifierCalls.Of(out var calls);

            // The new list keeps kept's link text exactly, changes only recoloured's colour, and
            // adds a hidden link for added.
            new BimViewer.Viewer.BimStyles.BimStylesService(repository, modifier).EditStyle("Walls", false,
                new List<(Guid, string)> { (kept, "255,255,0,0:False"), (recoloured, "255,0,255,0:False"), (added, "255,0,0,255:True") }, style);

            // Only recoloured and dropped are removed; a link whose text is unchanged is left
            // alone. The removed relation is the second argument of RemoveLink.
            Assert.Equal(new[] { recoloured, dropped }.OrderBy(g => g), calls.Where(c => c.Method == "RemoveLink").Select(c => ((IRelation)c.Args[1]).TargetId).OrderBy(g => g));
            // Only recoloured (with its new colour) and added are created, with the full relation
            // names. The new relation is the first argument of CreateLink.
            Assert.Equal(new[] { (recoloured, "bimStyleRelation:255,0,255,0:False"), (added, "bimStyleRelation:255,0,0,255:True") }.OrderBy(l => l.Item1),
                calls.Where(c => c.Method == "CreateLink").Select(c => (((IRelation)c.Args[0]).TargetId, ((IRelation)c.Args[0]).Name)).OrderBy(l => l.Item1));
        }

        /// <summary>
        /// A remark whose element id attribute is null gives Guid.Empty; one holding a GUID string
        /// gives that GUID.
        /// </summary>
        [Fact]
        public void A_remark_tied_to_no_element_has_the_empty_element_id()
        {
            // A remark whose element id attribute is there but empty, next to one tied to an element.
            var element = Guid.NewGuid();
            // Builds a remark whose bimObjectId attribute holds the given value.
            IDataObject Remark(object id) => Fake.Of<IDataObject>(("Attributes", (IDictionary<string, object>)new Dictionary<string, object> { ["bimObjectId"] = id }));

            Assert.Equal(Guid.Empty, BimViewer.Viewer.Remarks.RemarkObjectExtensions.GetIfcNodeIdFromAttributes(Remark(null)));
            // The id is stored as a string and parsed back into the same Guid.
            Assert.Equal(element, BimViewer.Viewer.Remarks.RemarkObjectExtensions.GetIfcNodeIdFromAttributes(Remark(element.ToString())));
        }

        /// <summary>An object modifier that only notes the calls made to it (test double).</summary>
        public class ModifierCalls : DispatchProxy
        {
            /// <summary>
            /// The calls in the order they arrived, each with its method name and arguments.
            /// </summary>
            private List<(string Method, object[] Args)> _calls;

            /// <summary>
            /// Hands the call list out through the out parameter, so the test can read it after the
            /// service has run.
            /// </summary>
            public static IObjectModifier Of(out List<(string Method, object[] Args)> calls)
            {
                var proxy = Create<IObjectModifier, ModifierCalls>();
                // The same list is stored in the proxy and returned to the caller, so calls
                // recorded later show up in it.
                calls = ((ModifierCalls)(object)proxy)._calls = new List<(string Method, object[] Args)>();
                return proxy;
            }

            /// <summary>
            /// Records the call, then answers without doing anything else.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                _calls.Add((method.Name, args));
                // Methods returning an object builder get a Fake builder so chained calls can
                // continue; every other method gets null.
                return method.ReturnType == typeof(IObjectBuilder) ? Fake.Of<IObjectBuilder>() : null;
            }
        }
    }
}
