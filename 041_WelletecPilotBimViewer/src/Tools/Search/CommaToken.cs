using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// Token to separate arguments from each other.
    /// </summary>
    internal abstract class CommaToken : KeywordToken
    {
        /// <summary>
        /// The separator alias is used unchanged for both display and serialization.
        /// </summary>
        public override string Alias => SearchTokenAliases.SeparatorAlias;

        public override string SerializationAlias => Alias;
    }
}
