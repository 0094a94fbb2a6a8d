/*
 * Checks how the client's search layer turns search-box text into queries and tokens. Run parses a
 * type filter with TypesContext, which supplies the preset type ids and accepts every token
 * sequence. It groups the type tokens by the occur each one carries and adds each group as an
 * any-of clause. It then returns a predicate that runs the built query against a fresh object of a
 * given type. The other tests parse task and document-filter expressions with the same context and
 * inspect their tokens, or compare the text of a message query.
 */
using System;
using System.Linq;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Core.Search.QueryRunner;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The client's search layer: the search contexts put each search-box token's term into the
    // query with the occur the token carries (QueryBuilderOccurExtensions): "-" before a term
    // excludes what it names; the task search's "my;" and the document filter's "nofiltration;".
    public class ClientSearchLayerTests
    {
        /// <summary>
        /// Answers the parser's preset-item requests: type arguments resolve to the ids "7" and
        /// "8", element book attribute names to "Project", and any other token to no items.
        /// </summary>
        private class TypesContext : ISearchExpressionContext
        {
            public bool IsInvariantCulture { get; set; }

            public System.Collections.Generic.IEnumerable<IPresetItem> GetPresetItems(IToken target) =>
                target is TypeArgumentToken ? new[] { new PresetItem("7", "Document"), new PresetItem("8", "Drawing") }
                : target is ElementBookAttributeNameToken ? new[] { new PresetItem("Project", "Project") } : new IPresetItem[0];

            /// <summary>
            /// Returns the proposed tokens unchanged, so this context never rejects a token
            /// sequence.
            /// </summary>
            public System.Collections.Generic.IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, System.Collections.Generic.IList<IToken> nextTokens) => nextTokens;
        }

        private static Func<int, bool> Run(string text)
        {
            var expression = new SearchExpressionFactory().Parse(text, new TypesContext());
            Assert.True(expression.IsValid);
            var builder = QueryBuilderFactory.CreateEmptyQueryBuilder();
            // Grouping by occur keeps plain and minus-prefixed type tokens apart. Each group
            // becomes one any-of clause with that occur, so a minus group excludes all of its
            // types together.
            foreach (var group in expression.Tokens.OfType<TypeArgumentToken>().GroupBy(x => x.Context.GetTermOccur()))
                builder.AddAnyOf(group.Select(x => ObjectFields.TypeId.Be(int.Parse(x.Id))).ToArray(), group.Key);
            var query = builder.Build().query;
            var analyzer = ObjectQueryRunner.CreateAnalyzer();
            // The query text is parsed back with the runner's own analyzer before the runner is
            // created, so the predicate tests the query as the runner reads it.
            var runner = new ObjectQueryRunner(new QueryRunnerFactory().Create(query.ParseQuery(analyzer), analyzer));
            return typeId =>
            {
                // Every call builds a new alive object under the root, so the type id is the only
                // thing that differs between matches.
                var obj = new DObject { Id = Guid.NewGuid(), TypeId = typeId, ParentId = DObject.RootId };
                obj.StateInfo.SetState(ObjectState.Alive, 1, 1);
                return runner.Run(obj);
            };
        }

        [Fact]
        public void Typed_types_restrict_the_search_to_any_of_them()
        {
            // The lowercase "document" still resolves to type 7, so typed titles match the preset
            // titles regardless of case. Type 6 is in neither clause and does not match.
            var matches = Run("→type Drawing, document;");
            Assert.True(matches(7));
            Assert.True(matches(8));
            Assert.False(matches(6));
        }

        [Fact]
        public void Types_after_minus_are_excluded()
        {
            // Type 8 lands in both the plain clause and the minus clause, and the assertions show
            // that the exclusion wins. Type 7 is only in the plain clause and still matches.
            var matches = Run("→type Drawing, document; -→type Drawing;");
            Assert.False(matches(8));
            Assert.True(matches(7));
        }

        [Fact]
        public void Task_search_takes_my_and_document_filter_takes_nofiltration()
        {
            var tasks = new NextTasksSearchExpressionFactory().Parse("my; report", new TypesContext());
            Assert.True(tasks.IsValid);
            Assert.Single(tasks.Tokens.OfType<NextTaskMySearchToken>());

            var filter = new DocumentFiltrationSearchExpressionFactory().Parse("nofiltration;", new TypesContext());
            Assert.True(filter.IsValid);
            Assert.Single(filter.Tokens.OfType<DocumentNoFiltrationToken>());
        }

        [Fact]
        public void Task_search_reads_an_element_book_term_and_goes_on_after_it()
        {
            // the saved form ElementBookUtils.BuildElementBookExpression writes after the task filter
            var id = Guid.NewGuid();
            // The attribute value is a Guid parsed with the invariant culture. The phrase after
            // the element book term must still become the task search phrase.
            var tasks = new NextTasksSearchExpressionFactory().Parse("my; →attribute Project: " + id + "; report", new TypesContext { IsInvariantCulture = true });
            Assert.True(tasks.IsValid);
            Assert.Equal("Project", tasks.Tokens.OfType<ElementBookAttributeNameToken>().Single().Value);
            Assert.Equal(id.ToString(), tasks.Tokens.OfType<ElementBookAttributeValueToken>().Single().Value);
            Assert.Equal("report", tasks.Tokens.OfType<NextTaskSearchPhraseToken>().Single().Value);
        }

        [Fact]
        public void Message_search_requires_every_word_on_the_message_text()
        {
            // as the chat's message search builds it (MessageSearchViewModel.BuidSearchString)
            var builder = QueryBuilderFactory.CreateEmptyQueryBuilder();
            foreach (var word in new[] { "drawing", "sheet" })
                builder.Must(MessageFiels.Text.Be(word));
            // Each Must adds a space followed by a "+"-prefixed term, so two words give two
            // required terms on the message text.
            Assert.Equal(" +DMessage.Text:drawing +DMessage.Text:sheet", builder.ToString());
        }
    }
}
