/*
 * Separator between the year and the month of a typed date. Its alias and serialized text are the
 * same SearchTokenAliases value, and only MonthToken may follow it.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class YearMonthSeparatorToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.YearMonthSeparatorAlias;

        public override string Hint => Resources.DateYearMonthSeparatorTokenHint;

        public override string SerializationAlias => Alias;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(MonthToken) };
    }
}
