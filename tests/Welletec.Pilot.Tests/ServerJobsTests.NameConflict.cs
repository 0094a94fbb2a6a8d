using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public sealed partial class ServerJobsTests
    {
        /// <summary>
        /// Project items whose titles differ only by letter case under one parent: the server's
        /// ConflictNameChangeHandler (DatabaseLogic's handler list) renames the one created later,
        /// whether that is the item being saved or the sibling already stored, numbering the
        /// "[Conflicted]" suffix past the titles the parent holds.
        /// </summary>
        [Fact]
        public async Task A_project_item_named_as_a_sibling_but_for_letter_case_is_renamed_if_created_later()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var client = await ConnectAsync();
            await client.GetAuthenticationAsyncApi().LoginWithIdentityAsync(Database, PersonLogin, PersonPassword.EncryptAes(), null);
            var server = client.GetServerAsyncApi();
            await server.OpenDatabaseAsync();
            var metadata = await server.GetMetadataAsync(0);

            async Task<DObject> CreateAsync(string title, DateTime created)
            {
                var root = (await server.GetObjectsAsync(new[] { DObject.RootId })).Single();
                var (item, changeset) = NewProject(metadata, root, person.Id, title);
                item.Created = created;
                await server.ChangeAsync(changeset);
                return item;
            }
            async Task<string> TitleAsync(DObject item) =>
                (await server.GetObjectsAsync(new[] { item.Id })).Single().Attributes["$Title"].StrValue;

            var now = DateTime.UtcNow;
            var first = await CreateAsync("Plan", now.AddMinutes(-2));
            var later = await CreateAsync("plan", now);
            Assert.Equal("Plan", await TitleAsync(first));
            Assert.Equal("plan [Conflicted]", await TitleAsync(later));

            var earliest = await CreateAsync("PLAN", now.AddMinutes(-5));
            Assert.Equal("PLAN", await TitleAsync(earliest));
            Assert.Equal("Plan [Conflicted 2]", await TitleAsync(first));
        }
    }
}
