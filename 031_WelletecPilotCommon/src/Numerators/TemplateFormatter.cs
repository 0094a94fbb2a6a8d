using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Numerators
{
    /// <summary>
    /// Writes the values of one keyword as a list. An object value is written by formatting the
    /// item format against it (through the context factory when there is one), so "{Name}" as
    /// item format lists the names of the objects; any other value uses the item format as its
    /// format string. Null values are skipped.
    /// </summary>
    public class TemplateFormatter<T>
    {
        /// <summary>
        /// Used when the template gives no separator.
        /// </summary>
        public const string DefaultSeparator = ", ";

        private readonly Formatter<T> _formatter;
        private readonly IContextFactory<T> _contextFactory;
        private readonly int _depth;

        public TemplateFormatter(Formatter<T> formatter, IContextFactory<T> contextFactory, int depth)
        {
            _formatter = formatter;
            _contextFactory = contextFactory;
            _depth = depth;
        }

        public string Format(IEnumerable<object> values, string separator, string itemFormat)
        {
            var items = new List<string>();
            foreach (var value in values)
            {
                if (value == null)
                    continue;
                items.Add(FormatItem(value, itemFormat));
            }

            return string.Join(separator ?? DefaultSeparator, items);
        }

        private string FormatItem(object value, string itemFormat)
        {
            if (!string.IsNullOrEmpty(itemFormat))
            {
                if (_contextFactory != null && value is INObject obj)
                    return _formatter.Format(_contextFactory.GetContext(obj), itemFormat, true, _depth + 1);
                if (value is T source)
                    return _formatter.Format(source, itemFormat, true, _depth + 1);
            }

            return FormatTemplate.FormatValue(value, itemFormat, null);
        }
    }
}
