/*
 * Finds people for mention queries of at least two characters. It ranks them by TryRank and then
 * by display name, and returns at most fifty. The full unsorted match set and its query are kept,
 * so the next, longer query can scan fewer people.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Chats.Chat
{
    // Ranks people matching a mention query. When the query extends the previous one,
    // the previous matches are filtered instead of all people.
    public sealed class MentionSearchCache
    {
        public const int MIN_QUERY_LENGTH_FOR_NON_MEMBERS = 2;
        public const int MAX_NON_MEMBERS = 50;

        private string _lastQuery;
        private List<INPerson> _lastMatches;

        public void Reset()
        {
            _lastQuery = null;
            _lastMatches = null;
        }

        // Returns null when the query is too short, an empty list when nothing matches.
        public List<INPerson> Find(string query, Func<IEnumerable<INPerson>> allPeople)
        {
            if (query.Length < MIN_QUERY_LENGTH_FOR_NON_MEMBERS)
            {
                Reset();
                return null;
            }

            IEnumerable<INPerson> source;
            // Reuse applies when the new query extends the last one, ignoring case: "an" then
            // "ann" reuses the earlier matches. Going back to "an" or changing to "ab" rescans all
            // people. Reuse depends on TryRank rejecting, for a longer query, everyone it rejected
            // for its prefix.
            if (_lastMatches != null && _lastQuery != null && query.StartsWith(_lastQuery, StringComparison.OrdinalIgnoreCase))
            {
                source = _lastMatches;
            }
            else
            {
                source = allPeople();
            }

            var ranked = new List<KeyValuePair<int, INPerson>>();
            int rank;
            foreach (var person in source)
            {
                if (person.TryRank(query, out rank))
                    ranked.Add(new KeyValuePair<int, INPerson>(rank, person));
            }

            _lastQuery = query;
            // Stored before sorting and capping, so the next narrowing still sees every match, not
            // only the fifty returned.
            _lastMatches = ranked.Select(x => x.Value).ToList();

            ranked.Sort(CompareRanked);

            var result = new List<INPerson>(Math.Min(ranked.Count, MAX_NON_MEMBERS));
            for (int i = 0; i < ranked.Count && i < MAX_NON_MEMBERS; i++)
                result.Add(ranked[i].Value);

            return result;
        }

        /// <summary>
        /// Lower rank comes first. Equal ranks are ordered by display name in the current culture,
        /// ignoring case.
        /// </summary>
        private static int CompareRanked(KeyValuePair<int, INPerson> a, KeyValuePair<int, INPerson> b)
        {
            if (a.Key != b.Key)
                return a.Key.CompareTo(b.Key);

            return string.Compare(a.Value.DisplayName, b.Value.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
