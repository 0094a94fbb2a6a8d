/*
 * Phrase text inside quotes; the closing EndQuotedSearchPhraseToken is the only token allowed
 * after it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal abstract class QuotedSearchPhraseToken : ArgumentToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
            {typeof(EndQuotedSearchPhraseToken),};
    }
}
