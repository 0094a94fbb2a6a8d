/*
 * Grammar pieces for attribute conditions and for ranges. The attribute keyword leads to a
 * whitespace from which one name token per attribute kind may follow. The chosen kind decides
 * which whitespace and value tokens come next: string values can be listed with commas, while a
 * user state takes a single value. A float attribute name puts AllowRangeKey into the token
 * context, and RangeToken reads it from the last token's context in IsValidAsNext. The date range
 * token sets IsRangeTopKey, the flag that refuses a second "..". Number values are checked by
 * parsing in two cultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// "→attribute NAME: VALUE;" - a condition on an attribute.
    /// </summary>
    public class AttributeToken : KeywordToken
    {
        public override string Alias => Resources.AttributeTokenAlias;

        public override string Hint => Resources.AttributeTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.AttributeTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AttributeNameWhitespaceToken) };
    }

    /// <summary>
    /// Before the attribute name: one name token a kind of attribute; the context offers each
    /// the attributes of its kind.
    /// </summary>
    public class AttributeNameWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(StringAttributeNameToken),
            typeof(DateAttributeNameToken),
            typeof(IntegerNumberAttributeNameToken),
            typeof(FloatNumberAttributeNameToken),
            typeof(OrgUnitAttributeNameToken),
            typeof(UserStateAttributeNameToken),
            typeof(ElementBookAttributeNameToken),
            typeof(BooleanAttributeNameToken)
        };
    }

    /// <summary>
    /// An attribute's name, picked from the attributes the context offers; it runs to the ": "
    /// that follows it.
    /// </summary>
    public abstract class AttributeNameTokenBase : ArgumentToken
    {
        /// <summary>
        /// Names must match an offered attribute; Value, the name typed, is put into the error
        /// text.
        /// </summary>
        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(Resources.AttributeArgumentTokenError, Value);
    }

    public abstract class AttributeWhitespaceTokenBase : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// The value whitespaces of all kinds share this one alias.
        /// </summary>
        public override string Alias => SearchTokenAliases.AttributeWhitespaceAlias;
    }

    public class StringAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(StringAttributeValueToken),
            typeof(StringAttributeIsSetToken)
        };
    }

    public class StringAttributeValueToken : ArgumentToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(AttributeArgumentEndToken),
            typeof(StringAttributeComma)
        };
    }

    public class DateAttributeWhitespaceToken : DateWhitespaceToken
    {
        public override string Alias => SearchTokenAliases.AttributeWhitespaceAlias;

        /// <summary>
        /// Concat yields a new list, so the is-set token is added without touching the date
        /// whitespace's own list.
        /// </summary>
        protected override List<Type> ValidNextTypes => base.ValidNextTypes.Concat(new[] { typeof(DateTimeAttributeIsSetToken) }).ToList();
    }

    public class FloatNumberAttributeNameToken : AttributeNameTokenBase
    {
        /// <summary>
        /// Base update first, then the range flag is set, paired with the range, greater and less
        /// tokens as the ContextItem's types; RangeToken.IsValidAsNext later reads this flag from
        /// the last token's context.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[RangeToken.AllowRangeKey] = new ContextItem(true,
                typeof(NumberAttributeRangeToken),
                typeof(NumberAttributeGreaterToken),
                typeof(NumberAttributeLessToken));
        }

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(FloatNumberAttributeWhitespaceToken) };
    }

    public class UserStateAttributeNameToken : AttributeNameTokenBase
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(UserStateAttributeWhitespaceToken) };
    }

    public class UserStateAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(UserStateAttributeValueToken),
            typeof(UserStateAttributeIsSetToken)
        };
    }

    /// <summary>
    /// A state is picked from the states the context offers.
    /// </summary>
    public class UserStateAttributeValueToken : ArgumentToken
    {
        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(Resources.StateArgumentTokenError, Value);

        /// <summary>
        /// A single state only: there is no comma successor, so the value is followed directly by
        /// the end.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AttributeArgumentEndToken) };
    }

    /// <summary>
    /// A number (integer or not, invariant or current culture format).
    /// </summary>
    public class NumberAttributeValueToken : ArgumentToken
    {
        public override string InvalidValueMessage => Resources.InvalidNumberFormatString;

        /// <summary>
        /// A comma starts another value, and the range token may follow a single value.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(AttributeArgumentEndToken),
            typeof(NumberAttributeComma),
            typeof(NumberAttributeRangeToken)
        };

        /// <summary>
        /// Base check first; then the text must parse as a double in the invariant culture or,
        /// failing that, in the current culture. "1.5" parses invariantly. "1,5" fails there, since
        /// NumberStyles.Float allows no thousands separator, and passes only where the current
        /// culture's decimal separator is a comma. Null text fails both calls.
        /// </summary>
        protected override bool ValidateAttributeValue(IPresetItem argumentValue)
        {
            var text = argumentValue?.DisplayValue;
            return base.ValidateAttributeValue(argumentValue)
                   && (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                       || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out _));
        }
    }

    /// <summary>
    /// ".." between the two ends of a range. It may stand only where the context allows a range
    /// (AllowRangeKey) and not again within the same range (IsRangeTopKey).
    /// </summary>
    public abstract class RangeToken : KeywordToken
    {
        /// <summary>
        /// Context keys; of these only AllowRangeKey and IsRangeTopKey are read in this file.
        /// </summary>
        public const string AllowRangeKey = "AllowRange";
        public const string IsRangeTopKey = "IsRangeTop";
        public const string RangeGroupKey = "RangeGroup";
        public const string RangeKindKey = "RangeKind";
        public const string FromValueKey = "FromValue";
        public const string ToValueKey = "ToValue";

        public override bool IsTerminal => false;

        /// <summary>
        /// Looks only at the last token, and an empty expression gives false. Otherwise AllowRange
        /// must be exactly true and IsRangeTop anything but true: the as bool? casts turn a missing
        /// or non-bool value into null, which passes the second test.
        /// </summary>
        public override bool IsValidAsNext(IList<IToken> expressionTokens)
        {
            var last = expressionTokens.LastOrDefault();
            return last != null
                   && last.Context[AllowRangeKey].Value as bool? == true
                   && last.Context[IsRangeTopKey].Value as bool? != true;
        }
    }

    public class DateRangeToken : RangeToken
    {
        public override string Alias => SearchTokenAliases.DateRangeTokenAlias;

        public override string SerializationAlias => Alias;

        public override string Hint => Resources.DateTokenRangeHint;

        /// <summary>
        /// The upper end of a date range is either a year-led numeric date or a named period.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(YearToken), typeof(DateTextArgumentToken) };

        protected override void UpdateTokenContext(TokenContext context)
        {
            // Sets the flag in the token's own _context before the base update, pairing it with
            // the comma and end tokens that close a date; this is the flag IsValidAsNext checks to
            // refuse another "..".
            _context[IsRangeTopKey] = new ContextItem(true, typeof(DateCommaToken), typeof(DateArgumentEndToken));
            base.UpdateTokenContext(context);
        }
    }
}
