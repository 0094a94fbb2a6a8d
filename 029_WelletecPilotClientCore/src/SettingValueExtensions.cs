/*
 * Helpers that flatten a setting value into one string or pick its first value. A null value
 * yields null from each of them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.ClientCore
{
    public static class SettingValueExtensions
    {
        /// <summary>
        /// Personal comes first, then common entries in order, skipping null and empty strings. If
        /// nothing remains, the result is null, not "". For example, Personal "a" and Common ["",
        /// "b"] with ", " give "a, b".
        /// </summary>
        public static string Join(this ISettingValue value, string separator)
        {
            if (value == null)
                return null;

            var values = new List<string>();
            if (!string.IsNullOrEmpty(value.Personal))
                values.Add(value.Personal);

            foreach (var common in value.Common)
            {
                if (!string.IsNullOrEmpty(common))
                    values.Add(common);
            }

            if (!values.Any())
                return null;
            return string.Join(separator, values);
        }

        public static string JoinCommonOnly(this ISettingValue value, string separator)
        {
            if (value == null)
                return null;

            var values = new List<string>();

            foreach (var common in value.Common)
            {
                if (!string.IsNullOrEmpty(common))
                    values.Add(common);
            }

            if (!values.Any())
                return null;
            return string.Join(separator, values);
        }

        /// <summary>
        /// Personal wins even when empty, since ?? only skips null; otherwise the result is the
        /// first non-null common entry, which may itself be empty.
        /// </summary>
        public static string FirstNotNull(this ISettingValue value)
        {
            return value?.Personal ?? value?.Common.FirstOrDefault(x => x != null);
        }
    }
}
