using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    /// <summary>
    /// One piece of a search expression: a keyword (typed as its alias), an argument (a typed
    /// value) or a command offered in the suggestions.
    /// </summary>
    public interface IToken
    {
        /// <summary>
        /// The context this token sees: what the tokens before it left (term occur, group
        /// parent, ranges), see ContextItem.ValidUpTo.
        /// </summary>
        ITokenContext Context { get; }

        /// <summary>
        /// Whether the expression may end after this token.
        /// </summary>
        bool IsTerminal { get; }

        /// <summary>
        /// New instances of the tokens that may follow this one.
        /// </summary>
        IList<IToken> GetNextTokens(IList<IToken> expressionTokens);

        /// <summary>
        /// Whether this token may follow the tokens already in the expression.
        /// </summary>
        bool IsValidAsNext(IList<IToken> expressionTokens);
    }

    public interface IKeywordToken : IToken
    {
        string Alias { get; }

        string Hint { get; }

        /// <summary>
        /// The culture-independent alias, written in the invariant (saved) form of an expression.
        /// </summary>
        string SerializationAlias { get; }

        bool IsSuggestible { get; }
    }

    public interface IArgumentToken : IToken
    {
        /// <summary>
        /// The preset item's id the value was matched to, or null for a custom value.
        /// </summary>
        string Id { get; }

        string Value { get; }

        bool AllowCustomValues { get; }

        bool SuggestIgnoringText { get; }

        bool IsValid { get; }

        string InvalidValueMessage { get; }

        /// <summary>
        /// Reads this argument's value from the start of expressionString; null when none stands
        /// there.
        /// </summary>
        IArgumentToken Parse(string expressionString, ISearchExpressionContext items);
    }

    /// <summary>
    /// A suggestion that runs something (e.g. opens a selector) instead of being typed.
    /// </summary>
    public interface ICommandToken : IToken
    {
        string Alias { get; }

        string Hint { get; }

        IEnumerable<IPresetItem> GetPresetItems(ISearchExpressionContext context);
    }

    public interface ITokenContext
    {
        IEnumerable<string> Keys { get; }

        ContextItem this[string key] { get; }
    }
}
