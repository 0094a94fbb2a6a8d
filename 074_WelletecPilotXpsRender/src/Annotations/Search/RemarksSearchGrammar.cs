/*
 * Defines the grammar and context for the remarks search box. The token types chain through
 * ValidNextTypes. Whitespace leads to free text, more whitespace, or the state keyword. The
 * keyword is followed by its whitespace, a state argument and a ";" end token, which leads back to
 * whitespace. RemarksSearchExpressionContext offers the known states as suggestions once an
 * annotation proxy is set. It also turns a parsed expression into a RemarksFilterString, a value
 * type that compares the text and the state ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Annotations.Search
{
    internal class RemarkSearchWhitespaceToken : WhitespaceToken
    {
        protected override List<Type> ValidNextTypes =>
            new List<Type>()
            {
                typeof(RemarkSearchWhitespaceToken),
                typeof(FullTextToken),
                typeof(RemarksSearchStateToken)
            };
    }

    internal class FullTextToken : ArgumentToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>()
        {
            typeof(RemarkSearchWhitespaceToken)
        };
    }
    /// <summary>
    /// Closes an argument with ";" and writes the same text when serialized.
    /// </summary>
    public abstract class EndToken : KeywordToken
    {
        public override string Alias => ";";

        public override string SerializationAlias => Alias;
    }

    public class RemarksFilterString
    {
        public string FilterString { get; }
        public Guid[] StatesIds { get; }

        public RemarksFilterString(string filterString, Guid[] statesIds)
        {
            // Null inputs become an empty string and an empty array, so GetHashCode and Equals
            // need no null checks.
            FilterString = filterString ?? string.Empty;
            StatesIds = statesIds ?? new Guid[0];
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds the ids into the text's hash as hash*31 + id in sequence order, so the
                // same ids in another order usually hash differently. unchecked lets the
                // multiplication wrap on overflow instead of throwing.
                var hash = FilterString.GetHashCode();
                foreach (var stateId in StatesIds)
                    hash = hash * 31 + stateId.GetHashCode();
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RemarksFilterString f))
                return false;

            return f.FilterString == this.FilterString && f.StatesIds.IsSequenceEqualsTo(this.StatesIds);
        }
    }

    public class RemarksSearchExpressionContext : ISearchExpressionContext
    {
        private IAnnotationProxy _annotationProxy;


        public RemarksSearchExpressionContext() { }

        public IEnumerable<IPresetItem> GetPresetItems(IToken target)
        {
            // Suggestions exist only for a state argument token and only after SetAnnotationProxy
            // has been called; otherwise the list is empty.
            if ( _annotationProxy == null || !(target is RemarkSearchStateArgumentToken token))
                return new IPresetItem[0];

            // A result that is not a sequence of INUserState yields no items. Each item's value is
            // the state id as a string, which GetFilterString parses back into a Guid.
            return (_annotationProxy.GetAnnotationSearchStates() as IEnumerable<INUserState> ?? new List<INUserState>())
                .Select(x => new PresetItem(x.Id.ToString(), x.Title));
                
        }

        public void SetAnnotationProxy(IAnnotationProxy annotationProxy)
        {
            _annotationProxy = annotationProxy;
        }

        public IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens)
        {
            return nextTokens;
        }

        public RemarksFilterString GetFilterString(ISearchExpression searchExpression)
        {
            const string whitespace = " ";
            // Joins the non-empty free-text values with single spaces and trims them. A null
            // expression gives an empty string.
            var filterString = string.Join(whitespace, searchExpression?.Tokens.OfType<FullTextToken>().Select(x => x.Value).Where(x => !string.IsNullOrEmpty(x))
                                       ?? Array.Empty<string>()).Trim();
            // Only the first state argument is read. A missing or unparsable id becomes
            // Guid.Empty, which means no state filter.
            var stateIdArg = searchExpression?.Tokens.OfType<RemarkSearchStateArgumentToken>().FirstOrDefault()?.Id ?? string.Empty;
            var stateId = Guid.TryParse(stateIdArg, out var id) ? id : Guid.Empty;
            // The NONE state also matches Guid.Empty, so the result is [NONE_STATE_ID,
            // Guid.Empty]. Any other parsed id is used alone, and no id gives an empty array.
            var statesIds = stateId != Guid.Empty
                ? stateId == SystemStates.NONE_STATE_ID
                    ? new[] { stateId, Guid.Empty }
                    : new[] { stateId }
                : new Guid[0];
            return new RemarksFilterString(filterString, statesIds);
        }

        /// <summary>
        /// Never assigned, so it is always false.
        /// </summary>
        public bool IsInvariantCulture { get; }
    }

    public class RemarksSearchExpressionFactory : MarkupExtension, ISearchExpressionFactory
    {

        public ISearchExpression Parse(string expressionString, ISearchExpressionContext context)
        {
            // Starts each expression with a RemarkSearchWhitespaceToken, the type from which this
            // grammar's chain of next types begins.
            return new SearchExpression(new RemarkSearchWhitespaceToken(), expressionString, context);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns itself so XAML can create the factory inline as a markup extension.
            return this;
        }
    }

    internal class RemarksSearchStateToken : KeywordToken
    {
        public override string Alias => Resources.IssueStateTokenAlias;
        public override string Hint => Resources.IssueStateTokenHint;

        public override string SerializationAlias => "->remarkState";

        protected override List<Type> ValidNextTypes => new List<Type>()
        {
            typeof(RemarkSearchStateWhitespaceToken)
        };

        public override bool IsValidAsNext(IList<IToken> expressionTokens)
        {
            // Returns false once the expression already holds a state keyword, so the keyword
            // cannot be offered a second time.
            return !expressionTokens.Any(x => x is RemarksSearchStateToken);
        }
    }

    internal class RemarkSearchStateWhitespaceToken : WhitespaceToken
    {
        public override bool IsTerminal => false;

        protected override List<Type> ValidNextTypes => new List<Type>()
        {
            typeof(RemarkSearchStateArgumentToken)
        };
    }

    internal class RemarkSearchStateArgumentToken : ArgumentToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>()
        {
            typeof(RemarkSearchStateEndArgumentToken)
        };
        /// <summary>
        /// Only preset state values are allowed, and suggestions are listed regardless of the text
        /// typed so far.
        /// </summary>
        public override bool AllowCustomValues => false;
        public override bool SuggestIgnoringText => true;
    }

    public class RemarkSearchStateEndArgumentToken : EndToken
    {
        public override string Hint => string.Empty;

        protected override List<Type> ValidNextTypes => new List<Type>()
        {
            typeof(RemarkSearchWhitespaceToken)
        };
    }


}
