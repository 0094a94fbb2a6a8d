/*
 * A full-text argument token whose one valid next type is FulltextWhitespaceToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar
{
    public class FullTextToken : ArgumentToken
    {
        /// <summary>
        /// The list is set once per instance.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>() { typeof(FulltextWhitespaceToken) };
        
        
       
    }
}
