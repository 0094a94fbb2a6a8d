/*
 * Writes small model part databases, builds a search index over them and checks which element ids
 * search sets return. Write stores each revision's nodes in its own committed transaction and then
 * creates the database indexes. Index reads that file back, feeds every unique node's common
 * properties and then every unique attribute entry to the indexer, and opens the resulting index
 * file through the reader service. IndexSearch.Find round-trips each search set through JSON
 * before searching, so the tests exercise the stored form rather than the built object. Each test
 * writes into its own fresh temporary directory, because the database and index file names are the
 * same in every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Bim.Search.Indexer;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Builders;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.SearchExpressions;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.Bim.Search.SDK.Services;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// A model part database written by BimUtils' writer, indexed the way the BIM server indexes a
    /// model part (its nodes' common properties, then their newest attributes), and searched
    /// with a search set that went through its JSON form.
    /// </summary>
    public class BimSearchIndexTests
    {
        /// <summary>
        /// Generated once and shared by every test in the class; the index file name is built from
        /// it, so only the separate directories keep tests from reading each other's files.
        /// </summary>
        private static readonly Guid ModelPartId = Guid.NewGuid();
        private static readonly Guid ProjectId = Guid.NewGuid();

        /// <summary>
        /// Attributes is the params array itself, so a node built with no property sets gets an
        /// empty array rather than null.
        /// </summary>
        private static IfcNode Node(Guid id, Guid parent, string type, string name, params ElementPropertySet[] attributes) =>
            new IfcNode { Guid = id, ParentGuid = parent, Type = type, Name = name, Attributes = attributes };

        /// <summary>
        /// Holds a string-valued FireRating and a double-valued Width under one set name, so the
        /// searches below can use both the String and the Double property data types.
        /// </summary>
        private static ElementPropertySet WallCommon(string fireRating, double width) => new ElementPropertySet
        {
            Name = "Pset_WallCommon",
            Properties = new[]
            {
                new ElementProperty { Name = "FireRating", Value = fireRating },
                new ElementProperty { Name = "Width", Value = width }
            }
        };

        /// <summary>
        /// Each tuple is one revision: its nodes are added inside their own transaction, all
        /// stamped with that revision's time, and committed before the next revision starts.
        /// CreateIndexes runs once, after every revision is in.
        /// </summary>
        private static string Write(string dir, params (DateTime revision, IfcNode[] nodes)[] revisions)
        {
            var path = Path.Combine(dir, "model.bm");
            // The using declaration disposes the writer only when the method returns, after
            // CreateIndexes, so the database file is closed before Index opens it for reading.
            using var writer = new ModelPartDatabaseWriter(path);
            foreach (var (revision, nodes) in revisions)
            {
                using var transaction = writer.BeginTransaction();
                foreach (var node in nodes)
                    writer.AddNode(node, revision);
                transaction.Commit();
            }
            writer.CreateIndexes();
            return path;
        }

        /// <summary>
        /// For each unique node the common properties go in first; then each unique attribute
        /// entry, keyed by element id, adds its property sets to the same element. Reader and
        /// indexer are both disposed before the index file is opened, so searching starts only
        /// after the indexer has finished with it.
        /// </summary>
        private static IndexSearch Index(string dir, string modelPath)
        {
            using (var reader = new ModelPartDatabaseReader(modelPath, new PartialModelPartInfo(ModelPartId)))
            using (var indexer = new ModelPartSearchIndexer(dir, ModelPartId))
            {
                foreach (var node in reader.GetAllUniqueNodes())
                    indexer.IndexProperties(node.Guid, new[] { IndexUtils.GetCommonProperties(node, ModelPartId, "Part A") });
                foreach (var item in reader.GetAllUniqueAttributes())
                    indexer.IndexProperties(item.Key, item.Value);
            }

            // The tests expect the indexer to have written its file into the directory, named as
            // the model part id followed by .indexbm2.
            var indexFile = Path.Combine(dir, $"{ModelPartId}.indexbm2");
            // The service takes a map from model part id to index file; here it has a single
            // entry.
            return new IndexSearch(SearchIndexReaderService.GetSearchIndexService(new Dictionary<Guid, string> { { ModelPartId, indexFile } }));
        }

        /// <summary>
        /// Owns the index reader and disposes it with itself, so each test's using declaration
        /// releases the index file.
        /// </summary>
        private sealed class IndexSearch : IDisposable
        {
            private readonly IModelSearchIndexReader _reader;

            public IndexSearch(IModelSearchIndexReader reader) => _reader = reader;

            /// <summary>
            /// The search set goes through its stored JSON form, as search sets are kept in Pilot.
            /// </summary>
            public Guid[] Find(SearchSetState searchSet)
            {
                var serializer = new SearchSetSerializer();
                var stored = serializer.DeserializeFromJson(serializer.SerializeToJson(searchSet));
                // At most 100 hits are requested, more than any test produces. Ids are sorted so
                // the comparison doesn't depend on the order the index returns them; expected
                // arrays are sorted the same way.
                return _reader.Search(stored, 100).Select(r => r.GlobalIdReadable).OrderBy(g => g).ToArray();
            }

            public void Dispose() => _reader.Dispose();
        }

        /// <summary>
        /// All expressions go into one expressions builder added under a single operator, so And
        /// needs every expression to match and Or needs any one of them.
        /// </summary>
        private static SearchSetState Set(SearchSetLogicalOperator op, params IModelSearchExpression[] expressions)
        {
            var expressionsBuilder = ModelSearchExpressionsBuilder.CreateBuilder();
            foreach (var expression in expressions)
                expressionsBuilder.AddExpression(expression);
            return ModelSearchSetBuilder.CreateBuilder(op).AddExpressions(expressionsBuilder).Build();
        }

        private static string NewDir()
        {
            // The new Guid in the name gives every test its own directory.
            var dir = Path.Combine(Path.GetTempPath(), "wp-bim-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void A_model_part_written_by_BimUtils_is_indexed_and_a_search_set_finds_its_elements()
        {
            var dir = NewDir();
            var outerWall = Guid.NewGuid();
            var innerWall = Guid.NewGuid();
            var door = Guid.NewGuid();
            var model = Write(dir, (new DateTime(2026, 3, 1), new[]
            {
                Node(ProjectId, Guid.Empty, "IfcProject", "Project"),
                Node(outerWall, ProjectId, "IfcWall", "Outer wall", WallCommon("REI60", 0.3)),
                Node(innerWall, ProjectId, "IfcWall", "Inner wall", WallCommon("REI30", 0.12)),
                Node(door, ProjectId, "IfcDoor", "Door")
            }));

            using var index = Index(dir, model);

            // Only the outer wall is an IfcWall with FireRating REI60: the inner wall fails on
            // REI30, and the door has neither the type nor the rating.
            var fireWalls = Set(SearchSetLogicalOperator.And,
                ModelProperty.Type.EqualTo("IfcWall"),
                ModelProperty.WithName("FireRating", "Pset_WallCommon", PropertyDataType.String).EqualTo("REI60"));
            Assert.Equal(new[] { outerWall }, index.Find(fireWalls));

            // The project itself has the empty parent, so only its three children come back.
            var childrenOfProject = Set(SearchSetLogicalOperator.And, ModelProperty.ParentId.EqualTo(ProjectId));
            Assert.Equal(new[] { outerWall, innerWall, door }.OrderBy(g => g), index.Find(childrenOfProject));

            // Width 0.3 passes the 0.2 bound and 0.12 does not, and the door matches by name, so
            // the test expects Contains to find "door" in "Door" regardless of case.
            var thickOrDoor = Set(SearchSetLogicalOperator.Or,
                ModelProperty.WithName("Width", "Pset_WallCommon", PropertyDataType.Double).GreaterThan(0.2),
                ModelProperty.Name.Contains("door"));
            Assert.Equal(new[] { outerWall, door }.OrderBy(g => g), index.Find(thickOrDoor));
        }

        [Fact]
        public void A_search_set_whose_first_item_is_an_empty_group_finds_its_elements()
        {
            var dir = NewDir();
            var wall = Guid.NewGuid();
            var model = Write(dir, (new DateTime(2026, 3, 1), new[]
            {
                Node(ProjectId, Guid.Empty, "IfcProject", "Project"),
                Node(wall, ProjectId, "IfcWall", "Wall"),
                Node(Guid.NewGuid(), ProjectId, "IfcDoor", "Door")
            }));

            using var index = Index(dir, model);

            // NewGroup is opened before any expression is added, so the set's first item is an
            // empty Or group. The type expression added afterwards must still apply, leaving only
            // the wall.
            var builder = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.And);
            builder.NewGroup(SearchSetLogicalOperator.Or);
            var expressions = ModelSearchExpressionsBuilder.CreateBuilder();
            expressions.AddExpression(ModelProperty.Type.EqualTo("IfcWall"));
            builder.AddExpressions(expressions);
            Assert.Equal(new[] { wall }, index.Find(builder.Build()));
        }

        [Fact]
        public void The_index_holds_an_elements_newest_revision()
        {
            var dir = NewDir();
            var wall = Guid.NewGuid();
            // Two revisions of the same element id: the later one renames the wall and raises its
            // rating from REI30 to REI90.
            var model = Write(dir,
                (new DateTime(2026, 3, 1), new[] { Node(wall, ProjectId, "IfcWall", "Wall", WallCommon("REI30", 0.2)) }),
                (new DateTime(2026, 3, 2), new[] { Node(wall, ProjectId, "IfcWall", "Fire wall", WallCommon("REI90", 0.2)) }));

            using var index = Index(dir, model);

            var fireRating = ModelProperty.WithName("FireRating", "Pset_WallCommon", PropertyDataType.String);
            // The older revision's rating finds nothing, while the newer rating and name both find
            // the wall, so only the newest revision is in the index.
            Assert.Empty(index.Find(Set(SearchSetLogicalOperator.And, fireRating.EqualTo("REI30"))));
            Assert.Equal(new[] { wall }, index.Find(Set(SearchSetLogicalOperator.And, fireRating.EqualTo("REI90"))));
            Assert.Equal(new[] { wall }, index.Find(Set(SearchSetLogicalOperator.And, ModelProperty.Name.EqualTo("Fire wall"))));
        }
    }
}
