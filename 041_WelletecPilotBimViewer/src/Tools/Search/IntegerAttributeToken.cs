/*
 * Grammar tokens for integer attributes. After the name token and its whitespace, input branches
 * into a value list, a greater-than or less-than comparison, or an is-set check. A list continues
 * through comma and list-whitespace tokens back to value tokens, and a range token can join two
 * values. After either comparison keyword only one value is accepted, followed by the argument
 * end. Context items set in UpdateTokenContext pass range permission and the group parent on to
 * later tokens.
 */
using System;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    class IntegerNumberAttributeNameToken : AttributeNameTokenBase
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Ranges are allowed from here on; the item names the range token and both comparison
            // tokens together with the permission.
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(NumberAttributeRangeToken), typeof(NumberAttributeGreaterToken), typeof(NumberAttributeLessToken));
        }

        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(IntegerNumberAttributeWhitespaceToken),
        };
    }

    abstract class NumberAttributeWhitespaceTokenBase : AttributeWhitespaceTokenBase
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(NumberAttributeValueToken),
            typeof(NumberAttributeGreaterToken), 
            typeof(NumberAttributeLessToken), 
        };
    }

    class IntegerNumberAttributeWhitespaceToken : NumberAttributeWhitespaceTokenBase
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes
        {
            get
            {
                // Union drops duplicates, so the is-set token appears once even if the base list
                // already has it; the list is rebuilt on every read.
                return base.ValidNextTypes.Union(new []
                {
                    typeof(IntegerNumberAttributeIsSetToken),
                }).ToList();
            }
        }
    }

    class NumberAttributeGreaterToken : KeywordToken
    {
        public override string Alias
        {
            // The symbol is both the typed alias and the serialized alias, so '> 10' is written
            // with the same '>' it was typed with.
            get { return ">"; }
        }

        public override string Hint
        {
            get { return Resources.NumberAttributeGreaterHint; }
        }

        public override string SerializationAlias
        {
            get { return Alias; }
        }

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Records this comparison under GroupParentKey, with AttributeArgumentEndToken as the
            // companion type.
            context[GroupParentKey] = new ContextItem(this, typeof(AttributeArgumentEndToken));
        }

        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(SingleNumberAttributeValueToken),
        };
    }

    class NumberAttributeLessToken : KeywordToken
    {
        public override string Alias
        {
            get { return "<"; }
        }

        public override string Hint
        {
            get { return Resources.NumberAttributeLessHint; }
        }

        public override string SerializationAlias
        {
            get { return Alias; }
        }

        /// <summary>
        /// Same context as the greater-than token; only the alias and hint differ.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[GroupParentKey] = new ContextItem(this, typeof(AttributeArgumentEndToken));
        }

        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(SingleNumberAttributeValueToken),
        };
    }

    class SingleNumberAttributeValueToken : NumberAttributeValueToken
    {
        /// <summary>
        /// Narrows the base value token so that only the argument end may follow. After '&lt; 5' no
        /// comma or range can come next, so a comparison takes exactly one value.
        /// </summary>
        protected override System.Collections.Generic.List<Type> ValidNextTypes
        {
            get
            {
                return new System.Collections.Generic.List<Type>
                {
                    typeof(AttributeArgumentEndToken),
                };
            }
        }
    }
    
    /// <summary>
    /// Whitespace after a number comma; only another number value may follow it.
    /// </summary>
    class NumberAttributeValueListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes { get; } = new System.Collections.Generic.List<Type>
        {
            typeof(NumberAttributeValueToken),
        };
    }

    class NumberAttributeComma : AttributeCommaBase
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes
        {
            get
            {
                return new System.Collections.Generic.List<Type> { typeof(NumberAttributeValueListWhitespaceToken) };
            }
        }

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Each comma turns ranges back on for the next list item, so an item after a comma can
            // itself be a range.
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(NumberAttributeRangeToken));
        }
    }

    class NumberAttributeRangeToken : RangeToken
    {
        protected override System.Collections.Generic.List<Type> ValidNextTypes
        {
            get
            {
                return new System.Collections.Generic.List<Type>
                {
                    typeof(NumberAttributeValueToken),
                };
            }
        }

        /// <summary>
        /// Uses the date range alias, so number and date ranges are typed with the same separator.
        /// </summary>
        public override string Alias
        {
            get { return SearchTokenAliases.DateRangeTokenAlias; }
        }

        public override string SerializationAlias
        {
            get { return Alias; }
        }

        public override string Hint
        {
            get { return Resources.NumberAttributeTokenRangeHint; }
        }

        protected override void UpdateTokenContext(TokenContext context)
        {
            // Writes IsRangeTopKey into the token's own _context before calling the base update,
            // naming the comma and the argument end as companion types.
            _context[IsRangeTopKey] = new ContextItem(true, typeof(NumberAttributeComma), typeof(AttributeArgumentEndToken));
            base.UpdateTokenContext(context);
        }
    }
}
