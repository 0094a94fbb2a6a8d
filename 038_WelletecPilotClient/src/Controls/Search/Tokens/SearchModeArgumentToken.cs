using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.Client.Controls.Search.Tokens
{
    /// <summary>
    /// The search mode picked from those the context offers (attributes, files, files and
    /// attributes).
    /// </summary>
    public class SearchModeArgumentToken : ArgumentToken
    {
        public override bool AllowCustomValues => false;

        public SearchTarget SearchTarget
        {
            get
            {
                if (Id == SearchPresetItemAliases.Files)
                    return SearchTarget.Files;
                if (Id == SearchPresetItemAliases.FilesAndAttributes)
                    return SearchTarget.Files | SearchTarget.Attributes;
                return SearchTarget.Attributes;
            }
        }

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
