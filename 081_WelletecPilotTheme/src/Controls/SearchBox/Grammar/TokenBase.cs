using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    public abstract class TokenBase : IToken
    {
        /// <summary>
        /// The token that opened the group (argument list) this token stands in.
        /// </summary>
        public const string GroupParentKey = "GroupParent";

        protected TokenContext _context = new TokenContext();

        public ITokenContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// true unless a subclass overrides it.
        /// </summary>
        public virtual bool IsTerminal
        {
            get { return true; }
        }

        /// <summary>
        /// The token types that may follow this one; null means none.
        /// </summary>
        protected virtual List<Type> ValidNextTypes
        {
            get { return new List<Type>(); }
        }

        public virtual bool IsValidAsNext(IList<IToken> expressionTokens)
        {
            return true;
        }

        public IList<IToken> GetNextTokens(IList<IToken> expressionTokens)
        {
            return CreateNextTokens()
                .Where(x => x.IsValidAsNext(expressionTokens))
                .ToList();
        }

        internal IEnumerable<IToken> CreateNextTokens()
        {
            return (ValidNextTypes ?? new List<Type>())
                .Where(x => !x.IsAbstract)
                .Select(x => (IToken)Activator.CreateInstance(x));
        }

        /// <summary>
        /// Takes the context the previous token left: items valid up to the previous token's type
        /// end with it, the rest carry on; then this token adds its own.
        /// </summary>
        internal void SetContext(ITokenContext previousContext, IToken previousToken)
        {
            _context = new TokenContext();
            if (previousContext != null)
            {
                foreach (var key in previousContext.Keys)
                {
                    var item = previousContext[key];
                    if (previousToken != null && item.ValidUpTo.Contains(previousToken.GetType()))
                        continue;
                    _context[key] = item;
                }
            }

            UpdateTokenContext(_context);
        }

        /// <summary>
        /// Writes what this token tells the tokens after it (and itself).
        /// </summary>
        protected virtual void UpdateTokenContext(TokenContext context)
        {
        }
    }

    public abstract class ArgumentTokenBase : TokenBase, IArgumentToken
    {
        private bool _isValid = true;

        public string Id { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// How much of the text Parse read (the value, or in the invariant form the preset id).
        /// </summary>
        internal int ParsedLength { get; private set; }

        /// <summary>
        /// true unless a subclass overrides it: a value that matches no preset item is kept.
        /// </summary>
        public virtual bool AllowCustomValues
        {
            get { return true; }
        }

        /// <summary>
        /// Whether the suggestions list every preset item whatever has been typed.
        /// </summary>
        public virtual bool SuggestIgnoringText
        {
            get { return false; }
        }

        public bool IsValid
        {
            get { return _isValid; }
        }

        public abstract string InvalidValueMessage { get; }

        /// <summary>
        /// The value runs to the first place where an alias of a keyword that may follow stands,
        /// or to the end of the text. It is matched to the preset items: by display value, or by
        /// id in the invariant form. A value matching none is invalid unless custom values are
        /// allowed, and every value must pass ValidateAttributeValue.
        /// </summary>
        public virtual IArgumentToken Parse(string expressionString, ISearchExpressionContext items)
        {
            if (string.IsNullOrEmpty(expressionString))
                return null;

            var isInvariant = items != null && items.IsInvariantCulture;
            var end = expressionString.Length;
            // Every keyword that may follow ends the value, whether or not it would be valid there.
            foreach (var next in CreateNextTokens().OfType<IKeywordToken>())
            {
                var alias = isInvariant ? next.SerializationAlias : next.Alias;
                if (string.IsNullOrEmpty(alias))
                    continue;
                var index = expressionString.IndexOf(alias, StringComparison.CurrentCultureIgnoreCase);
                if (index >= 0 && index < end)
                    end = index;
            }

            if (end == 0)
                return null;

            var value = expressionString.Substring(0, end);
            var presets = items != null ? items.GetPresetItems(this) ?? Enumerable.Empty<IPresetItem>() : Enumerable.Empty<IPresetItem>();
            var preset = isInvariant
                ? presets.FirstOrDefault(x => string.Equals(x.Id, value, StringComparison.OrdinalIgnoreCase))
                : presets.FirstOrDefault(x => string.Equals(x.DisplayValue, value, StringComparison.CurrentCultureIgnoreCase));

            Value = preset != null && isInvariant ? preset.DisplayValue : value;
            Id = preset?.Id;
            ParsedLength = value.Length;
            _isValid = (preset != null || AllowCustomValues) && ValidateAttributeValue(preset ?? new PresetItem(null, value));
            return this;
        }

        protected virtual bool ValidateAttributeValue(IPresetItem argumentValue)
        {
            return argumentValue != null;
        }

        /// <summary>
        /// A token's text is its value.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }
}
