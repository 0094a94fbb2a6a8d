/*
 * Builds a small search index in a temporary folder and checks that a query written with the
 * client's query builder, then parsed with the index's own analyzer, finds exactly the object it
 * should. The first test fills the index with near misses that each fail one condition. The second
 * writes a floating-point range under one culture and parses it under another, so the query text
 * must not depend on the current culture's decimal separator.
 */
using System;
using System.Globalization;
using System.IO;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class SearchQueryTests
    {
        /// <summary>
        /// Each call gets a fresh Guid, so objects with equal attributes are still separate entries
        /// in the index; the object always sits directly under the root.
        /// </summary>
        private static DObject Doc(int typeId, string name, long sheets, ObjectState state = ObjectState.Alive)
        {
            var obj = new DObject { Id = Guid.NewGuid(), TypeId = typeId, ParentId = DObject.RootId };
            obj.Attributes["name"] = name;
            obj.Attributes["sheets"] = sheets;
            obj.StateInfo.SetState(state, 1, 1);
            return obj;
        }

        [Fact]
        public void Client_queries_are_parsed_by_the_server_and_find_the_matching_objects()
        {
            var dir = Path.Combine(Path.GetTempPath(), "wp-index-" + Guid.NewGuid().ToString("N"));
            var index = new SearchIndex(dir, false);
            // Only this object meets all three conditions; each of the next four misses exactly
            // one: type 13, 40 sheets outside 1..10, a name without the word, or a copy in the
            // recycle bin that the Alive state filter leaves out.
            var wanted = Doc(12, "Drawing of hall", 4);
            index.Update(new DChange { New = wanted });
            index.Update(new DChange { New = Doc(13, "Drawing of hall", 4) });
            index.Update(new DChange { New = Doc(12, "Drawing of hall", 40) });
            index.Update(new DChange { New = Doc(12, "Specification", 4) });
            index.Update(new DChange { New = Doc(12, "Drawing of hall", 4, ObjectState.InRecycleBin) });

            // The condition uses the lowercase word "drawing", and the test expects it to match
            // the name "Drawing of hall".
            var (query, _) = QueryBuilderFactory.CreateObjectQueryBuilder(new[] { ObjectState.Alive })
                .Must(ObjectFields.TypeId.Be(12))
                .Must(AttributeFields.String("name").Be("drawing"))
                .Must(AttributeFields.Integer("sheets").BeInRange(1, 10))
                .Build();
            var result = index.Search(query.ParseQuery(index.Analyzer), null, null, null, 10);

            index.Dispose();
            Directory.Delete(dir, true);

            Assert.Equal(new[] { wanted.Id }, result);
        }

        [Fact]
        public void Double_range_written_in_one_culture_finds_the_object_when_parsed_in_another()
        {
            var dir = Path.Combine(Path.GetTempPath(), "wp-index-" + Guid.NewGuid().ToString("N"));
            var index = new SearchIndex(dir, false);
            var wanted = Doc(12, "Beam", 1);
            wanted.Attributes["weight"] = 2.0;
            index.Update(new DChange { New = wanted });
            // The current culture is saved so the finally block can restore it for later tests on
            // this thread.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // Both directions run because en-US writes 1.5 with a point and de-DE writes 1,5
                // with a comma, so a culture-formatted range would break one of the pairings.
                foreach (var (writer, reader) in new[] { ("en-US", "de-DE"), ("de-DE", "en-US") })
                {
                    CultureInfo.CurrentCulture = new CultureInfo(writer);
                    var (query, _) = QueryBuilderFactory.CreateObjectQueryBuilder(new[] { ObjectState.Alive })
                        .Must(AttributeFields.Double("weight").BeInRange(1.5, 2.5))
                        .Build();
                    CultureInfo.CurrentCulture = new CultureInfo(reader);
                    Assert.Equal(new[] { wanted.Id }, index.Search(query.ParseQuery(index.Analyzer), null, null, null, 10));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                index.Dispose();
                Directory.Delete(dir, true);
            }
        }
    }
}
