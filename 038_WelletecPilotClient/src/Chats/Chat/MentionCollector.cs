/*
 * Keeps the mention candidates the user has inserted into a message and reconciles them with the
 * message text. Track adds or replaces an entry by login, Verify drops entries whose "@login" is
 * no longer in the text, and Clear empties the list. A change to membership raises PropertyChanged
 * for both Mentions and UsersToAdd, because both are computed from the same list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public sealed class MentionCollector : INotifyPropertyChanged
    {
        private static readonly IReadOnlyList<IMentionCandidate> Empty = Array.Empty<IMentionCandidate>();

        private readonly List<IMentionCandidate> _inserted = new List<IMentionCandidate>();

        /// <summary>
        /// Returns a copy, so callers keep a stable snapshot while the list changes. With no
        /// entries the shared empty array is returned.
        /// </summary>
        public IReadOnlyList<IMentionCandidate> Mentions =>
            _inserted.Count == 0 ? Empty : _inserted.ToArray();

        /// <summary>
        /// Lists candidates not yet in the chat, in insertion order. A list is allocated only when
        /// at least one such candidate exists.
        /// </summary>
        public IReadOnlyList<IMentionCandidate> UsersToAdd
        {
            get
            {
                List<IMentionCandidate> toAdd = null;
                for (int i = 0; i < _inserted.Count; i++)
                {
                    if (_inserted[i].IsInChat) continue;
                    if (toAdd == null) toAdd = new List<IMentionCandidate>();
                    toAdd.Add(_inserted[i]);
                }

                return toAdd != null ? toAdd : Empty;
            }
        }

        public void Clear()
        {
            if (_inserted.Count == 0) return;
            _inserted.Clear();
            RaiseChanged();
        }

        internal void Track(IMentionCandidate candidate)
        {
            // Logins are compared ordinally, so one entry is kept per exact login. A repeated
            // login replaces the stored candidate at its existing position.
            for (int i = 0; i < _inserted.Count; i++)
            {
                if (!string.Equals(_inserted[i].Login, candidate.Login, StringComparison.Ordinal)) continue;
                _inserted[i] = candidate;
                return;
            }

            _inserted.Add(candidate);
            RaiseChanged();
        }

        internal void Verify(string text)
        {
            if (_inserted.Count == 0) return;

            if (string.IsNullOrEmpty(text))
            {
                Clear();
                return;
            }

            var sorted = new List<IMentionCandidate>(_inserted);
            // Sorts longest login first. For logins "ann" and "anna" in "hi @anna", the longer one
            // claims the span from the '@'. "ann" then finds that span occupied, stays unmatched
            // and is removed.
            sorted.Sort((a, b) => ((b.Login ?? string.Empty).Length).CompareTo((a.Login ?? string.Empty).Length));

            var occupied = new bool[text.Length];
            var matched = new List<IMentionCandidate>(sorted.Count);
            for (int i = 0; i < sorted.Count; i++)
            {
                if (TryConsume(text, occupied, sorted[i].Login)) matched.Add(sorted[i]);
            }

            if (matched.Count == _inserted.Count) return;

            // Walks backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = _inserted.Count - 1; i >= 0; i--)
            {
                if (!matched.Contains(_inserted[i])) _inserted.RemoveAt(i);
            }

            RaiseChanged();
        }

        private static bool TryConsume(string text, bool[] used, string login)
        {
            if (string.IsNullOrEmpty(login)) return false;

            int searchFrom = 0;
            while (true)
            {
                // A match must begin at an '@' that is at the start of the text or follows
                // whitespace. The login must follow with case-sensitive ordinal equality and must
                // not overlap characters another login already claimed. On success the '@' and the
                // login are marked as used.
                int at = text.IndexOf('@', searchFrom);
                if (at < 0) return false;
                searchFrom = at + 1;

                if (at > 0 && !char.IsWhiteSpace(text[at - 1])) continue;

                int end = at + 1 + login.Length;
                if (end > text.Length) continue;
                if (string.CompareOrdinal(text, at + 1, login, 0, login.Length) != 0) continue;
                if (!IsFree(used, at, end)) continue;

                for (int i = at; i < end; i++) used[i] = true;
                return true;
            }
        }

        private static bool IsFree(bool[] used, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                if (used[i]) return false;
            }

            return true;
        }

        private void RaiseChanged()
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(nameof(Mentions)));
            handler(this, new PropertyChangedEventArgs(nameof(UsersToAdd)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
