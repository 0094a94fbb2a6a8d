/*
 * Flattens an ISettingValue, which is a personal string plus common strings, into separator-joined
 * text. Also provides SettingValue, a list-backed implementation compared by value.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class SettingValueExtensions
    {
        /// <summary>
        /// Personal comes first, then the common items in order, skipping null or empty parts. For
        /// example, Personal "a" and Common ["", "b"] with ";" give "a;b". Returns null, not an
        /// empty string, when the value is null or nothing remains.
        /// </summary>
        public static string Join(this ISettingValue value, string separator)
        {
            if (value == null)
            {
                return null;
            }

            var list = new List<string>();
            
            if (!string.IsNullOrEmpty(value.Personal))
            {
                list.Add(value.Personal);
            }

            foreach (var item in value.Common)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    list.Add(item);
                }
            }

            if (!list.Any())
            {
                return null;
            }

            return string.Join(separator, list);
        }

        /// <summary>
        /// Like Join but ignores Personal, returning null when there is no non-empty common item.
        /// </summary>
        public static string JoinCommonOnly(this ISettingValue value, string separator)
        {
            if (value == null)
            {
                return null;
            }

            var list = new List<string>();
            foreach (var item in value.Common)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    list.Add(item);
                }
            }

            if (!list.Any())
            {
                return null;
            }

            return string.Join(separator, list);
        }

        public static string FirstNotNull(this ISettingValue value)
        {
            if (value == null)
            {
                return null;
            }

            // Because ?? tests only for null, an empty Personal still wins over the common values.
            // Only a null Personal falls back to the first non-null common item, which may itself
            // be empty.
            return value.Personal ?? value.Common.FirstOrDefault(x=> x != null);
        }
    }

    public class SettingValue : ISettingValue
    {
        /// <summary>
        /// Shared instance with a null Personal and an empty Common, typed as ISettingValue, whose
        /// Common is read-only.
        /// </summary>
        public static readonly ISettingValue Null = new SettingValue();

        public SettingValue()
        {
            Common = new List<string>();
        }

        public string Personal { get; set; }

        public List<string> Common { get; }

        IReadOnlyCollection<string> ISettingValue.Common => Common;

        protected bool Equals(SettingValue other)
        {
            // Order matters: Common ["a","b"] is not equal to ["b","a"].
            return string.Equals(Personal, other.Personal) && Common.SequenceEqual(other.Common);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SettingValue)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = (Personal != null ? Personal.GetHashCode() : 0);
                foreach (var common in Common)
                {
                    // Multiplying by 397 before each XOR makes the hash depend on order, which
                    // matches the order-sensitive Equals.
                    hash = (hash * 397) ^ (common != null ? common.GetHashCode() : 0);
                }

                return hash;
            }
        }
    }
}
