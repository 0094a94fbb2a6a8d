/*
 * The "<" operator for a date attribute, mirroring the ">" token: a year or date text must follow,
 * and range entry stays off until a DateCommaToken or DateArgumentEndToken allows it again.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class DateAttributeLessToken : KeywordToken
    {
        public override string Alias => "<";

        public override string SerializationAlias => Alias;

        public override string Hint => Resources.DateAttributeLessHint;

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(YearToken),
            typeof(DateTextArgumentToken)
        };

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Records this operator as the range kind, tagged with DateArgumentEndToken and
            // DateCommaToken; written after the base update.
            context[RangeToken.RangeKindKey] = new ContextItem(this, typeof(DateArgumentEndToken), typeof(DateCommaToken));
            context[RangeToken.AllowRangeKey] = new ContextItem(false, typeof(DateArgumentEndToken));
        }
    }
}
