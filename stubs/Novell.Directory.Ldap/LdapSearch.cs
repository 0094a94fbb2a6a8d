// Stand-in for Novell.Directory.Ldap.LdapSearchConstraints, SearchOptions, LdapMessage,
// LdapSearchResult and LdapSearchQueue (the Novell LDAP library, not served by any registry).
// The queue holds the entries of a finished System.DirectoryServices.Protocols search and hands
// them out one message at a time.
using System.Collections.Generic;

namespace Novell.Directory.Ldap
{
    public class LdapSearchConstraints
    {
        /// <summary>
        /// The most entries the server is asked to return; 0 asks for no limit.
        /// </summary>
        public int MaxResults { get; set; }
    }

    public class SearchOptions
    {
        public SearchOptions(string searchBase, int scope, string filter, string[] targetAttributes)
        {
            SearchBase = searchBase;
            Scope = scope;
            Filter = filter;
            TargetAttributes = targetAttributes;
        }

        public string SearchBase { get; }

        public int Scope { get; }

        public string Filter { get; }

        public string[] TargetAttributes { get; }
    }

    public class LdapMessage
    {
    }

    public class LdapSearchResult : LdapMessage
    {
        public LdapSearchResult(LdapEntry entry)
        {
            Entry = entry;
        }

        public LdapEntry Entry { get; }
    }

    public class LdapSearchQueue
    {
        private readonly Queue<LdapMessage> _messages;

        internal LdapSearchQueue(IEnumerable<LdapMessage> messages)
        {
            _messages = new Queue<LdapMessage>(messages);
        }

        /// <summary>
        /// The next message, or null once all have been read.
        /// </summary>
        public LdapMessage GetResponse()
        {
            return _messages.Count > 0 ? _messages.Dequeue() : null;
        }
    }
}
