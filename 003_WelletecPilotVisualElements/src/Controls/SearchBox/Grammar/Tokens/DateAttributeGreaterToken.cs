/*
 * Greater-than operator inside a date argument, written and serialized as the literal >. It must
 * be followed by a year or a date text, and it marks the context so that no range follows.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DateAttributeGreaterToken : KeywordToken
    {
        public override string Alias => ">";

        public override string Hint => Resources.DateAttributeGreaterHint;

        public override string SerializationAlias => Alias;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(YearToken), typeof(DateTextArgumentToken) };

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);

            // Records this operator as the range kind, with DateArgumentEndToken and
            // DateCommaToken passed as the item's tag types.
            context[RangeToken.RangeKindKey] = new ContextItem(this, typeof(DateArgumentEndToken), typeof(DateCommaToken));
            // Turns ranges off after the comparison; DateCommaToken and DateArgumentEndToken later
            // store true under the same key again.
            context[RangeToken.AllowRangeKey] = new ContextItem(false, typeof(DateArgumentEndToken));
        }
    }
}
