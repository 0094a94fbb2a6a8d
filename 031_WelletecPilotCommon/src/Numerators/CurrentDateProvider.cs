using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common.Numerators
{
    /// <summary>
    /// Answers the keyword CurrentDate with the date and time now, e.g. "{CurrentDate:yyyy}"; the
    /// format, if any, is applied with the current culture. Any other keyword gives null, so the
    /// next provider is asked. Works for any source object.
    /// </summary>
    public class CurrentDateProvider : INumeratorKeywordProvider<object>, IAsyncNumeratorKeywordProvider<object>
    {
        public const string KEYWORD = "CurrentDate";

        private readonly bool _useUtc;

        /// <param name="useUtc">UTC time instead of this machine's local time.</param>
        public CurrentDateProvider(bool useUtc)
        {
            _useUtc = useUtc;
        }

        public object GetValue(object obj, string keyword, string format, int depth = 0)
        {
            if (!string.Equals(keyword, KEYWORD, StringComparison.OrdinalIgnoreCase))
                return null;

            var now = _useUtc ? DateTime.UtcNow : DateTime.Now;
            return string.IsNullOrEmpty(format) ? now : now.ToString(format, CultureInfo.CurrentCulture);
        }

        public IEnumerable<object> GetValues(object obj, string keyword, string format, int depth = 0)
        {
            return new[] { GetValue(obj, keyword, format, depth) };
        }

        public Task<object> GetValueAsync(object obj, string keyword, string format, int depth = 0)
        {
            return Task.FromResult(GetValue(obj, keyword, format, depth));
        }

        public Task<IEnumerable<object>> GetValuesAsync(object obj, string keyword, string format, int depth = 0)
        {
            return Task.FromResult(GetValues(obj, keyword, format, depth));
        }
    }
}
