/*
 * Checks that markups stored as a versioned compact collection and turned into bytes by
 * ProtoSerializer come back from DocumentMarkupsSerializer as one flat list, in stored order, each
 * markup carrying the version of the group it sat in. Every test builds a CompactMarkupCollection,
 * passes it through Store, and hands the bytes to a reader. The last test reads the bytes with
 * MarkupSerializer and checks that GetLatestVersion still gives the same group after its version
 * is overwritten.
 */
using System.IO;
using Welletec.Pilot.Client.Xps.SdkObjects;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses.Markups;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 038's document markups for plug-ins: a document's markups attribute (the compact, versioned
    // form the client stores through Common's ProtoSerializer) is read by the client's
    // DocumentMarkupsSerializer into the SDK's flat list.
    public class ClientFilesJobsTests
    {
        /// <summary>
        /// ToArray copies everything written whatever the stream's position, so the stream needs no
        /// rewind before returning.
        /// </summary>
        private static byte[] Store(CompactMarkupCollection collection)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, collection);
                return stream.ToArray();
            }
        }

        [Fact]
        public void StoredMarkupsOfSeveralVersionsAreReadFlatEachWithItsVersion()
        {
            var bytes = Store(new CompactMarkupCollection(new[]
            {
                new CompactMarkupVersion(3, new[] { new CompactMarkup { Id = 1, Page = 0, Subtype = MarkupSubtype.Ink, Points = new[] { 1f, 2f, 3f, 4f } } }),
                new CompactMarkupVersion(7, new[]
                {
                    new CompactMarkup { Id = 2, Page = 1, Subtype = MarkupSubtype.FreeText, TextContent = "Check", ColorRgb = -1 },
                    new CompactMarkup { Id = 3, Page = 2, Subtype = MarkupSubtype.Rectangle, X = 5, W = 10 }
                })
            }));

            var markups = new DocumentMarkupsSerializer().DeserializeMarkups(bytes);

            Assert.Equal(new[] { 1, 2, 3 }, new[] { markups[0].Id, markups[1].Id, markups[2].Id });
            // Each markup takes the version of its group: Id 1 sits in version 3, while Ids 2 and
            // 3 both sit in version 7, giving 3, 7, 7.
            Assert.Equal(new long[] { 3, 7, 7 }, new[] { markups[0].Version, markups[1].Version, markups[2].Version });
            Assert.Equal(MarkupSubtype.Ink, markups[0].Subtype);
            Assert.Equal(new[] { 1f, 2f, 3f, 4f }, markups[0].Points);
            Assert.Equal(MarkupSubtype.FreeText, markups[1].Subtype);
            Assert.Equal("Check", markups[1].TextContent);
            Assert.Equal(-1, markups[1].ColorRgb);
            // The rectangle never set Points, so the expected null shows that absent fields are
            // not filled with empty arrays.
            Assert.Null(markups[2].Points);
            Assert.Equal(10f, markups[2].W);
        }

        [Fact]
        public void NoStoredVersionsGiveNoMarkups()
        {
            // A collection with no versions still serializes, and reading it is expected to give
            // an empty list.
            Assert.Empty(new DocumentMarkupsSerializer().DeserializeMarkups(Store(new CompactMarkupCollection())));
        }

        [Fact]
        public void TheLatestMarkupVersionStaysTheLatestOnceRenumberedToZero()
        {
            // 038's ClientFileSaver.GetMarkupString (the export, in the desktop library) renumbers
            // the stored collection's latest version to 0 in place, then packs GetLatestVersion().
            var saved = MarkupSerializer.Deserialize(Store(new CompactMarkupCollection(new[]
            {
                new CompactMarkupVersion(100, new[] { new CompactMarkup { Id = 1, Subtype = MarkupSubtype.Rectangle, W = 1 } }),
                new CompactMarkupVersion(300, new[] { new CompactMarkup { Id = 3, Subtype = MarkupSubtype.Rectangle, W = 3 } }),
                new CompactMarkupVersion(200, new[] { new CompactMarkup { Id = 2, Subtype = MarkupSubtype.Rectangle, W = 2 } })
            })));

            // The versions are stored out of order (100, 300, 200), so the latest is 300. After it
            // is set to 0 it holds the smallest number, yet the test expects the group holding Id
            // 3 to be returned.
            saved.GetLatestVersion().Version = 0;

            Assert.Equal(3, Assert.Single(saved.GetLatestVersion().Markups).Id);
        }
    }
}
