// Stand-in for Novell.Directory.Ldap.Controls.LdapSortControl and LdapSortKey (the Novell LDAP
// library, not served by any registry). They become a System.DirectoryServices.Protocols
// SortRequestControl when a virtual-list-view search is sent.
using System.DirectoryServices.Protocols;

namespace Novell.Directory.Ldap.Controls
{
    public class LdapSortKey
    {
        /// <summary>
        /// keyDescription is "[-]attribute[:matchingRule]"; a leading '-' sorts in reverse order.
        /// </summary>
        public LdapSortKey(string keyDescription)
        {
            var key = keyDescription;
            if (key.StartsWith("-"))
            {
                Reverse = true;
                key = key.Substring(1);
            }

            var colon = key.IndexOf(':');
            if (colon >= 0)
            {
                MatchRule = key.Substring(colon + 1);
                key = key.Substring(0, colon);
            }

            Key = key;
        }

        public string Key { get; }

        public bool Reverse { get; }

        public string MatchRule { get; }
    }

    public class LdapSortControl
    {
        private readonly LdapSortKey[] _keys;
        private readonly bool _critical;

        public LdapSortControl(LdapSortKey key, bool critical)
            : this(new[] { key }, critical)
        {
        }

        public LdapSortControl(LdapSortKey[] keys, bool critical)
        {
            _keys = keys;
            _critical = critical;
        }

        internal SortRequestControl ToRequestControl()
        {
            var keys = new SortKey[_keys.Length];
            for (var i = 0; i < _keys.Length; i++)
                keys[i] = new SortKey(_keys[i].Key, _keys[i].MatchRule, _keys[i].Reverse);

            return new SortRequestControl(keys) { IsCritical = _critical };
        }
    }
}
