using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// Token to separate other tokens from each other.
    /// </summary>
    internal abstract class WhitespaceToken : WhitespaceTokenBase
    {
        public const string TERM_OCCUR = "TermOccur";

        /// <summary>
        /// A single space, used unchanged for display and serialization; no hint is shown.
        /// </summary>
        public override string Alias => " ";

        public override string Hint => string.Empty;

        public override string SerializationAlias => Alias;
    }
}
