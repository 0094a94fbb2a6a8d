/*
 * Base for the attribute-value comma tokens, giving them a shared hint from resources.
 */
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class AttributeCommaBase : CommaToken
    {
        public override string Hint
        {
            get { return Resources.AttributeCommaTokenHint; }
        }
    }
}
