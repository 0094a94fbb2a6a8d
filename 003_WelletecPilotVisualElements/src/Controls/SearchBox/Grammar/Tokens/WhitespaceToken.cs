using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// The whitespace between the terms of the document search; the expression starts with it.
    /// </summary>
    public class WhitespaceToken : LocalizedWhitespaceTokenBase
    {
        /// <summary>
        /// What may start a term: more whitespace, "-", a word, a quoted phrase or a filter
        /// keyword. One list, shared with MustNotToken; the client may add its own keywords.
        /// </summary>
        public static List<Type> SharedValidNextTypes { get; } = new List<Type>
        {
            typeof(WhitespaceToken),
            typeof(MustNotToken),
            typeof(StartQuotedSearchPhraseToken),
            typeof(TypeToken),
            typeof(AttributeToken),
            typeof(DocumentStateToken),
            typeof(FileTypeToken),
            typeof(AuthorToken),
            typeof(ChangedByToken),
            typeof(DeletedByToken),
            typeof(CreatedKeywordToken),
            typeof(ChangedKeywordToken),
            typeof(DeletedKeywordToken),
            typeof(SnapshotCreatedKeywordToken),
            typeof(SortByToken),
            typeof(StateToken),
            typeof(LevelToken),
            typeof(SnapshotReasonToken),
            typeof(SearchContextToken),
            typeof(SignatureAwaitingToken),
            typeof(SignedToken),
            typeof(SearchPhraseToken)
        };

        protected override List<Type> ValidNextTypes => SharedValidNextTypes;
    }
}
