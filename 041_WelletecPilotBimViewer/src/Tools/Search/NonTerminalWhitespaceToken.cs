namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// Whitespace token that can be changed to another token.
    /// </summary>
    internal abstract class NonTerminalWhitespaceToken : WhitespaceToken
    {
        /// <summary>
        /// Sealed, so no subclass can turn this whitespace into a terminal token.
        /// </summary>
        public sealed override bool IsTerminal => false;
    }
}
