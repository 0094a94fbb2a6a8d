/*
 * Sync and async formatter variants that expand a keyword into every value the keyword provider
 * returns for the object. The template formatter then joins those values using the separator and
 * the per-item format.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public class NumeratorMultiValueFormatter<T> : Formatter<T>
    {
        /// <summary>
        /// The templates and contextFactory arguments are optional and are passed unchanged to the
        /// base Formatter.
        /// </summary>
        public NumeratorMultiValueFormatter(INumeratorKeywordProvider<T> keywordProvider, Dictionary<string, IArgumentTemplate> templates = null, IContextFactory<T> contextFactory = null)
            : base(keywordProvider, templates, contextFactory)
        {}

        protected override string GetFormatedArguments(T obj, string keyword, string separator,
            string itemFormat, Numerators.TemplateFormatter<T> templateFormatter, int depth = 0)
        {
            // ToList enumerates the provider's sequence once, here, and hands the template
            // formatter a complete list.
            var values = _keywordProvider
                .GetValues(obj, keyword, null, depth)
                .ToList();

            return templateFormatter.Format(values, separator, itemFormat);
        }
    }

    public class AsyncNumeratorMultiValueFormatter<T> : AsyncFormatter<T>
    {
        public AsyncNumeratorMultiValueFormatter(IAsyncNumeratorKeywordProvider<T> keywordProvider,
            Dictionary<string, IArgumentTemplate> templates = null,
            IContextFactory<T> contextFactory = null)
            : base(keywordProvider, templates, contextFactory)
        { }

        /// <summary>
        /// Async counterpart of the synchronous override: it awaits the provider first, then the
        /// template formatter, so the two steps run strictly in order.
        /// </summary>
        protected override async Task<string> GetFormatedArgumentsAsync(T obj, string keyword, string separator,
            string itemFormat, Numerators.AsyncTemplateFormatter<T> templateFormatter, int depth = 0)
        {
            var values = (await _keywordProvider.GetValuesAsync(obj, keyword, null, depth))
                .ToList();

            return await templateFormatter.FormatAsync(values, separator, itemFormat);
        }
    }
}
