using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    /// <summary>
    /// "→context currentVersion;" - which annotations to search: those of the shown version or of all
    /// versions (the document search's context keyword). The value follows the keyword directly.
    /// </summary>
    public class AnnotationSearchContextToken : KeywordToken
    {
        public override string Alias => Resources.SearchContextTokenAlias;

        public override string Hint => Resources.SearchContextTokenHint;

        public override string SerializationAlias => SearchTokenAliases.ContextSearchAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AnnotationSearchContextArgumentToken) };
    }

    /// <summary>
    /// The versions picked from those the annotation search context offers.
    /// </summary>
    public class AnnotationSearchContextArgumentToken : ArgumentToken
    {
        public override bool AllowCustomValues => false;

        /// <summary>
        /// The search stays in the shown version.
        /// </summary>
        public bool IsCurrentVersionSearch => Id == SearchContextItemAliases.CurrentVersion;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AnnotationWhitespaceToken) };
    }
}
