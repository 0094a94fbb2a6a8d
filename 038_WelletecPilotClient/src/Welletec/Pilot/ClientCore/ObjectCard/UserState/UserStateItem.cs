using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.ClientCore.ObjectCard.UserState
{
    /// <summary>
    /// One user state of an object (a tag) as the lists and cards show it: the state's title and
    /// icon, the attribute that holds it, and the popup commands offered on it (search by the tag),
    /// which take the item itself as their parameter. Two items of the same attribute and state are
    /// equal, so a list rebuilt with the same tags counts as unchanged.
    /// </summary>
    public class UserStateItem : PropertyChangedBase
    {
        private bool _enablePopupCommands;

        public UserStateItem(INUserState state, IList<DelegateCommand<object>> popupCommands, long metadataVersion)
            : this(null, state, popupCommands, metadataVersion)
        {
        }

        public UserStateItem(INAttribute attribute, INUserState state, IList<DelegateCommand<object>> popupCommands, long metadataVersion)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            Attribute = attribute;
            PopupCommands = popupCommands ?? new List<DelegateCommand<object>>();
            Icon = UserStateIconConverter.Convert(state, metadataVersion);
        }

        public INAttribute Attribute { get; }

        public INUserState State { get; }

        public Guid Id => State.Id;

        public string Title => State.Title;

        public ImageSource Icon { get; }

        public IList<DelegateCommand<object>> PopupCommands { get; }

        /// <summary>
        /// The popup opens only when enabled and there are commands to offer.
        /// </summary>
        public bool EnablePopupCommands
        {
            get { return _enablePopupCommands && PopupCommands.Any(); }
            set
            {
                _enablePopupCommands = value;
                NotifyOfPropertyChange(nameof(EnablePopupCommands));
            }
        }

        /// <summary>
        /// The filter with this state added as a user state term ("→userstate id;"), read back
        /// through the invariant (saved) form of the search context the filter was written in.
        /// </summary>
        public ISearchExpression GetSearchExpression(ISearchExpressionContext invariantContext, ISearchExpression filter)
        {
            var context = (SearchExpressionContextBase)invariantContext;
            var filterString = filter != null ? context.ToInvariantExpressionString(filter).TrimEnd() : string.Empty;
            var term = SearchTokenAliases.UserStateTokenAlias + SearchTokenAliases.WhitespaceAlias + Id + SearchTokenAliases.EndAlias;
            var expressionString = string.IsNullOrEmpty(filterString) ? term : filterString + SearchTokenAliases.WhitespaceAlias + term;
            return context.ToLocalizedExpression(expressionString, context.SearchExpressionFactory);
        }

        public override bool Equals(object obj)
        {
            var other = obj as UserStateItem;
            return other != null && other.State.Id == State.Id && other.Attribute?.Name == Attribute?.Name;
        }

        public override int GetHashCode()
        {
            return State.Id.GetHashCode() ^ (Attribute?.Name?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return Title;
        }
    }

    public static class UtilsUserStateItem
    {
        /// <summary>
        /// An item for each attribute's state; empty states (no state set) are skipped.
        /// </summary>
        public static IList<UserStateItem> CreateUserStateItems(this IEnumerable<KeyValuePair<INAttribute, INUserState>> userStates,
            IList<DelegateCommand<object>> popupCommands, long metadataVersion, bool enablePopupCommands)
        {
            return userStates
                .Where(pair => pair.Value != null && !pair.Value.IsEmptyState())
                .Select(pair => new UserStateItem(pair.Key, pair.Value, popupCommands, metadataVersion) { EnablePopupCommands = enablePopupCommands })
                .ToList();
        }
    }
}
