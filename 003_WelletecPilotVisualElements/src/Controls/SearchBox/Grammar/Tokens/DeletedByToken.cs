/*
 * The deleted-by keyword of the document search: the alias the user sees and its hint come from
 * the resources, and the alias in the saved form comes from SearchTokenAliases.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// "→deletedby A, B;" - objects moved to the recycle bin by these people.
    /// </summary>
    public class DeletedByToken : KeywordToken
    {
        public override string Alias => Resources.DeletedByTokenAlias;

        public override string Hint => Resources.DeletedByTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.DeletedByTokenAlias;

        /// <summary>
        /// Only DeletedByWhitespaceToken may come next, and the list is built anew on each read.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DeletedByWhitespaceToken) };
    }
}
