/*
 * Abstract keyword token for date separators that adds no members of its own.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class DateSeparatorToken : KeywordToken
    {
        protected DateSeparatorToken()
        {
            
        }
    }
}
