using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkStartQuotedSearchPhraseToken : StartQuotedSearchPhraseToken
    {
        /// <summary>
        /// An opening quote must be followed by the phrase text itself.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkQuotedSearchPhraseToken),
        };
    }
}
