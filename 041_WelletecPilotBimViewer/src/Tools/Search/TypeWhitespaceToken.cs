using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class TypeWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Only a type argument may follow this whitespace.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(TypeArgumentToken)
        };
    }
}
