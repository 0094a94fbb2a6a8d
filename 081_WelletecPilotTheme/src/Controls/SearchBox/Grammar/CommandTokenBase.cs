/*
 * Base classes for grammar tokens. CommandTokenBase has overridable Alias and Hint, which are null
 * unless a subclass overrides them, and gets its preset suggestions by passing itself to the
 * search expression context.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    public abstract class CommandTokenBase : TokenBase, ICommandToken
    {
        public virtual string Alias
        {
            get;
        }

        public virtual string Hint
        {
            get;
        }

        public IEnumerable<IPresetItem> GetPresetItems(ISearchExpressionContext context)
        {
            return context.GetPresetItems(this);
        }
    }

    public abstract class WhitespaceTokenBase : KeywordToken
    {
    }
}
