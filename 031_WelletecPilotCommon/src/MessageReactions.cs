/*
 * Reads, checks and edits each person's emoji reactions, which are stored as data on reaction
 * messages, and keeps a short list of recently used emojis. Related messages are reduced to one
 * latest reaction message per creator. From that, either one person's emojis are read, or all
 * emojis are grouped with the people who chose them. Toggle and PushRecent build new lists instead
 * of changing their inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public static class MessageReactions
    {
        public const int MAX_EMOJI_LENGTH = 16;
        public const int MAX_REACTIONS_PER_PERSON = 3;
        public const int RECENT_REACTIONS_COUNT = 5;
        /// <summary>
        /// An emoji must contain at least one char at or above this value, so plain ASCII text such
        /// as "ok" fails validation.
        /// </summary>
        const char MIN_EMOJI_CHAR = '\u2000';
        public static readonly IReadOnlyList<string> DefaultRecentReactions = new[] { "👍", "❤\uFE0F", "😂", "🔥", "🙏" };

        public static IReadOnlyList<string> GetReactionEmojis(this INMessage message)
        {
            if (message.Data == null) return Array.Empty<string>();

            var emojis = message.GetMessageData<DMessageReactionData>()?.Emojis;
            // Empty and repeated entries are dropped and first-seen order is kept; for example,
            // ["👍","","👍","🔥"] gives ["👍","🔥"].
            return emojis?.Where(x => !string.IsNullOrEmpty(x)).Distinct(StringComparer.Ordinal).ToList() ?? new List<string>();
        }

        public static void SetReactionData(this DMessage message, IEnumerable<string> emojis)
        {
            message.SetMessageData(new DMessageReactionData { Emojis = emojis?.ToList() ?? new List<string>() });
        }

        public static bool IsValidReactionData(IReadOnlyCollection<string> emojis)
        {
            // A null collection passes; otherwise it may hold at most three entries, with no
            // duplicates, and each must be a valid emoji.
            if (emojis == null) return true;
            if (emojis.Count > MAX_REACTIONS_PER_PERSON) return false;
            if (emojis.Distinct(StringComparer.Ordinal).Count() != emojis.Count) return false;

            return emojis.All(IsValidReactionEmoji);
        }

        public static bool IsValidReactionEmoji(string emoji)
        {
            if (string.IsNullOrEmpty(emoji)) return false;
            if (emoji.Length > MAX_EMOJI_LENGTH) return false;
            if (emoji.Any(c => char.IsWhiteSpace(c) || char.IsControl(c))) return false;
            // Runs after the length and whitespace checks, so broken UTF-16 is rejected before the
            // final char-range test.
            if (HasUnpairedSurrogate(emoji)) return false;
            return emoji.Any(c => c >= MIN_EMOJI_CHAR);
        }

        public static List<string> NormalizeRecent(IEnumerable<string> recent)
        {
            // Valid stored entries come first and the defaults fill the gaps without repeats; for
            // example, ["🎉"] gives ["🎉","👍","❤️","😂","🔥"].
            return (recent ?? Enumerable.Empty<string>())
                .Where(IsValidReactionEmoji)
                .Concat(DefaultRecentReactions)
                .Distinct(StringComparer.Ordinal)
                .Take(RECENT_REACTIONS_COUNT)
                .ToList();
        }

        public static List<string> PushRecent(IEnumerable<string> recent, string emoji)
        {
            var result = NormalizeRecent(recent);
            if (!IsValidReactionEmoji(emoji)) return result;

            // Removing the emoji and then inserting it moves an existing one to the front instead
            // of duplicating it; the Take trims the list back to five when the insert makes it
            // six.
            result.Remove(emoji);
            result.Insert(0, emoji);
            return result.Take(RECENT_REACTIONS_COUNT).ToList();
        }

        public static List<string> Toggle(IReadOnlyList<string> current, string emoji)
        {
            var result = current?.ToList() ?? new List<string>();
            // If the emoji was present, removing its first occurrence turns it off and no limit
            // check is needed.
            if (result.Remove(emoji)) return result;

            // Oldest entries at the front are dropped past the limit; for example, [a,b,c] plus d
            // gives [b,c,d].
            result.Add(emoji);
            while (result.Count > MAX_REACTIONS_PER_PERSON) result.RemoveAt(0);
            return result;
        }

        static bool HasUnpairedSurrogate(string text)
        {
            for (var i = 0; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text[i]))
                {
                    // A high surrogate is valid only when a low surrogate follows it, and the pair
                    // is skipped; a lone low surrogate fails in the else branch.
                    if (i + 1 < text.Length && char.IsLowSurrogate(text[i + 1])) i++;
                    else return true;
                }
                else if (char.IsSurrogate(text[i])) return true;
            }

            return false;
        }

        public static IReadOnlyList<string> GetPersonReactions(IEnumerable<INMessage> relatedMessages, int personId)
        {
            // GetLatestReactions yields at most one message per creator, so the first match is
            // that person's current reaction.
            var message = GetLatestReactions(relatedMessages)
                .FirstOrDefault(x => x.CreatorId == personId);
            return message?.GetReactionEmojis() ?? Array.Empty<string>();
        }

        public static IReadOnlyList<MessageReaction> GetReactions(IEnumerable<INMessage> relatedMessages)
        {
            // Sorting by date before flattening puts each emoji's people in the order of their
            // latest reaction, and the groups keep the order in which each emoji first appears.
            var emojis = GetLatestReactions(relatedMessages)
                .OrderBy(x => x, ReactionOrder.Instance)
                .SelectMany(x => x.GetReactionEmojis().Select(emoji => new { PersonId = x.CreatorId, Emoji = emoji }));

            return emojis
                .GroupBy(x => x.Emoji, StringComparer.Ordinal)
                .Select(g => new MessageReaction(g.Key, g.Select(x => x.PersonId).ToList()))
                .ToList();
        }

        private static IEnumerable<INMessage> GetLatestReactions(IEnumerable<INMessage> relatedMessages)
        {
            if (relatedMessages == null) return Enumerable.Empty<INMessage>();

            return relatedMessages
                .Where(x => x != null && x.Type == MessageType.MessageReaction)
                .GroupBy(x => x.Id)
                .Select(g => g.OrderByDescending(x => x.ServerDate.HasValue).First())
                .GroupBy(x => x.CreatorId)
                .Select(g => g.OrderBy(x => x, ReactionOrder.Instance).Last());
        }

        class ReactionOrder : IComparer<INMessage>
        {
            public static readonly ReactionOrder Instance = new ReactionOrder();

            public int Compare(INMessage x, INMessage y)
            {
                // LocalDate decides first, and ServerDate breaks ties; Nullable.Compare sorts a
                // missing ServerDate before any value.
                var local = x.LocalDate.CompareTo(y.LocalDate);
                if (local != 0) return local;

                return Nullable.Compare(x.ServerDate, y.ServerDate);
            }
        }
    }
}
