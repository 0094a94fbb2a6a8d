/*
 * Markup extension that returns a new DefaultHiddenStyleResourceDictionary on every evaluation, so
 * each use gets its own instance.
 */
using System;
using System.Windows.Markup;

namespace Welletec.Pilot.Theme.Tools
{
    public class DefaultHiddenStyleResourceDictionaryProvider : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new DefaultHiddenStyleResourceDictionary();
        }
    }
}
