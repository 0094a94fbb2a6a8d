/*
 * Token chain for searching the words of version reasons. It runs from the keyword to one
 * whitespace to a free-text argument. Then either a comma leads back to that same whitespace for
 * another word, or an end token hands over to the general WhitespaceToken. Unlike the person
 * lists, there is no separate list whitespace, and the whitespace does not loop on itself.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// "→snapshotsreason: A, B;" - words of the reasons given for the object's versions.
    /// </summary>
    public class SnapshotReasonToken : KeywordToken
    {
        public override string Alias => Resources.SnapshotReasonAlias;

        public override string Hint => Resources.SnapshotReasonAliasHint;

        public override string SerializationAlias => SearchTokenAliases.SnapshotReasonAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SnapshotReasonWhitespaceToken) };
    }

    public class SnapshotReasonWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SnapshotReasonArgumentToken) };
    }

    /// <summary>
    /// Free text.
    /// </summary>
    public class SnapshotReasonArgumentToken : ArgumentToken
    {
        /// <summary>
        /// Only a comma or the end token may follow a reason word.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SnapshotReasonComma), typeof(SnapshotReasonEndToken) };
    }

    public class SnapshotReasonComma : CommaToken
    {
        public override string Hint => Resources.SnapshotCommaTokenHint;

        /// <summary>
        /// Goes back to the whitespace used after the keyword, so each further word takes the same
        /// path as the first.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SnapshotReasonWhitespaceToken) };
    }

    public class SnapshotReasonEndToken : EndToken
    {
        public override string Hint => Resources.SnapshotArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
