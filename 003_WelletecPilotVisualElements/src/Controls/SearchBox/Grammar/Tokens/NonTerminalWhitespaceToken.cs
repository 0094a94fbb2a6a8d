/*
 * Fixes IsTerminal to false; the sealed override stops any subclass from changing it.
 */
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class NonTerminalWhitespaceToken : LocalizedWhitespaceTokenBase
    {
        public sealed override bool IsTerminal => false;
    }
}
