/*
 * Ranks how well a search query matches a person, where a lower rank is a better match. TryRank
 * keeps the best rank from the display name and the full-name override, then from the login, then
 * from email and phone. All comparisons ignore case, and a null field counts as no match.
 */
using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.Core
{
    public static class PersonSearchExtensions
    {
        /// <summary>
        /// Smaller values mean better matches, and NO_MATCH sorts after every real rank.
        /// </summary>
        static class Rank
        {
            public const int FULL_NAME_START = 0;
            public const int NAME_WORD_START = 1;
            public const int LOGIN_START = 2;
            public const int FULL_NAME_ANY = 3;
            public const int LOGIN_ANY = 4;
            public const int CONTACT_ANY = 5;
            public const int NO_MATCH = int.MaxValue;
        }

        static readonly char[] WordSeparators = new[] { ' ', '-', '.', '_', '\'' };

        public static bool TryRank(this INPerson person, string query, out int rank)
        {
            rank = Rank.NO_MATCH;

            if (string.IsNullOrEmpty(query))
                return false;

            rank = Math.Min(rank, RankInName(person.DisplayName, query));
            rank = Math.Min(rank, RankInName(person.FullNameOverride, query));

            // Name matches can only rank 0, 1 or 3, so the login is checked only after a mid-word
            // name hit or no name hit. A login starting with the query (2) then beats a mid-word
            // name hit (3).
            if (rank > Rank.LOGIN_START)
                rank = Math.Min(rank, RankInLogin(person.Login, query));

            // Email and phone count only when nothing else matched, and both give the same lowest
            // real rank.
            if (rank == Rank.NO_MATCH && ContainsAny(person.Email, query))
                rank = Rank.CONTACT_ANY;

            if (rank == Rank.NO_MATCH && ContainsAny(person.Phone, query))
                rank = Rank.CONTACT_ANY;

            return rank != Rank.NO_MATCH;
        }

        static int RankInName(string value, string query)
        {
            var i = IndexOf(value, query);
            if (i < 0)
                return Rank.NO_MATCH;

            if (i == 0)
                return Rank.FULL_NAME_START;

            // Here i is at least 1, so the preceding character exists. In "Anna-Lee" the query
            // "lee" is found at 5, right after '-', which gives NAME_WORD_START.
            return IsWordStart(value, i) ? Rank.NAME_WORD_START : Rank.FULL_NAME_ANY;
        }

        private static int RankInLogin(string value, string query)
        {
            var i = IndexOf(value, query);
            if (i < 0)
                return Rank.NO_MATCH;

            return i == 0 ? Rank.LOGIN_START : Rank.LOGIN_ANY;
        }

        private static bool IsWordStart(string value, int index)
        {
            var c = value[index - 1];
            for (int i = 0; i < WordSeparators.Length; i++)
            {
                if (c == WordSeparators[i])
                    return true;
            }

            return false;
        }

        static int IndexOf(string value, string query)
        {
            // A null field yields -1, the same as not found.
            return value?.IndexOf(query, StringComparison.OrdinalIgnoreCase) ?? -1;
        }

        static bool ContainsAny(string value, string query)
        {
            return IndexOf(value, query) >= 0;
        }
    }
}
