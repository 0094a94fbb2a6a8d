/*
 * Argument token with an empty successor list, so no token type is listed as valid after it.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class UnexpectedToken : ArgumentToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>();
    }
}
