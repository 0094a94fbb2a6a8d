/*
 * Less-than operator inside a date argument, shown and serialized as the literal <. A year or a
 * date text must follow, and the operator blocks a range for the value it introduces.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DateAttributeLessToken : KeywordToken
    {
        public override string Alias => "<";

        public override string SerializationAlias => Alias;

        public override string Hint => Resources.DateAttributeLessHint;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(YearToken), typeof(DateTextArgumentToken) };

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);

            // Stores this operator under the range-kind key, with DateArgumentEndToken and
            // DateCommaToken given as the item's tag types.
            context[RangeToken.RangeKindKey] = new ContextItem(this, typeof(DateArgumentEndToken), typeof(DateCommaToken));
            // No range after a comparison; the flag becomes true again at the next DateCommaToken
            // or DateArgumentEndToken.
            context[RangeToken.AllowRangeKey] = new ContextItem(false, typeof(DateArgumentEndToken));
        }
    }
}
