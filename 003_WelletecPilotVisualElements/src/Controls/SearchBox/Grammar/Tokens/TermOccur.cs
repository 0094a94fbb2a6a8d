/*
 * Whether a search term must match or must not match.
 */
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public enum TermOccur
    {
        Must,
        MustNot
    }
}
