/*
 * Keyword between month and day in a typed date; only a DayToken may follow it, and its shown and
 * saved forms are the same SearchTokenAliases value.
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
    /// Token to separate month and day in date attribute value.
    /// </summary>
    internal class MonthDaySeparatorToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.MonthDaySeparatorAlias;

        /// <summary>
        /// The hint is localized, unlike the alias.
        /// </summary>
        public override string Hint => Resources.DateMonthDaySeparatorTokenHint;

        public override string SerializationAlias => Alias;

        protected override List<Type> ValidNextTypes => new List<Type>
            { typeof(DayToken) };
    }
}
