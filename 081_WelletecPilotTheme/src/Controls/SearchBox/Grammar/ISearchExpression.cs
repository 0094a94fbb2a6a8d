using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    /// <summary>
    /// A parsed search text: its tokens, the first being the start token the factory gave.
    /// ToString gives the text back.
    /// </summary>
    public interface ISearchExpression
    {
        IList<IToken> Tokens { get; }

        bool IsValid { get; }

        /// <summary>
        /// Nothing but whitespace was typed.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// The text ends where the grammar cannot end (e.g. an unclosed quote or group).
        /// </summary>
        bool IsIncomplete { get; }

        string GetValidationErrorText();

        void AddToken(IToken token);
    }

    public interface ISearchExpressionFactory
    {
        ISearchExpression Parse(string expressionString, ISearchExpressionContext context);
    }

    /// <summary>
    /// What the program knows that the grammar needs: the values an argument may take and the
    /// check of the tokens offered after a token.
    /// </summary>
    public interface ISearchExpressionContext
    {
        IEnumerable<IPresetItem> GetPresetItems(IToken target);

        IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens);

        /// <summary>
        /// True for the context that reads the invariant (saved) form: keywords are matched by
        /// their serialization alias and arguments by their preset id.
        /// </summary>
        bool IsInvariantCulture { get; }
    }
}
