/*
 * Keyword between year and month in a typed date; only a MonthToken may follow, and it displays
 * and serializes the same SearchTokenAliases value.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// Token to separate year and month in date attribute value.
    /// </summary>
    internal class YearMonthSeparatorToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.YearMonthSeparatorAlias;

        public override string Hint => Resources.DateYearMonthSeparatorTokenHint;

        public override string SerializationAlias => Alias;

        /// <summary>
        /// Built anew on each read, unlike the lists initialized once in other tokens.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
            { typeof(MonthToken) };
    }
}
