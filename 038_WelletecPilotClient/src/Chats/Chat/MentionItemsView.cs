/*
 * Presents mention suggestions as a read-only IList that may hold one extra separator row,
 * together with the template and container-style selectors that render that row differently. The
 * separator appears only when a non-empty block of in-chat candidates is followed by a non-empty
 * block of people not in the chat. Indexing, IndexOf and enumeration all shift positions past the
 * separator by one. MentionCandidate is the immutable record these lists hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public sealed class MentionItemsView : IList
    {
        private readonly IReadOnlyList<IMentionCandidate> _items;
        private readonly int _separatorIndex;

        private MentionItemsView(IReadOnlyList<IMentionCandidate> items, int separatorIndex)
        {
            _items = items;
            _separatorIndex = separatorIndex;
        }

        /// <summary>
        /// Example: candidates A and B in the chat, then C and D outside it, give a separator at
        /// position 2 and five rows: A, B, separator, C, D. No separator is placed if the first
        /// candidate is outside the chat, if all are in it, if the list is empty, or if an in-chat
        /// candidate follows one outside.
        /// </summary>
        public static MentionItemsView Create(IReadOnlyList<IMentionCandidate> items)
        {
            int separatorIndex = -1;
            for (int i = 0; i < items.Count; i++)
            {
                if (!items[i].IsInChat) { separatorIndex = i; break; }
            }

            if (separatorIndex <= 0)
                return new MentionItemsView(items, -1);

            for (int i = separatorIndex + 1; i < items.Count; i++)
            {
                if (items[i].IsInChat)
                    return new MentionItemsView(items, -1);
            }

            return new MentionItemsView(items, separatorIndex);
        }

        public bool IsSeparator(int index)
        {
            return _separatorIndex >= 0 && index == _separatorIndex;
        }

        public int Count => _items.Count + (_separatorIndex >= 0 ? 1 : 0);

        public object this[int index]
        {
            get
            {
                if (_separatorIndex < 0)
                    return _items[index];

                if (index == _separatorIndex)
                    return MentionSeparator.Instance;

                // Positions after the separator map one back. With the separator at 2, position 3
                // reads the candidate stored at 2.
                return _items[index >= _separatorIndex ? index - 1 : index];
            }
            set => throw new NotSupportedException();
        }

        public int IndexOf(object value)
        {
            // Returns -1 when the view has no separator.
            if (ReferenceEquals(value, MentionSeparator.Instance))
                return _separatorIndex;

            if (!(value is IMentionCandidate candidate))
                return -1;

            // Candidates are matched by reference, not by equality. The found position is shifted
            // by one when it lies at or after the separator.
            for (int i = 0; i < _items.Count; i++)
            {
                if (!ReferenceEquals(_items[i], candidate)) continue;
                return _separatorIndex < 0 || i < _separatorIndex ? i : i + 1;
            }

            return -1;
        }

        public bool Contains(object value) => IndexOf(value) >= 0;

        /// <summary>
        /// Enumeration and CopyTo both go through the indexer, so the separator appears in the
        /// sequence like any other row.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
                yield return this[i];
        }

        public void CopyTo(Array array, int index)
        {
            int count = Count;
            for (int i = 0; i < count; i++)
                array.SetValue(this[i], index + i);
        }

        public bool IsFixedSize => true;
        public bool IsReadOnly => true;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        /// <summary>
        /// The view is fixed: every mutating member throws NotSupportedException.
        /// </summary>
        public int Add(object value) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public void Insert(int index, object value) { throw new NotSupportedException(); }
        public void Remove(object value) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
    }

    public sealed class MentionTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _candidateTemplate;
        private readonly DataTemplate _separatorTemplate;

        public MentionTemplateSelector(DataTemplate candidateTemplate, DataTemplate separatorTemplate)
        {
            _candidateTemplate = candidateTemplate;
            _separatorTemplate = separatorTemplate;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item is MentionSeparator ? _separatorTemplate : _candidateTemplate;
        }
    }

    public sealed class MentionContainerStyleSelector : StyleSelector
    {
        private readonly Style _separatorStyle;

        public MentionContainerStyleSelector(Style separatorStyle)
        {
            _separatorStyle = separatorStyle;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Returns null for candidates, so only separator containers get a style from this
            // selector.
            return item is MentionSeparator ? _separatorStyle : null;
        }
    }

    public class MentionCandidate : PropertyChangedBase, IMentionCandidate
    {
        /// <summary>
        /// All values are fixed at construction, and the properties have no setters.
        /// </summary>
        public MentionCandidate(int id, string login, string displayName, bool isInChat)
        {
            Id = id;
            Login = login;
            DisplayName = displayName;
            IsInChat = isInChat;
        }

        public int Id { get; }
        public string Login { get; }
        public string DisplayName { get; }
        public bool IsInChat { get; }
    }
}
