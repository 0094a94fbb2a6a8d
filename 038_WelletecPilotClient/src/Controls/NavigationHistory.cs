/*
 * Keeps a browser-style back/forward history of navigation targets for a navigation control and
 * exposes back, next and go-to commands plus a short list of entries for a history popup.
 * AddChange records a new current entry, moves the previous one onto the back stack and discards
 * forward entries; back and next move entries between the two stacks and then ask the control to
 * navigate. After each of these, the commands' can-execute state is re-queried and the popup list
 * is rebuilt. Every entry gets a fresh Guid, which is what the go-to command searches by.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Controls.Navigation;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls
{
    public class NavigationHistoryItem<THistoryItem>
    {
        private readonly NavigationHistory<THistoryItem> _navigationHistory;

        public NavigationHistoryItem(THistoryItem item, NavigationHistory<THistoryItem> navigationHistory)
        {
            Id = Guid.NewGuid();
            Item = item;

            _navigationHistory = navigationHistory;
        }

        public THistoryItem Item { get; }

        public Guid Id { get; }

        /// <summary>
        /// Compares by Id rather than by Item, so two entries wrapping equal items are still told
        /// apart.
        /// </summary>
        public bool IsCurrent => _navigationHistory.Current.Id.Equals(Id);

    }

    public class NavigationHistory<THistoryItem> : VisualElements.Tools.PropertyChangedBase
    {
        /// <summary>
        /// Caps the popup at 7 entries on each side of the current one, so it holds at most 15.
        /// </summary>
        private const int HistoryPopupRadius = 7;

        private readonly INavigationControl<THistoryItem> _navigationControl;
        private readonly DelegateCommand _goBackCommand;
        private readonly DelegateCommand _goNextCommand;
        private readonly DelegateCommand<Guid?> _goToCommand;
        private readonly ObservableCollection<NavigationHistoryItem<THistoryItem>> _historyItemsRange;

        /// <summary>
        /// The top of the back stack is the most recent previous entry; the top of the next stack
        /// is the entry GoNext returns to.
        /// </summary>
        private readonly System.Collections.Generic.Stack<NavigationHistoryItem<THistoryItem>> _backStack = new System.Collections.Generic.Stack<NavigationHistoryItem<THistoryItem>>();
        private readonly System.Collections.Generic.Stack<NavigationHistoryItem<THistoryItem>> _nextStack = new System.Collections.Generic.Stack<NavigationHistoryItem<THistoryItem>>();

        public NavigationHistory(INavigationControl<THistoryItem> navigationControl)
        {
            _navigationControl = navigationControl;

            _goBackCommand = new DelegateCommand(GoBack, CanGoBack)
            {
                Caption = Resources.CommandNavigationBackCaption,
                Hint = Resources.CommandNavigationBackCaption
            };

            _goNextCommand = new DelegateCommand(GoNext, CanGoNext)
            {
                Caption = Resources.CommandNavigationNextCaption,
                Hint = Resources.CommandNavigationNextCaption
            };

            // This command has no can-execute predicate, so it stays enabled; an id found in
            // neither stack changes nothing.
            _goToCommand = new DelegateCommand<Guid?>(GoTo);
            _historyItemsRange = new ObservableCollection<NavigationHistoryItem<THistoryItem>>();
        }

        public System.Windows.Input.ICommand GoBackCommand => _goBackCommand;

        public System.Windows.Input.ICommand GoNextCommand => _goNextCommand;

        public System.Windows.Input.ICommand GoToCommand => _goToCommand;

        public NavigationHistoryItem<THistoryItem> Current { get; private set; }

        public ObservableCollection<NavigationHistoryItem<THistoryItem>> HistoryItemsRange => _historyItemsRange;

        public void AddChange(THistoryItem newItem)
        {
            if (Current != null)
            {
                // A previous entry whose Item equals the type's default (for example null) is not
                // pushed, so it drops out of the history.
                if (!Equals(Current.Item, default(THistoryItem)))
                {
                    _backStack.Push(Current);
                }
            }

            SetCurrentCore(new NavigationHistoryItem<THistoryItem>(newItem, this));

            // Recording a new entry starts a new branch, so entries reachable by going forward are
            // discarded.
            _nextStack.Clear();

            RaiseNavigationCommandsCanExecuteChanged();
            InvalidateHistoryItemsRange();
        }

        public void Clear()
        {
            _backStack.Clear();
            _nextStack.Clear();
            Current = null;

            RaiseNavigationCommandsCanExecuteChanged();
            InvalidateHistoryItemsRange();
        }

        private void SetCurrentCore(NavigationHistoryItem<THistoryItem> value)
        {
            Current = value;
            NotifyOfPropertyChange(nameof(Current));
        }

        private void GoBack()
        {
            // If the control refuses to leave its current parent, neither the stacks nor the view
            // change.
            if (!_navigationControl.CanChangeParent()) return;

            SetBack();

            NavigateTo(Current.Item);
        }

        private void SetBack()
        {
            // Current goes onto the next stack before the back stack is popped, so GoNext can
            // return to it.
            _nextStack.Push(Current);
            var backItem = _backStack.Pop();

            SetCurrentCore(backItem);
        }

        private bool CanGoBack()
        {
            return _backStack.Any();
        }

        private void GoNext()
        {
            if (!_navigationControl.CanChangeParent()) return;

            SetNext();

            NavigateTo(Current.Item);
        }

        private void SetNext()
        {
            _backStack.Push(Current);
            var nextItem = _nextStack.Pop();

            SetCurrentCore(nextItem);
        }

        private bool CanGoNext()
        {
            return _nextStack.Any();
        }

        private void GoTo(Guid? searchItemId)
        {
            if (!_navigationControl.CanChangeParent()) return;

            // Steps forward one entry at a time until the target is current. With the next stack
            // A, B, C from the top and target B, the first SetNext makes A current and the second
            // makes B current; A ends up on the back stack. The control navigates only once, at
            // the target, and the loop only bounds the number of steps.
            if (_nextStack.Where(x => x.Id == searchItemId).Any())
            {
                foreach (var historyItem in _nextStack.Reverse().ToList())
                {
                    SetNext();
                    if (Current.Id == searchItemId)
                    {
                        NavigateTo(Current.Item);
                        return;
                    }
                }
            }

            if (_backStack.Where(x => x.Id == searchItemId).Any())
            {
                // Same stepwise walk as above, but backwards, moving each passed entry onto the
                // next stack.
                foreach (var historyItem in _backStack.ToList())
                {
                    SetBack();
                    if (Current.Id == searchItemId)
                    {
                        NavigateTo(Current.Item);
                        return;
                    }
                }
            }
        }

        private void NavigateTo(THistoryItem item)
        {
            _navigationControl.NavigateTo(item);

            RaiseNavigationCommandsCanExecuteChanged();
            InvalidateHistoryItemsRange();
        }

        private void InvalidateHistoryItemsRange()
        {
            // Builds the list with the newest entry first. With next stack B, C from the top and
            // back stack X, Y from the top, the result is C, B, Current, X, Y.
            _historyItemsRange.Clear();

            foreach (var item in _nextStack.Take(HistoryPopupRadius).Reverse())
            {
                _historyItemsRange.Add(item);
            }

            _historyItemsRange.Add(Current);

            foreach (var item in _backStack.Take(HistoryPopupRadius))
            {
                _historyItemsRange.Add(item);
            }
        }

        /// <summary>
        /// Makes bound controls re-query CanGoBack and CanGoNext after the stacks change.
        /// </summary>
        private void RaiseNavigationCommandsCanExecuteChanged()
        {
            _goBackCommand.RaiseCanExecuteChanged();
            _goNextCommand.RaiseCanExecuteChanged();
        }

    }
}
