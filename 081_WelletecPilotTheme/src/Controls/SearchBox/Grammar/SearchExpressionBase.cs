using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welletec.Pilot.Theme.Controls.SearchBox.Regexp;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    /// <summary>
    /// Splits a typed text into tokens. Tokens[0] is the start token (it stands for no text);
    /// from each token on, the tokens that may follow it are tried at the current position:
    /// keywords first, the longest alias winning (in the invariant form their serialization
    /// alias), then arguments, which read their value up to the next alias that may follow
    /// them. Text that nothing can read becomes one UnexpectedToken and the expression is
    /// invalid; an expression ending on a token that is not terminal is incomplete.
    /// </summary>
    public abstract class SearchExpressionBase : ISearchExpression
    {
        private readonly List<IToken> _tokens = new List<IToken>();
        private readonly ISearchExpressionContext _context;
        private string _validationError;

        protected SearchExpressionBase(IToken startToken, string expressionString, ISearchExpressionContext context)
        {
            if (startToken == null)
                throw new ArgumentNullException(nameof(startToken));

            _context = context;
            AddToken(startToken);
            Tokenize(expressionString ?? string.Empty);
        }

        /// <summary>
        /// Format of the error for text that no token reads: {0} the position, {1} the text.
        /// </summary>
        protected abstract string ExpressionGeneralErrorString { get; }

        /// <summary>
        /// Format of the list of what was expected there: {0} the aliases.
        /// </summary>
        protected abstract string ExpressionExpectedSymbolsString { get; }

        public IList<IToken> Tokens
        {
            get { return _tokens; }
        }

        public bool IsValid
        {
            get { return _validationError == null && _tokens.OfType<IArgumentToken>().All(x => x.IsValid); }
        }

        public bool IsEmpty
        {
            get { return _tokens.Skip(1).All(x => x is IKeywordToken keyword && string.IsNullOrWhiteSpace(keyword.Alias)); }
        }

        public bool IsIncomplete
        {
            get { return !_tokens.Last().IsTerminal; }
        }

        public string GetValidationErrorText()
        {
            if (_validationError != null)
                return _validationError;

            return _tokens.OfType<IArgumentToken>().FirstOrDefault(x => !x.IsValid)?.InvalidValueMessage;
        }

        public void AddToken(IToken token)
        {
            var previous = _tokens.LastOrDefault();
            (token as TokenBase)?.SetContext(previous?.Context, previous);
            _tokens.Add(token);
        }

        /// <summary>
        /// Escapes the query syntax in a typed word, so that it is searched for as written; the
        /// wildcards * and ? stay.
        /// </summary>
        public static string EscapeKeyword(string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
                return keyword;

            return SearchRegexps.QuerySpecialCharacters.Replace(keyword, m => "\\" + m.Value);
        }

        /// <summary>
        /// A phrase searched for as a whole: in quotes, its backslashes and quotes escaped.
        /// </summary>
        public static string EscapeSearchPhrase(string phrase)
        {
            return "\"" + (phrase ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// The text of the tokens after the start token.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            foreach (var token in _tokens.Skip(1))
                result.Append(token);
            return result.ToString();
        }

        private void Tokenize(string text)
        {
            var isInvariant = _context != null && _context.IsInvariantCulture;
            var position = 0;
            while (position < text.Length)
            {
                var current = _tokens.Last();
                var nextTokens = current.GetNextTokens(_tokens);
                if (_context != null)
                    nextTokens = _context.ValidateNextTokens(this, current, nextTokens) ?? new List<IToken>();

                var rest = text.Substring(position);
                var keyword = nextTokens.OfType<IKeywordToken>()
                    .Select(x => new { Token = x, Alias = isInvariant ? x.SerializationAlias : x.Alias })
                    .Where(x => !string.IsNullOrEmpty(x.Alias) && rest.StartsWith(x.Alias, StringComparison.CurrentCultureIgnoreCase))
                    .OrderByDescending(x => x.Alias.Length)
                    .FirstOrDefault();
                if (keyword != null)
                {
                    AddToken(keyword.Token);
                    position += keyword.Alias.Length;
                    continue;
                }

                // Of the arguments that read a value, the first valid one wins (e.g. the attribute
                // name token of the attribute's kind), else the first.
                var parsed = nextTokens.OfType<IArgumentToken>()
                    .Select(x => x.Parse(rest, _context))
                    .Where(x => x != null)
                    .ToList();
                var argument = parsed.FirstOrDefault(x => x.IsValid) ?? parsed.FirstOrDefault();
                if (argument != null)
                {
                    AddToken(argument);
                    position += (argument as ArgumentTokenBase)?.ParsedLength ?? argument.Value.Length;
                    continue;
                }

                var expected = nextTokens.OfType<IKeywordToken>().Select(x => isInvariant ? x.SerializationAlias : x.Alias)
                    .Where(x => !string.IsNullOrEmpty(x)).Distinct().Select(x => "'" + x + "'");
                _validationError = string.Format(ExpressionGeneralErrorString, position, rest) + " " +
                                   string.Format(ExpressionExpectedSymbolsString, string.Join(", ", expected));
                AddToken(new UnexpectedToken().Parse(rest, null));
                return;
            }
        }
    }
}
