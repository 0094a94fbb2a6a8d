/*
 * Grammar of the level term: the keyword, whitespace, one whole-number argument and the end token,
 * after which general whitespace follows. There is no comma, so only one level can be given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// "→level 2;" - the depth of the object in the tree.
    /// </summary>
    public class LevelToken : KeywordToken
    {
        public override string Alias => Resources.LevelTokenAlias;

        public override string Hint => Resources.LevelTokenHint;

        public override string SerializationAlias => SearchTokenAliases.LevelTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(LevelWhitespaceToken) };
    }

    public class LevelWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(LevelArgumentToken) };
    }

    /// <summary>
    /// A whole number typed by the user.
    /// </summary>
    public class LevelArgumentToken : ArgumentToken
    {
        /// <summary>
        /// The level typed; null when the value is not a whole number.
        /// </summary>
        public int? ParsedLevel => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var level) ? level : null;

        /// <summary>
        /// Accepts a preset value only when the base check passes and its display text parses as an
        /// integer in the invariant culture, as ParsedLevel does: "2" gives 2, while "two" or "2.5"
        /// fail. NumberStyles.Integer also accepts a sign and surrounding spaces, so " -1" passes.
        /// </summary>
        protected override bool ValidateAttributeValue(Welletec.Pilot.Theme.Controls.SearchBox.PresetItems.IPresetItem argumentValue)
        {
            return base.ValidateAttributeValue(argumentValue)
                   && int.TryParse(argumentValue.DisplayValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        }

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(LevelArgumentEndToken) };
    }

    public class LevelArgumentEndToken : EndToken
    {
        public override string Hint => Resources.LevelArgumentEndTokenHint;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
