/*
 * Unquoted search phrase that must be followed by whitespace and must have a non-empty display
 * value.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal abstract class SearchPhraseToken : ArgumentToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
            {typeof(WhitespaceToken),};

        public override IArgumentToken Parse(string expressionString, ISearchExpressionContext items)
        {
            // A non-null base result of another type makes this cast throw InvalidCastException; a
            // null result passes through as null.
            return( SearchPhraseToken)base.Parse(expressionString, items);
        }

        protected override bool ValidateAttributeValue(IPresetItem argumentValue)
        {
            // Both checks must pass; a null item counts as empty.
            return base.ValidateAttributeValue(argumentValue) && !string.IsNullOrEmpty(argumentValue?.DisplayValue);
        }
    }
}
