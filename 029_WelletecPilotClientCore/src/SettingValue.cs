/*
 * Setting value made of one personal string plus an ordered list of common strings. It has value
 * equality, so instances with the same content compare equal.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public class SettingValue : ISettingValue
    {
        /// <summary>
        /// Shared instance with a null Personal and an empty Common list.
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
            return string.Equals(Personal, other.Personal) && Common.SequenceEqual(other.Common);
        }

        /// <summary>
        /// Requires the exact same runtime type, so a derived instance never equals a plain
        /// SettingValue.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SettingValue) obj);
        }

        /// <summary>
        /// Order-sensitive like Equals, so ("a", ["x","y"]) and ("a", ["y","x"]) normally hash
        /// differently. The hash follows Personal and Common, so it changes if either is mutated.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = Personal != null ? Personal.GetHashCode() : 0;
                foreach (var value in Common)
                {
                    hash = (hash*397) ^ (value != null ? value.GetHashCode() : 0);
                }

                return hash;
            }
        }
    }
}
