/*
 * Tests the import API against the server the base class starts, using its folders, database name
 * and login constants. The first test depends on its order of steps: authorization comes before
 * StartImport, the type is upserted before the object that refers to it, and only after
 * FinishImport is the database awaited, given a person and opened through the ordinary server and
 * search APIs. The second test shows that after a refused authorization StartImport fails and
 * nothing is created on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public sealed partial class ServerJobsTests
    {
        /// <summary>
        /// The converter's export (084 ConnectionManager, Exporter) through HttpPilotClient.GetImportApi:
        /// the root administrator authorizes, an import into a new database starts, a type and an
        /// object are upserted and the import finishes; a person then reads the object from that
        /// database through the server API and finds it by a search on its title.
        /// </summary>
        [Fact]
        public async Task The_converter_imports_a_type_and_an_object_into_a_new_database_that_a_person_then_reads()
        {
            var import = (await ConnectAsync()).GetImportApi();
            import.RootAuthorize(AdminLogin, AdminPassword.EncryptAes(), false);
            var info = import.StartImport(Database, Path.Combine(_folder, "Databases"), ArchiveFolder);

            // The type is a clone of the existing folder type, with an id and sort order one past
            // the current maxima so it clashes with none (ids 1..30 give id 31).
            var type = info.Metadata.Types.Single(t => t.Name == "Project_folder").Clone();
            type.Id = info.Metadata.Types.Max(t => t.Id) + 1;
            type.Sort = info.Metadata.Types.Max(t => t.Sort) + 1;
            type.Name = "imported_folder";
            import.UpsertType(type);
            // The context holds the root as the object's only ancestor, as it does for other
            // objects made directly under the root.
            var imported = new DObject { Id = Guid.NewGuid(), TypeId = type.Id, ParentId = DObject.RootId, CreatorId = 1, Created = DateTime.UtcNow };
            imported.Attributes["$Title"] = "Imported A";
            imported.Context.Add(DObject.RootId);
            import.UpsertObject(imported);
            import.FinishImport(false);

            var admin = await LoginAdministratorAsync();
            // FinishImport does not leave the database ready at once, so it is polled until it has
            // launched before a person is added.
            Assert.Equal(DatabaseState.Launched, await WaitStartedAsync(admin, Database));
            await AddPersonAsync(admin, Database);
            var client = await ConnectAsync();
            await client.GetAuthenticationAsyncApi().LoginWithIdentityAsync(Database, PersonLogin, PersonPassword.EncryptAes(), null);
            var server = client.GetServerAsyncApi();
            await server.OpenDatabaseAsync();
            var loaded = (await server.GetObjectsAsync(new[] { imported.Id })).Single();
            Assert.Equal("Imported A", loaded.Attributes["$Title"].StrValue);
            var metadata = await server.GetMetadataAsync(0);
            // Reading the type name through the person's metadata shows that the upserted type
            // reached the database the server now serves.
            Assert.Equal("imported_folder", metadata.Types.Single(t => t.Id == loaded.TypeId).Name);

            // Search results arrive through a server callback, so the listener is registered
            // before connecting, and the awaited result is bounded at 30 seconds.
            var listener = new ChangesetListener();
            var searcher = CreateClientApi(PersonPassword);
            searcher.RegisterServerCallback(listener);
            searcher.Connect();
            searcher.OpenDatabase();
            // The lowercase word "imported" has to find the title "Imported A" through the
            // all-text field.
            var query = QueryBuilderImpl.CreateEmptyQueryBuilder().Must(ObjectFields.AllText.ContainsAll("imported")).ToString();
            searcher.AddSearch(new DSearchDefinition(Guid.NewGuid(), new DSearchRequest(query, SearchKind.Objects, 100, null, null, null)));
            Assert.Equal(new[] { imported.Id }, (await listener.SearchResult.Task.WaitAsync(TimeSpan.FromSeconds(30))).Found);
        }

        [Fact]
        public async Task The_import_api_refuses_a_wrong_root_password_and_starts_no_import()
        {
            var import = (await ConnectAsync()).GetImportApi();

            Assert.ThrowsAny<PilotSecurityAccessDeniedException>(() => import.RootAuthorize(AdminLogin, "wrong-pass".EncryptAes(), false));
            // After the refused authorization the import API has no rights, so StartImport throws
            // and the databases folder is never created.
            Assert.ThrowsAny<PilotServerException>(() => import.StartImport(Database, Path.Combine(_folder, "Databases"), ArchiveFolder));
            Assert.False(Directory.Exists(Path.Combine(_folder, "Databases")));
        }
    }
}
