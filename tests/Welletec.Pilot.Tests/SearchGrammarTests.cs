using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The search box's grammar: the document search factory splits a typed query into tokens.
    /// </summary>
    public class SearchGrammarTests
    {
        /// <summary>
        /// What the client's search context gives the grammar: the types to pick from.
        /// </summary>
        private class TypesContext : ISearchExpressionContext
        {
            public bool IsInvariantCulture { get; set; }

            public IEnumerable<IPresetItem> GetPresetItems(IToken target)
            {
                if (target is StateArgumentToken)
                    return new[] { new PresetItem("Frozen", "Frozen"), new PresetItem("Alive", "Alive") };
                if (target is SearchContextArgumentToken)
                    return new[] { new PresetItem(SearchContextItemAliases.EntireDatabase, "Database"), new PresetItem(SearchContextItemAliases.CurrentFolder, "Folder") };
                if (target is DocumentStateArgumentToken)
                    return new[] { new PresetItem(UserStateId, "Approved") };
                if (target is OrgUnitArgumentTokenBase person)
                    return person.Kind == OrgUnitArgumentTokenKind.Me
                        ? new[] { new PresetItem(SearchTokenAliases.OrgUnitMeTokenAlias, "me") }
                        : new[] { new PresetItem("3", "Ivanov"), new PresetItem("7", "Petrov") };
                return target is TypeArgumentToken
                    ? new[] { new PresetItem("7", "Document"), new PresetItem("8", "Drawing") }
                    : new IPresetItem[0];
            }

            public IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens)
            {
                return nextTokens;
            }
        }

        private const string UserStateId = "5b1c5d9e-8d0a-4c39-9d4e-3f2b7e6a1c10";

        private static ISearchExpression Parse(string text, bool invariant = false)
        {
            return new SearchExpressionFactory().Parse(text, new TypesContext { IsInvariantCulture = invariant });
        }

        [Fact]
        public void TypedQuerySplitsIntoTokensAndGivesItsTextBack()
        {
            const string text = "→type Drawing, document; \"annual report\" -draft";
            var expression = Parse(text);

            Assert.True(expression.IsValid);
            Assert.False(expression.IsIncomplete);
            Assert.Equal(text, expression.ToString());
            Assert.Equal(new[] { "8", "7" }, expression.Tokens.OfType<TypeArgumentToken>().Select(x => x.Id));
            Assert.Equal("annual report", expression.Tokens.OfType<QuotedSearchPhraseToken>().Single().Value);

            // "-" makes the next word a term that must not occur; the whitespace after it ends that.
            var word = expression.Tokens.OfType<SearchPhraseToken>().Single();
            Assert.Equal("draft", word.Value);
            Assert.Equal(TermOccur.MustNot, word.Context.GetTermOccur());
            Assert.Equal(TermOccur.Must, expression.Tokens.OfType<TypeArgumentToken>().First().Context.GetTermOccur());

            // What goes to the full-text query: a word with the query syntax escaped (wildcards
            // kept), a quoted phrase as one phrase.
            Assert.Equal(@"a\+b\:c*", SearchExpressionBase.EscapeKeyword("a+b:c*"));
            Assert.Equal("\"annual report\"", SearchExpressionBase.EscapeSearchPhrase("annual report"));
            Assert.Equal(@"""say \""hi\"" \\""", SearchExpressionBase.EscapeSearchPhrase(@"say ""hi"" \"));
        }

        [Fact]
        public void SavedFormIsReadByAliasAndIdAndShownByName()
        {
            var expression = Parse("→type 7; x", invariant: true);

            Assert.True(expression.IsValid);
            Assert.Equal("Document", expression.Tokens.OfType<TypeArgumentToken>().Single().Value);
            Assert.Equal("→type Document; x", expression.ToString());
        }

        [Fact]
        public void DateRangeIsOneRangeAGroup()
        {
            var range = Parse("→created 2020-01..2021-12-31;");
            Assert.True(range.IsValid);
            Assert.Equal(new[] { "2020", "2021" }, range.Tokens.OfType<YearToken>().Select(x => x.Value));
            Assert.Single(range.Tokens.OfType<DateRangeToken>());
            Assert.IsType<CreatedKeywordToken>(range.Tokens.OfType<DayToken>().Single().Context[TokenBase.GroupParentKey].Value);

            // A second ".." within the same range is not allowed; after a comma a new range is.
            Assert.False(Parse("→created 2020..2021..2022;").IsValid);
            Assert.True(Parse("→created 2020..2021, 2023..2024;").IsValid);
        }

        [Fact]
        public void SavedObjectStateUserStateLevelAndContextAreRead()
        {
            // The object state as the plug-ins' smart folder writes it (by the state's name), a
            // user state by its id, the object's level and the place to search in.
            var expression = Parse("→contextentireDatabase →state Frozen →userstate " + UserStateId + "; →level 2; x", invariant: true);

            Assert.True(expression.IsValid);
            Assert.Equal("Frozen", expression.Tokens.OfType<StateArgumentToken>().Single().Id);
            Assert.Equal("Approved", expression.Tokens.OfType<DocumentStateArgumentToken>().Single().Value);
            Assert.Equal(2, expression.Tokens.OfType<LevelArgumentToken>().Single().ParsedLevel);
            Assert.False(expression.Tokens.OfType<SearchContextArgumentToken>().Single().IsContextSearch);
            Assert.Equal("x", expression.Tokens.OfType<SearchPhraseToken>().Single().Value);

            // A level must be a whole number.
            Assert.False(Parse("→level two;").IsValid);
        }

        [Fact]
        public void PeopleFiltersOfTheSmartFolderAndTheRecycleBinAreRead()
        {
            // What the plug-ins' smart folder writes for its authors, and the changed-by and
            // deleted-by filters the recycle bin offers.
            var saved = new PluginLoader.ClientHost.SmartFolderQueryBuilder().WithAuthors(new[] { 3, 7 }).ToString();
            var expression = Parse(saved + "→changedby me; →deletedby 7;", invariant: true);

            Assert.True(expression.IsValid);
            Assert.Equal(new[] { "3", "7" }, expression.Tokens.OfType<AuthorArgumentTokenBase>().Select(x => x.Id));
            Assert.Equal(OrgUnitArgumentTokenKind.Me, expression.Tokens.OfType<ChangedByArgumentTokenBase>().Single().Kind);
            Assert.Equal("Petrov", expression.Tokens.OfType<DeletedByArgumentTokenBase>().Single().Value);
        }

        [Fact]
        public void ErrorsAreReported()
        {
            // An unknown keyword is not searched for as a word.
            var unknownKeyword = Parse("→foo bar");
            Assert.False(unknownKeyword.IsValid);
            Assert.Equal(Resources.SearchPhraseCantStartWithSpecialSymbols, unknownKeyword.GetValidationErrorText());

            // A quote left open leaves the expression incomplete.
            var unclosed = Parse("\"annual report");
            Assert.True(unclosed.IsValid);
            Assert.True(unclosed.IsIncomplete);

            // A type must be one the context offers.
            var unknownType = Parse("→type Letter;");
            Assert.False(unknownType.IsValid);
            Assert.Equal(string.Format(Resources.TypeArgumentTokenError, "Letter"), unknownType.GetValidationErrorText());

            // Text nothing may read there (after a closing quote only whitespace may follow).
            var unexpected = Parse("\"a\"b");
            Assert.False(unexpected.IsValid);
            Assert.IsType<Theme.Controls.SearchBox.Grammar.UnexpectedToken>(unexpected.Tokens.Last());
            Assert.Equal("b", ((IArgumentToken)unexpected.Tokens.Last()).Value);
        }
    }
}
