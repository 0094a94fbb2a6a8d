/*
 * Separator between the month and the day of a typed date. It displays and serializes as the same
 * SearchTokenAliases text, and the only token allowed after it is DayToken.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class MonthDaySeparatorToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.MonthDaySeparatorAlias;

        public override string Hint => Resources.DateMonthDaySeparatorTokenHint;

        public override string SerializationAlias => Alias;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(DayToken) };
    }
}
