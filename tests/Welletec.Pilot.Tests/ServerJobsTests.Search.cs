using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public sealed partial class ServerJobsTests
    {
        /// <summary>
        /// The search tab's query (SearchExpressionsContext: every typed word in the object's text,
        /// SearchResultsViewModel: an Objects search) goes out through the client's api as
        /// RemoteStorage sends it; the server answers on the session's callback with the object of
        /// that title.
        /// </summary>
        [Fact]
        public async Task A_search_for_an_object_by_its_title_finds_it()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var listener = new ChangesetListener();
            var client = CreateClientApi(PersonPassword);
            client.RegisterServerCallback(listener);
            client.Connect();
            client.OpenDatabase();
            var (created, changeset) = NewProject(client.GetMetadata(0), client.GetObjects(new[] { DObject.RootId }).Single(), person.Id, "Harbour survey");
            client.Change(changeset);
            await listener.Changeset.Task.WaitAsync(TimeSpan.FromSeconds(30));

            var query = QueryBuilderImpl.CreateEmptyQueryBuilder().Must(ObjectFields.AllText.ContainsAll("harbour", "survey")).ToString();
            var definition = new DSearchDefinition(Guid.NewGuid(), new DSearchRequest(query, SearchKind.Objects, 100, null, null, null));
            client.AddSearch(definition);

            var result = await listener.SearchResult.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(definition.Id, result.SearchDefinitionId);
            Assert.Equal(new[] { created.Id }, result.Found);
        }
    }
}
