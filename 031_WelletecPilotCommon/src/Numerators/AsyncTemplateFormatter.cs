/*
 * Joins a sequence of values into one string, formatting them one after another, so the output
 * keeps the input order. A value is formatted again as a nested template, one level deeper, only
 * when an item format is given and the value is either an object the context factory can wrap or a
 * T. Every other value goes to FormatTemplate.FormatValue.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Numerators
{
    /// <summary>
    /// Asynchronous form of TemplateFormatter, with the same rules.
    /// </summary>
    public class AsyncTemplateFormatter<T>
    {
        private readonly AsyncFormatter<T> _formatter;
        private readonly IContextFactory<T> _contextFactory;
        private readonly int _depth;

        public AsyncTemplateFormatter(AsyncFormatter<T> formatter, IContextFactory<T> contextFactory, int depth)
        {
            _formatter = formatter;
            _contextFactory = contextFactory;
            _depth = depth;
        }

        public async Task<string> FormatAsync(IEnumerable<object> values, string separator, string itemFormat)
        {
            var items = new List<string>();
            foreach (var value in values)
            {
                // Null values are skipped entirely and add neither text nor a separator: a, null,
                // b with ", " gives "a, b".
                if (value == null)
                    continue;
                items.Add(await FormatItemAsync(value, itemFormat));
            }

            return string.Join(separator ?? TemplateFormatter<T>.DefaultSeparator, items);
        }

        private async Task<string> FormatItemAsync(object value, string itemFormat)
        {
            if (!string.IsNullOrEmpty(itemFormat))
            {
                if (_contextFactory != null && value is INObject obj)
                    return await _formatter.FormatAsync(_contextFactory.GetContext(obj), itemFormat, true, _depth + 1);
                if (value is T source)
                    return await _formatter.FormatAsync(source, itemFormat, true, _depth + 1);
            }

            // No alignment is applied here; with an empty format the value is written as its plain
            // string.
            return FormatTemplate.FormatValue(value, itemFormat, null);
        }
    }
}
