/*
 * File-type filter keyword. The UI shows a localized alias and hint, while serialization writes
 * the fixed SearchTokenAliases value. It leads through FileTypeWhitespaceToken to a single
 * FileTypeArgumentToken.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class FileTypeToken : KeywordToken
    {
        protected override List<System.Type> ValidNextTypes => new List<System.Type> { typeof(FileTypeWhitespaceToken) };

        public override string Alias => Resources.FileTypeTokenAlias;

        public override string Hint => Resources.FileTypeTokenHint;

        public override string SerializationAlias => SearchTokenAliases.FileTypeTokenAlias;
    }
}
