// Stand-in for Novell.Directory.Ldap.LdapEntry, LdapAttributeSet and LdapAttribute (the Novell
// LDAP library, not served by any registry). They hold what a System.DirectoryServices.Protocols
// search returned: the entry's DN and its attribute values as strings.
using System;
using System.Collections.Generic;

namespace Novell.Directory.Ldap
{
    public class LdapEntry
    {
        private readonly LdapAttributeSet _attributes;

        public LdapEntry(string dn, LdapAttributeSet attributes)
        {
            Dn = dn;
            _attributes = attributes ?? new LdapAttributeSet();
        }

        public string Dn { get; }

        public LdapAttributeSet GetAttributeSet()
        {
            return _attributes;
        }
    }

    /// <summary>
    /// Attribute names are matched ignoring case, as LDAP does.
    /// </summary>
    public class LdapAttributeSet : Dictionary<string, LdapAttribute>
    {
        public LdapAttributeSet()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public LdapAttribute GetAttribute(string name)
        {
            return TryGetValue(name, out var attribute) ? attribute : null;
        }

        public void Add(LdapAttribute attribute)
        {
            this[attribute.Name] = attribute;
        }
    }

    public class LdapAttribute
    {
        private readonly string[] _values;

        public LdapAttribute(string name, string[] values)
        {
            Name = name;
            _values = values ?? Array.Empty<string>();
        }

        public string Name { get; }

        /// <summary>
        /// The first value, or null when the attribute has none.
        /// </summary>
        public string StringValue => _values.Length > 0 ? _values[0] : null;

        public string[] StringValueArray => (string[])_values.Clone();
    }
}
