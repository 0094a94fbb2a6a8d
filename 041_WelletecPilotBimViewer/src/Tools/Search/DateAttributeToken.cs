/*
 * Grammar tokens for date attributes. The name token sets up context for date grouping and ranges,
 * and its whitespace token reuses the date whitespace rules and adds an is-set check.
 */
using System;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    class DateAttributeNameToken : AttributeNameTokenBase
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Records this token under GroupParentKey, paired with DateArgumentEndToken as its
            // companion type.
            context[GroupParentKey] = new ContextItem(this, typeof(DateArgumentEndToken));
            // Turns ranges on for the tokens that follow, with DateRangeToken as the range type.
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(DateRangeToken));
        }

        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(DateAttributeWhitespaceToken),
        };
    }

    class DateAttributeWhitespaceToken : DateWhitespaceToken
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes
        {
            get
            {
                // Built anew on every read by appending the is-set token to whatever the base date
                // whitespace allows; Concat keeps duplicates.
                return base.ValidNextTypes.Concat(new[]
                {
                    typeof(DateTimeAttributeIsSetToken)
                }).ToList();
            }
        }

        public override string Alias
        {
            get { return SearchTokenAliases.AttributeWhitespaceAlias; }
        }
    }
}
