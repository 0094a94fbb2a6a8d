/*
 * Mirrors the author grammar for the changed-by filter. Whitespace may repeat or lead to a "me" or
 * plain argument, and each argument ends with ChangedByEndArgumentToken or continues after
 * ChangedByCommaToken.
 */
using Welletec.Pilot.VisualElements.Properties;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class ChangedByWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(ChangedByWhitespaceToken),
            typeof(ChangedByMeArgumentToken),
            typeof(ChangedByArgumentToken)
        };
    }

    public abstract class ChangedByArgumentTokenBase : OrgUnitArgumentTokenBase
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(ChangedByEndArgumentToken),
            typeof(ChangedByCommaToken)
        };
    }
}
