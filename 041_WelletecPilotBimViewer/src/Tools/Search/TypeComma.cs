/*
 * Comma between type arguments in the search grammar. It allows only a TypeWhitespaceToken next,
 * and shows a resource hint.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class TypeComma : CommaToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(TypeWhitespaceToken)
        };

        public override string Hint => Properties.Resources.TypeCommaTokenHint;
    }
}
