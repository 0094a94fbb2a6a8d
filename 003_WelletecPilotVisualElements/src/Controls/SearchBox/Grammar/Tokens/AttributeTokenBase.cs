/*
 * Defines the search box grammar for each attribute kind as small token classes, each naming in
 * ValidNextTypes the token types that may follow it. A typical chain is: name token, then
 * whitespace token, then a value or keyword, then either AttributeArgumentEndToken or a comma. The
 * comma leads through a list whitespace token back to another value. Some tokens also override
 * UpdateTokenContext to write entries such as GroupParentKey and AllowRangeKey into the shared
 * TokenContext, which other tokens read. Every such override here also calls the base
 * implementation.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// Entry of the string attribute chain. A value list continues through StringAttributeComma,
    /// then StringAttributeValueListWhitespaceToken, back to StringAttributeValueToken.
    /// </summary>
    public class StringAttributeNameToken : AttributeNameTokenBase
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(StringAttributeWhitespaceToken) };
    }

    public class StringAttributeValueListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(StringAttributeValueToken) };
    }

    public class StringAttributeComma : AttributeCommaBase
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(StringAttributeValueListWhitespaceToken) };
    }

    public class DateAttributeNameToken : AttributeNameTokenBase
    {
        /// <summary>
        /// Both writes come after the base call. They record this name token under GroupParentKey
        /// paired with DateArgumentEndToken, and they enable ranges limited to DateRangeToken.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[TokenBase.GroupParentKey] = new ContextItem(this, typeof(DateArgumentEndToken));
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(DateRangeToken));
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(DateAttributeWhitespaceToken) };
    }

    public class IntegerNumberAttributeNameToken : AttributeNameTokenBase
    {
        /// <summary>
        /// Stores an AllowRangeKey item whose value is true and whose types are the range, greater
        /// and less tokens, so all three range-style forms are tied to integer attributes.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[RangeToken.AllowRangeKey] = new ContextItem(true,
                typeof(NumberAttributeRangeToken),
                typeof(NumberAttributeGreaterToken),
                typeof(NumberAttributeLessToken));
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(IntegerNumberAttributeWhitespaceToken) };
    }

    public abstract class NumberAttributeWhitespaceTokenBase : AttributeWhitespaceTokenBase
    {
        /// <summary>
        /// Auto-property initializer, so each instance keeps one list. Derived getters that call
        /// base read this same list and copy it rather than change it.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(NumberAttributeValueToken),
            typeof(NumberAttributeGreaterToken),
            typeof(NumberAttributeLessToken)
        };
    }

    public class IntegerNumberAttributeWhitespaceToken : NumberAttributeWhitespaceTokenBase
    {
        /// <summary>
        /// Union appends the is-set token to the base list and drops duplicates, giving four types:
        /// value, greater, less and IntegerNumberAttributeIsSetToken. A new list is built on every
        /// read.
        /// </summary>
        protected override List<Type> ValidNextTypes => base.ValidNextTypes.Union(new[] { typeof(IntegerNumberAttributeIsSetToken) }).ToList();
    }

    public class NumberAttributeGreaterToken : KeywordToken
    {
        public override string Alias => ">";

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.NumberAttributeGreaterHint;

        public override string SerializationAlias => Alias;

        /// <summary>
        /// Records this token under GroupParentKey with AttributeArgumentEndToken. For input like
        /// "&gt; 5" the chain runs: this token, then SingleNumberAttributeValueToken, then
        /// AttributeArgumentEndToken.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[TokenBase.GroupParentKey] = new ContextItem(this, typeof(AttributeArgumentEndToken));
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(SingleNumberAttributeValueToken) };
    }

    public class NumberAttributeLessToken : KeywordToken
    {
        public override string Alias => "<";

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.NumberAttributeLessHint;

        public override string SerializationAlias => Alias;

        /// <summary>
        /// Writes the same context entry as NumberAttributeGreaterToken, so "&lt;" also closes
        /// through AttributeArgumentEndToken.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[TokenBase.GroupParentKey] = new ContextItem(this, typeof(AttributeArgumentEndToken));
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(SingleNumberAttributeValueToken) };
    }

    /// <summary>
    /// Value after "&gt;" or "&lt;". Unlike its base it may only be followed by
    /// AttributeArgumentEndToken, so no comma list follows a comparison.
    /// </summary>
    public class SingleNumberAttributeValueToken : NumberAttributeValueToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AttributeArgumentEndToken) };
    }

    public class NumberAttributeValueListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(NumberAttributeValueToken) };
    }

    public class NumberAttributeComma : AttributeCommaBase
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(NumberAttributeValueListWhitespaceToken) };

        /// <summary>
        /// After a comma, ranges are enabled again with only NumberAttributeRangeToken listed. The
        /// list whitespace that follows admits only NumberAttributeValueToken, so "&gt;" and "&lt;"
        /// are not accepted for later items.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(NumberAttributeRangeToken));
        }
    }

    public class NumberAttributeRangeToken : RangeToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(NumberAttributeValueToken) };

        /// <summary>
        /// Reuses the date range alias, so number ranges and date ranges are typed and serialized
        /// with the same text.
        /// </summary>
        public override string Alias => SearchTokenAliases.DateRangeTokenAlias;

        public override string SerializationAlias => Alias;

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.NumberAttributeTokenRangeHint;

        protected override void UpdateTokenContext(TokenContext context)
        {
            _context[RangeToken.IsRangeTopKey] = new ContextItem(true, typeof(NumberAttributeComma), typeof(AttributeArgumentEndToken));
            base.UpdateTokenContext(context);
        }
    }

    /// <summary>
    /// Same union as the integer variant, adding FloatNumberAttributeIsSetToken instead.
    /// </summary>
    public class FloatNumberAttributeWhitespaceToken : NumberAttributeWhitespaceTokenBase
    {
        protected override List<Type> ValidNextTypes => base.ValidNextTypes.Union(new[] { typeof(FloatNumberAttributeIsSetToken) }).ToList();
    }

    public class OrgUnitAttributeNameToken : AttributeNameTokenBase
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(OrgUnitAttributeWhitespaceToken) };
    }

    /// <summary>
    /// The first org-unit item may be "me", "my main position", a belongs-to clause, a plain value
    /// or the is-set keyword.
    /// </summary>
    public class OrgUnitAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(OrgUnitAttributeMeArgumentToken),
            typeof(OrgUnitMyMainPositionArgumentToken),
            typeof(OrgUnitBelongsToToken),
            typeof(OrgUnitAttributeValueToken),
            typeof(OrgUnitAttributeIsSetToken)
        };
    }

    public abstract class OrgUnitArgumentTokenBase : ArgumentToken
    {
        /// <summary>
        /// Kind stays None unless a subclass names a specific org-unit form. Custom values are
        /// refused, and the error text embeds the rejected Value.
        /// </summary>
        public virtual OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.None;

        public virtual string Hint => string.Empty;

        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(Welletec.Pilot.VisualElements.Properties.Resources.OrgUnitArgumentTokenError, Value);
    }

    public class OrgUnitAttributeValueToken : OrgUnitArgumentTokenBase
    {
        /// <summary>
        /// The Me, MyMainPosition and BelongsToDepartment tokens inherit this list, so each can end
        /// the argument or continue it with a comma.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(AttributeArgumentEndToken),
            typeof(OrgUnitAttributeComma)
        };
    }

    public class OrgUnitAttributeMeArgumentToken : OrgUnitAttributeValueToken
    {
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.Me;

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.AttributeMeTokenHint;
    }

    public class OrgUnitMyMainPositionArgumentToken : OrgUnitAttributeValueToken
    {
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.MyMainPosition;
    }

    public class OrgUnitAttributeComma : AttributeCommaBase
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(OrgUnitAttributeValueListWhitespaceToken) };
    }

    public class OrgUnitAttributeValueListWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// After a comma only belongs-to clauses and plain values are accepted. Me, MyMainPosition
        /// and is-set are offered only in the first position.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(OrgUnitBelongsToToken),
            typeof(OrgUnitAttributeValueToken)
        };
    }

    /// <summary>
    /// The alias users type comes from resources, while the serialized alias is the fixed
    /// SearchTokenAliases value, so both map to one stored form. A department token must follow,
    /// reached through OrgUnitBelongsToWhitespaceToken.
    /// </summary>
    public class OrgUnitBelongsToToken : NonTerminalKeywordToken
    {
        public override string Alias => Welletec.Pilot.VisualElements.Properties.Resources.BelongsToTokenAlias;

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.BelongsToTokenHint;

        public override string SerializationAlias => SearchTokenAliases.BelongsToAlias;

        public override bool IsTerminal => false;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(OrgUnitBelongsToWhitespaceToken) };
    }

    public class OrgUnitBelongsToWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(OrgUnitBelongsToDepartmentToken) };
    }

    public class OrgUnitBelongsToDepartmentToken : OrgUnitAttributeValueToken
    {
        /// <summary>
        /// The department named after the belongs-to keyword. It keeps the end and comma followers
        /// of its base but uses its own error text.
        /// </summary>
        public override OrgUnitArgumentTokenKind Kind => OrgUnitArgumentTokenKind.BelongsToDepartment;

        public override string InvalidValueMessage => string.Format(Welletec.Pilot.VisualElements.Properties.Resources.BelongsToArgumentTokenError, Value);
    }

    public class ElementBookAttributeNameToken : AttributeNameTokenBase
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(ElementBookAttributeWhitespaceToken) };
    }

    public class ElementBookAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        public override string Alias => SearchTokenAliases.AttributeWhitespaceAlias;

        /// <summary>
        /// Element book values may be typed directly, picked through the selector command, or
        /// replaced by the is-set keyword.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(ElementBookAttributeValueToken),
            typeof(ElementBookAttributeValueSelectorToken),
            typeof(ElementBookAttributeIsSetToken)
        };
    }

    public class ElementBookAttributeValueSelectorToken : CommandTokenBase
    {
        protected override List<Type> ValidNextTypes { get; }

        public override string Alias => Welletec.Pilot.VisualElements.Properties.Resources.SelectStringWithDots;
    }

    public class ElementBookAttributeValueToken : ArgumentToken
    {
        public override bool AllowCustomValues => true;

        public override string InvalidValueMessage => string.Empty;

        /// <summary>
        /// Both checks must pass. A null item makes DisplayValue null through ?., so it is rejected
        /// just like an item with an empty DisplayValue, even when the base accepts it.
        /// </summary>
        protected override bool ValidateAttributeValue(IPresetItem argumentValue)
        {
            return base.ValidateAttributeValue(argumentValue) && !string.IsNullOrEmpty(argumentValue?.DisplayValue);
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(AttributeArgumentEndToken) };
    }
}
