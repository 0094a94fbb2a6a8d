/*
 * Date keyword for the snapshot creation date. It shows a localized alias and hint, serializes
 * under the SearchTokenAliases name, and inherits its date grammar.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class SnapshotCreatedKeywordToken : DateKeywordBaseToken
    {
        public override string Alias => Resources.SnapshotCreatedTokenAlias;

        public override string Hint => Resources.SnapshotCreatedTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.SnapshotCreatedTokenAlias;
    }
}
