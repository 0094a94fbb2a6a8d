using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Numerators;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Asynchronous form of Formatter: the same template syntax and rules, with keyword providers
    /// that are awaited. Placeholders are resolved one after another, in template order.
    /// </summary>
    public class AsyncFormatter<T>
    {
        protected readonly IAsyncNumeratorKeywordProvider<T> _keywordProvider;
        protected readonly Dictionary<string, IArgumentTemplate> _templates;
        protected readonly IContextFactory<T> _contextFactory;

        public AsyncFormatter(IAsyncNumeratorKeywordProvider<T> keywordProvider, Dictionary<string, IArgumentTemplate> templates = null, IContextFactory<T> contextFactory = null)
        {
            _keywordProvider = keywordProvider;
            _templates = templates;
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// When false, a keyword without a value leaves its placeholder in the result as written;
        /// when true, it is replaced with an empty string.
        /// </summary>
        public bool SubstituteEmptyValues { get; set; }

        public async Task<string> FormatAsync(T obj, string formatString, bool useTemplates = true, int depth = 0)
        {
            if (string.IsNullOrEmpty(formatString))
                return formatString;

            var templateFormatter = new AsyncTemplateFormatter<T>(this, _contextFactory, depth);
            var result = new StringBuilder();
            foreach (var segment in FormatTemplate.Parse(formatString).Segments)
            {
                if (!segment.IsPlaceholder)
                {
                    result.Append(segment.Source);
                    continue;
                }

                if (useTemplates && _templates != null && _templates.TryGetValue(segment.Keyword, out var template) && template != null)
                {
                    var list = await GetFormatedArgumentsAsync(obj, segment.Keyword, template.Separator, template.ItemFormat, templateFormatter, depth);
                    result.Append(FormatTemplate.FormatValue(list, null, segment.Alignment));
                    continue;
                }

                var value = await _keywordProvider.GetValueAsync(obj, segment.Keyword, segment.Format, depth);
                if (value == null)
                    result.Append(SubstituteEmptyValues ? FormatTemplate.FormatValue(string.Empty, null, segment.Alignment) : segment.Source);
                else
                    result.Append(FormatTemplate.FormatValue(value, segment.Format, segment.Alignment));
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes a keyword that has an argument template. This base takes the single value of the
        /// keyword; AsyncNumeratorMultiValueFormatter takes all of them.
        /// </summary>
        protected virtual async Task<string> GetFormatedArgumentsAsync(T obj, string keyword, string separator,
            string itemFormat, AsyncTemplateFormatter<T> templateFormatter, int depth = 0)
        {
            var value = await _keywordProvider.GetValueAsync(obj, keyword, null, depth);
            return await templateFormatter.FormatAsync(new[] { value }, separator, itemFormat);
        }
    }
}
