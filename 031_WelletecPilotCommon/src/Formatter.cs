using System.Collections.Generic;
using System.Text;
using Welletec.Pilot.Common.Numerators;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Fills the placeholders of a template ("{keyword,alignment:format}", see FormatTemplate)
    /// with the values a keyword provider gives for a source object. A keyword with an argument
    /// template is written as a list: each value in the template's item format, joined by its
    /// separator.
    /// </summary>
    public class Formatter<T>
    {
        protected readonly INumeratorKeywordProvider<T> _keywordProvider;
        protected readonly Dictionary<string, IArgumentTemplate> _templates;
        protected readonly IContextFactory<T> _contextFactory;

        public Formatter(INumeratorKeywordProvider<T> keywordProvider, Dictionary<string, IArgumentTemplate> templates = null, IContextFactory<T> contextFactory = null)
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

        /// <summary>
        /// useTemplates false ignores the argument templates and writes every keyword as a single
        /// value; depth is handed on to the keyword provider and grows by one for each nested
        /// item format.
        /// </summary>
        public string Format(T obj, string formatString, bool useTemplates = true, int depth = 0)
        {
            if (string.IsNullOrEmpty(formatString))
                return formatString;

            var templateFormatter = new TemplateFormatter<T>(this, _contextFactory, depth);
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
                    var list = GetFormatedArguments(obj, segment.Keyword, template.Separator, template.ItemFormat, templateFormatter, depth);
                    result.Append(FormatTemplate.FormatValue(list, null, segment.Alignment));
                    continue;
                }

                var value = _keywordProvider.GetValue(obj, segment.Keyword, segment.Format, depth);
                if (value == null)
                    result.Append(SubstituteEmptyValues ? FormatTemplate.FormatValue(string.Empty, null, segment.Alignment) : segment.Source);
                else
                    result.Append(FormatTemplate.FormatValue(value, segment.Format, segment.Alignment));
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes a keyword that has an argument template. This base takes the single value of the
        /// keyword; NumeratorMultiValueFormatter takes all of them.
        /// </summary>
        protected virtual string GetFormatedArguments(T obj, string keyword, string separator,
            string itemFormat, TemplateFormatter<T> templateFormatter, int depth = 0)
        {
            var value = _keywordProvider.GetValue(obj, keyword, null, depth);
            return templateFormatter.Format(new[] { value }, separator, itemFormat);
        }
    }
}
