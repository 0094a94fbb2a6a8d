/*
 * Grammar of the sort clause: a keyword, then one or more criteria separated by commas and closed
 * by an end token. Each criterion is a creation-date token or an attribute-name token, followed by
 * whitespace and a required direction arrow. The keyword puts an empty List<SortCriteria> into the
 * token context under SortCriteriasKey. Each criterion token appends an entry through AddCriteria,
 * and the direction token after it sets Ascending on the last entry. The order fixed by
 * ValidNextTypes guarantees a direction always finds its own criterion at the end of the list, and
 * only one sort clause is allowed per expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// "→sortby: &amp;createdDate ↓, →attribute Name ↑;" - the order of the results. The
    /// criteria are gathered in the context under "SortCriterias", one a criterion token; the
    /// direction tokens set the last one's direction.
    /// </summary>
    public class SortByToken : KeywordToken
    {
        /// <summary>
        /// Key shared by every token of the clause; the direction tokens read the list through it
        /// too.
        /// </summary>
        public const string SortCriteriasKey = "SortCriterias";

        public override string Alias => Resources.SortByTokenAlias;

        public override string Hint => Resources.SortByTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.SortByTokenAlias;

        public override bool IsTerminal => false;

        /// <summary>
        /// Refused when the expression already holds a SortByToken anywhere, so a second sort
        /// clause cannot start; on an empty list Any is false and the keyword is offered.
        /// </summary>
        public override bool IsValidAsNext(IList<IToken> expressionTokens)
        {
            return !expressionTokens.Any(x => x is SortByToken);
        }

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SortByWhitespaceToken) };

        /// <summary>
        /// The base update runs first; then a new empty list replaces any earlier value under the
        /// key, paired with SortByEndToken as the ContextItem's type argument.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[SortCriteriasKey] = new ContextItem(new List<SortCriteria>(), typeof(SortByEndToken));
        }

        /// <summary>
        /// The as-cast with ?. means nothing is added, and nothing throws, when the value under the
        /// key is not a List&lt;SortCriteria&gt;.
        /// </summary>
        internal static void AddCriteria(TokenContext context, SortCriteria criteria)
        {
            (context[SortCriteriasKey].Value as List<SortCriteria>)?.Add(criteria);
        }
    }

    public class SortByWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SortByCreatedDateToken),
            typeof(SortByAttributeToken)
        };
    }

    /// <summary>
    /// Criterion for the creation date: it appends a DateCreated/DateTime entry and leaves
    /// FieldName unset.
    /// </summary>
    public class SortByCreatedDateToken : NonTerminalKeywordToken
    {
        public override string Alias => Resources.SortByCreatedDateAlias;

        public override string Hint => Resources.SortBy;

        public override string SerializationAlias => SearchTokenAliases.SortByCreatedDateAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AfterSortCriteriaWhitespaceToken) };

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            SortByToken.AddCriteria(context, new SortCriteria
            {
                SortFieldSource = SortFieldSource.DateCreated,
                SortFieldType = SortFieldType.DateTime
            });
        }
    }

    public class SortByAttributeToken : NonTerminalKeywordToken
    {
        public override string Alias => Resources.SortByAttributeTokenAlias;

        public override string Hint => Resources.SortByAttributeTokenHint;

        /// <summary>
        /// Serialized with the same alias as the filtering AttributeToken.
        /// </summary>
        public override string SerializationAlias => SearchTokenAliases.AttributeTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SortByAttributeNameWhitespaceToken) };
    }

    public class SortByAttributeNameWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Each name token stands for one attribute kind and fixes the SortFieldType recorded for
        /// it; unlike the filter's attribute-name list, no element-book kind is offered.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SortStringAttributeNameToken),
            typeof(SortDateAttributeNameToken),
            typeof(SortIntegerNumberAttributeNameToken),
            typeof(SortFloatNumberAttributeNameToken),
            typeof(SortOrgUnitAttributeNameToken),
            typeof(SortUserStateAttributeNameToken),
            typeof(SortBooleanAttributeNameToken)
        };
    }

    /// <summary>
    /// The attribute sorted by, picked from the attributes of its kind the context offers.
    /// </summary>
    public abstract class SortAttributeNameTokenBase : AttributeNameTokenBase
    {
        protected abstract SortFieldType FieldType { get; }

        public override bool IsTerminal => false;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AfterSortCriteriaWhitespaceToken) };

        /// <summary>
        /// Value is the attribute name picked; choosing Name through SortStringAttributeNameToken
        /// appends { Attribute, String, "Name" } to the list.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            SortByToken.AddCriteria(context, new SortCriteria
            {
                SortFieldSource = SortFieldSource.Attribute,
                SortFieldType = FieldType,
                FieldName = Value
            });
        }
    }

    public class SortStringAttributeNameToken : SortAttributeNameTokenBase
    {
        protected override SortFieldType FieldType => SortFieldType.String;
    }

    public class SortDateAttributeNameToken : SortAttributeNameTokenBase
    {
        protected override SortFieldType FieldType => SortFieldType.DateTime;
    }

    public class SortIntegerNumberAttributeNameToken : SortAttributeNameTokenBase
    {
        protected override SortFieldType FieldType => SortFieldType.Integer;
    }

    public class SortFloatNumberAttributeNameToken : SortAttributeNameTokenBase
    {
        protected override SortFieldType FieldType => SortFieldType.Double;
    }

    public class SortOrgUnitAttributeNameToken : SortAttributeNameTokenBase
    {
        protected override SortFieldType FieldType => SortFieldType.OrgUnit;
    }

    public class SortUserStateAttributeNameToken : SortAttributeNameTokenBase
    {
        protected override SortFieldType FieldType => SortFieldType.UserState;
    }

    public class SortBooleanAttributeNameToken : SortAttributeNameTokenBase
    {
        protected override SortFieldType FieldType => SortFieldType.Boolean;
    }

    public class AfterSortCriteriaWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Only a direction may follow a criterion, so every entry gets Ascending set explicitly
        /// before a comma or the end is reached.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SortAscendingToken),
            typeof(SortDescendingToken)
        };
    }

    public abstract class SortDirectionTokenBase : NonTerminalKeywordToken
    {
        protected abstract bool Ascending { get; }

        /// <summary>
        /// The arrows come from SearchTokenAliases rather than Resources, so Alias and
        /// SerializationAlias are the same string.
        /// </summary>
        public override string SerializationAlias => Alias;

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(SortByEndToken),
            typeof(SortByCommaToken)
        };

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Changes only the last criterion. For "&createdDate ↓, →attribute Name ↑", ↓ sets the
            // date entry to false while it is last; then Name is appended and ↑ sets that entry to
            // true. A missing list or an empty one leaves nothing to change.
            var criteria = (context[SortByToken.SortCriteriasKey].Value as List<SortCriteria>)?.LastOrDefault();
            if (criteria != null)
                criteria.Ascending = Ascending;
        }
    }

    public class SortAscendingToken : SortDirectionTokenBase
    {
        protected override bool Ascending => true;

        public override string Alias => SearchTokenAliases.SortAscendingTokenAlias;

        public override string Hint => Resources.SortAscendingTokenHint;
    }

    public class SortDescendingToken : SortDirectionTokenBase
    {
        protected override bool Ascending => false;

        public override string Alias => SearchTokenAliases.SortDescendingTokenAlias;

        public override string Hint => Resources.SortDescendingTokenHint;
    }

    public class SortByCommaToken : CommaToken
    {
        public override string Hint => Resources.SortByCommaTokenHint;

        public override bool IsTerminal => false;

        /// <summary>
        /// Returns to the whitespace after the keyword, so the next criterion is chosen from the
        /// same two kinds.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(SortByWhitespaceToken) };
    }

    public class SortByEndToken : EndToken
    {
        public override string Hint => Resources.SortByEndTokenHint;

        /// <summary>
        /// Ends the clause; control goes back to the general whitespace token.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
