/*
 * Turns an '@' typed at the start of a TextBox or after whitespace into a mention session: the
 * text between that '@' and the caret becomes a query, the mention source is searched, and hits
 * are shown in a popup list anchored at the '@'. Preview input arms a session, the next text
 * change starts it, and later text and selection changes shift the anchor and rerun the query.
 * Paste, drop, cut, undo, redo, focus loss, window deactivation and Escape end the session.
 * Accepting by key or click replaces '@query' with '@' plus the login, tracks the candidate and
 * raises MentionInserted. Detach removes every editor and window subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.Chats.Chat
{
    /// <summary>
    /// One instance serves one editor. It keeps the session state in fields, and the editor's event
    /// handlers read and change that state.
    /// </summary>
    internal sealed class MentionController
    {
        private const string SuffixElementName = "PART_NotInChatSuffix";

        /// <summary>
        /// Stands in when Search returns null, so the Count check that follows needs no null test.
        /// </summary>
        private static readonly IReadOnlyList<IMentionCandidate> Empty = Array.Empty<IMentionCandidate>();

        private readonly TextBox _editor;
        private readonly IMentionSource _source;
        /// <summary>
        /// Held in a field so that AddHandler and RemoveHandler on the window receive the same
        /// delegate instance.
        /// </summary>
        private readonly ScrollChangedEventHandler _scrollHandler;

        /// <summary>
        /// Popup and list are built lazily by EnsurePopup on the first search with hits and reused
        /// until Detach.
        /// </summary>
        private Popup _popup;
        private ListBox _list;
        /// <summary>
        /// Rebuilt for each search and cleared by HidePopup; MoveSelection uses it to recognise
        /// separator rows.
        /// </summary>
        private MentionItemsView _view;
        private Window _window;

        private bool _sessionActive;
        /// <summary>
        /// Index of the '@' that opened the session, or -1 when no session is active.
        /// </summary>
        private int _anchor = -1;
        /// <summary>
        /// Last query sent to Search. Null forces the next UpdateSession to search even for an
        /// empty query.
        /// </summary>
        private string _query;
        /// <summary>
        /// Set by PreviewTextInput for a qualifying '@' and consumed by the very next TextChanged.
        /// </summary>
        private bool _armed;
        /// <summary>
        /// Makes the next TextChanged end the session instead of starting or updating one; paste,
        /// drop and editing commands set it.
        /// </summary>
        private bool _suppressNextChange;
        /// <summary>
        /// True only while Accept edits the text, so the editor handlers ignore the change the
        /// controller makes itself.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Character rect of the '@' in editor coordinates; PlacePopup positions against it.
        /// </summary>
        private Rect _anchorRect;
        /// <summary>
        /// Once true, the measured MaxHeight stays until InvalidateRowHeight clears it.
        /// </summary>
        private bool _rowHeightMeasured;

        public MentionController(TextBox editor, IMentionSource source)
        {
            _editor = editor;
            _source = source;
            _scrollHandler = OnScrollChanged;

            _editor.PreviewTextInput += OnPreviewTextInput;
            _editor.TextChanged += OnTextChanged;
            _editor.SelectionChanged += OnSelectionChanged;
            _editor.PreviewKeyDown += OnPreviewKeyDown;
            _editor.LostKeyboardFocus += OnLostKeyboardFocus;
            _editor.PreviewDrop += OnPreviewDrop;

            DataObject.AddPastingHandler(_editor, OnPasting);
            CommandManager.AddPreviewExecutedHandler(_editor, OnPreviewExecuted);
            _editor.Loaded += OnEditorLoaded;
            _editor.Unloaded += OnEditorUnloaded;

            // An editor that is already loaded will not raise Loaded for this subscription, so the
            // window is hooked at once.
            if (_editor.IsLoaded)
            {
                HookWindow();
            }
        }

        public void Detach()
        {
            // Runs first so the popup closes and IsSuggestionsOpen clears while the handlers are
            // still attached.
            EndSession();

            _editor.PreviewTextInput -= OnPreviewTextInput;
            _editor.TextChanged -= OnTextChanged;
            _editor.SelectionChanged -= OnSelectionChanged;
            _editor.PreviewKeyDown -= OnPreviewKeyDown;
            _editor.LostKeyboardFocus -= OnLostKeyboardFocus;
            _editor.PreviewDrop -= OnPreviewDrop;

            DataObject.RemovePastingHandler(_editor, OnPasting);
            CommandManager.RemovePreviewExecutedHandler(_editor, OnPreviewExecuted);
            _editor.Loaded -= OnEditorLoaded;
            _editor.Unloaded -= OnEditorUnloaded;

            UnhookWindow();

            // Detaching the child releases the list from the popup before both references are
            // dropped.
            if (_popup != null)
            {
                _popup.Child = null;
                _popup = null;
            }

            if (_list != null)
            {
                _list.PreviewMouseLeftButtonDown -= OnListMouseDown;
                _list.ItemContainerGenerator.StatusChanged -= OnGeneratorStatusChanged;
                _list = null;
            }
        }

        // The host Window stays open across editor swaps (chat history), so the history
        // editor would keep this controller rooted forever. Hooking at Loaded and
        // unhooking on Unloaded leaves exactly one subscription set per live editor.
        private void OnEditorLoaded(object sender, RoutedEventArgs e)
        {
            HookWindow();
        }

        private void OnEditorUnloaded(object sender, RoutedEventArgs e)
        {
            // Closes any open list before the window hooks go, because an unloaded editor can no
            // longer anchor it.
            EndSession();
            UnhookWindow();
        }

        private void HookWindow()
        {
            // Does nothing when the window is unchanged, so repeated Loaded events never double
            // the subscriptions. A new window replaces the old one.
            var window = Window.GetWindow(_editor);
            if (window == _window)
            {
                return;
            }

            UnhookWindow();
            _window = window;
            if (_window == null)
            {
                return;
            }

            _window.LocationChanged += OnWindowMoved;
            _window.SizeChanged += OnWindowMoved;
            _window.Deactivated += OnWindowDeactivated;
            // handledEventsToo lets scrolls that inner ScrollViewers already marked handled still
            // move the popup with the text.
            _window.AddHandler(ScrollViewer.ScrollChangedEvent, _scrollHandler, handledEventsToo: true);
        }

        private void UnhookWindow()
        {
            if (_window == null)
            {
                return;
            }

            _window.LocationChanged -= OnWindowMoved;
            _window.SizeChanged -= OnWindowMoved;
            _window.Deactivated -= OnWindowDeactivated;
            _window.RemoveHandler(ScrollViewer.ScrollChangedEvent, _scrollHandler);
            _window = null;
        }

        private void OnWindowMoved(object sender, EventArgs e)
        {
            Reposition();
        }

        private void OnWindowDeactivated(object sender, EventArgs e)
        {
            EndSession();
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Reposition();
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EndSession();
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // The paste raises TextChanged afterwards, and the flag turns that change into a
            // session end rather than a query update.
            _suppressNextChange = true;
            EndSession();
        }

        private void OnPreviewDrop(object sender, DragEventArgs e)
        {
            _suppressNextChange = true;
            EndSession();
        }

        private void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Commands are matched by reference against the built-in routed command instances.
            if (ReferenceEquals(e.Command, ApplicationCommands.Paste)
                || ReferenceEquals(e.Command, ApplicationCommands.Undo)
                || ReferenceEquals(e.Command, ApplicationCommands.Redo)
                || ReferenceEquals(e.Command, ApplicationCommands.Cut))
            {
                _suppressNextChange = true;
                EndSession();
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (_updating)
            {
                return;
            }

            // Cleared on every text input, so only the keystroke immediately before a text change
            // can start a session.
            _armed = false;
            if (e.Text != "@")
            {
                return;
            }

            // SelectionStart is where the '@' will land, so the check looks at the character
            // before it. In "a@" the 'a' blocks it, while in "a @" the space allows it.
            if (!IsTriggerContext(_editor.Text, _editor.SelectionStart))
            {
                return;
            }

            _armed = true;
        }

        // An opening '@' must have whitespace (or the start of the text) before it
        // — otherwise email addresses would pop the list up.
        private static bool IsTriggerContext(string text, int index)
        {
            // Index 0, or a negative index, means the '@' opens the text.
            if (index <= 0)
            {
                return true;
            }

            // An index beyond the text cannot be checked, so it does not qualify.
            if (text == null || index > text.Length)
            {
                return false;
            }

            return char.IsWhiteSpace(text[index - 1]);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_updating)
            {
                return;
            }

            // Covers programmatic/undo/paste mutation too.
            var collector = Mentions.GetCollector(_editor);
            if (collector != null)
            {
                // The collector sees every text change, suppressed ones included, and runs before
                // any early return below.
                collector.Verify(_editor.Text);
            }

            if (_suppressNextChange)
            {
                _suppressNextChange = false;
                _armed = false;
                EndSession();
                return;
            }

            // Undo and redo that arrive without the command handler, for example through the
            // keyboard, are caught here by the change's UndoAction.
            if (e.UndoAction == UndoAction.Undo || e.UndoAction == UndoAction.Redo)
            {
                _armed = false;
                EndSession();
                return;
            }

            if (_armed)
            {
                _armed = false;
                TryStartSession();
                return;
            }

            if (!_sessionActive)
            {
                return;
            }

            // The anchor must be corrected before UpdateSession reads text at it.
            ShiftAnchor(e);

            UpdateSession();
        }

        // The '@' marker must follow edits at or before it, or the recorded anchor drifts.
        // Edits after the marker don't move it; a removal reaching it ends the session.
        private void ShiftAnchor(TextChangedEventArgs e)
        {
            // For example, with the anchor at 5, inserting 3 characters at offset 0 moves it to 8.
            // Removing 3 characters at offset 3 reaches index 5 (3 + 3 > 5) and ends the session.
            foreach (var change in e.Changes)
            {
                if (change.Offset <= _anchor)
                {
                    if (change.Offset + change.RemovedLength > _anchor)
                    {
                        EndSession();
                        // EndSession has already reset the anchor to -1, so the remaining changes
                        // are skipped. UpdateSession then returns because no session is active.
                        return;
                    }

                    _anchor += change.AddedLength - change.RemovedLength;
                }
            }
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (_updating || !_sessionActive)
            {
                return;
            }

            // A non-empty selection cannot be a query, while plain caret moves rerun the query for
            // the new caret position.
            if (_editor.SelectionLength > 0)
            {
                EndSession();
                return;
            }

            UpdateSession();
        }

        private void TryStartSession()
        {
            var text = _editor.Text;
            // After the armed '@' is inserted, the caret sits just past it. If that character is
            // not '@', as after some other insertion, no session starts.
            var atIndex = _editor.CaretIndex - 1;

            if (atIndex < 0 || atIndex >= text.Length || text[atIndex] != '@')
            {
                return;
            }

            _anchor = atIndex;
            _sessionActive = true;
            _query = null;
            // _query is null, so this first update always searches, even with the empty query
            // right after '@'.
            UpdateSession();
        }

        private void UpdateSession()
        {
            if (!_sessionActive)
            {
                return;
            }

            var text = _editor.Text ?? string.Empty;
            var caret = _editor.CaretIndex;

            // The '@' must still be at the anchor and still qualify as a trigger, and the caret
            // must be after it. Otherwise the mention text was edited away.
            if (_anchor < 0 || _anchor >= text.Length || text[_anchor] != '@')
            {
                EndSession();
                return;
            }

            if (!IsTriggerContext(text, _anchor))
            {
                EndSession();
                return;
            }

            if (caret <= _anchor || caret > text.Length)
            {
                EndSession();
                return;
            }

            // For example, in "hi @jo" with the anchor at 3 and the caret at 6, the query is
            // Substring(4, 2) = "jo".
            var query = text.Substring(_anchor + 1, caret - _anchor - 1);
            if (query.Length > Mentions.GetMaxQueryLength(_editor))
            {
                EndSession();
                return;
            }

            // Multi-line queries end the session.
            if (query.IndexOf('\r') >= 0 || query.IndexOf('\n') >= 0)
            {
                EndSession();
                return;
            }

            var spaceCount = CountSpaces(query);
            // Any value other than false allows one whitespace character, so a first and last name
            // can be typed. When it is false, no whitespace is allowed.
            var allowSpaces = Mentions.GetAllowSpaceInQuery(_editor) != false;
            if (spaceCount > (allowSpaces ? 1 : 0))
            {
                EndSession();
                return;
            }

            // If the caret moved without changing the query, the source is not searched again and
            // the popup only follows the anchor.
            if (string.Equals(query, _query, StringComparison.Ordinal))
            {
                Reposition();
                return;
            }

            _query = query;
            var candidates = _source.Search(query) ?? Empty;

            // No hits: a query containing a space ends the session, otherwise the list is
            // only hidden until the query changes.
            if (candidates.Count == 0)
            {
                if (spaceCount > 0)
                {
                    EndSession();
                    return;
                }

                HidePopup();
                return;
            }

            // An anchor that cannot be located, such as one scrolled out of view, hides the list
            // but keeps the session. A later change can show it again.
            if (!UpdateAnchorRect())
            {
                HidePopup();
                return;
            }

            EnsurePopup();
            // Each search gets a new view, and selection starts on the first row.
            _view = MentionItemsView.Create(candidates);
            _list.ItemsSource = _view;
            _list.SelectedIndex = 0;
            ShowPopup();
        }

        /// <summary>
        /// Counts every whitespace character, tabs included, not only ' '.
        /// </summary>
        private static int CountSpaces(string s)
        {
            var count = 0;
            for (var i = 0; i < s.Length; i++)
            {
                if (char.IsWhiteSpace(s[i]))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Safe to call repeatedly. It also calls HidePopup, which clears IsSuggestionsOpen even
        /// when no session was active.
        /// </summary>
        private void EndSession()
        {
            _sessionActive = false;
            _anchor = -1;
            _query = null;
            HidePopup();
        }

        // Replaces the '@query' inside one change block, so Click and the keyboard
        // paths produce the same result.
        private void Accept(IMentionCandidate candidate)
        {
            if (candidate == null || _anchor < 0)
            {
                EndSession();
                return;
            }

            var caret = _editor.CaretIndex;
            // The replaced range runs from the '@' to the caret, so the caret must be past the
            // anchor and within the text.
            if (caret <= _anchor || caret > (_editor.Text ?? string.Empty).Length)
            {
                EndSession();
                return;
            }

            // For example, with anchor 3, caret 6 and login "john" with a trailing space, the 3
            // characters "@jo" are replaced by "@john " and the caret ends at 9.
            string inserted = "@" + candidate.Login + (Mentions.GetInsertTrailingSpace(_editor) ? " " : string.Empty);
            _updating = true;
            try
            {
                // BeginChange and EndChange group the select and replace into one undo unit.
                // _updating stays set until the edit is done, and finally clears it even if the
                // edit throws.
                _editor.BeginChange();
                _editor.Select(_anchor, caret - _anchor);
                _editor.SelectedText = inserted;
                _editor.CaretIndex = _anchor + inserted.Length;
                _editor.EndChange();
            }
            finally
            {
                _updating = false;
            }

            // The session ends before the collector and event handlers run, so anything they do to
            // the editor starts from a closed state.
            EndSession();

            var collector = Mentions.GetCollector(_editor);
            if (collector != null)
            {
                collector.Track(candidate);
            }

            _editor.RaiseEvent(new MentionInsertedEventArgs(Mentions.MentionInsertedEvent, _editor, candidate));
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys consumed by an IME composition are left alone so composing text does not move
            // the list selection.
            if (!_sessionActive || e.Key == Key.ImeProcessed)
            {
                return;
            }

            // While the session is active but the list is hidden (no hits), the keys below reach
            // the editor unchanged.
            var popupOpen = _popup != null && _popup.IsOpen;

            switch (e.Key)
            {
                case Key.Tab:
                    if (popupOpen && HasFlag(MentionAcceptKeys.Tab))
                    {
                        AcceptSelected();
                        e.Handled = true;
                    }
                    break;

                case Key.Return:
                    if (popupOpen && HasFlag(MentionAcceptKeys.Enter))
                    {
                        AcceptSelected();
                        e.Handled = true;
                    }
                    break;

                case Key.Escape:
                    EndSession();
                    // Escape always ends the session, but it is consumed only when a list was
                    // showing, so other Escape handlers still run otherwise.
                    e.Handled = popupOpen;
                    break;

                case Key.Up:
                    if (!popupOpen) break;
                    MoveSelection(-1);
                    e.Handled = true;
                    break;

                case Key.Down:
                    if (!popupOpen) break;
                    MoveSelection(1);
                    e.Handled = true;
                    break;

                case Key.PageUp:
                    if (!popupOpen) break;
                    MoveSelection(-Mentions.GetMaxVisibleItems(_editor));
                    e.Handled = true;
                    break;

                case Key.PageDown:
                    if (!popupOpen) break;
                    MoveSelection(Mentions.GetMaxVisibleItems(_editor));
                    e.Handled = true;
                    break;

                case Key.Space:
                    if (popupOpen && HasFlag(MentionAcceptKeys.Space))
                    {
                        AcceptSelected();
                        e.Handled = true;
                    }
                    break;

                // Home/End/Left/Right fall through untouched so the query keeps tracking the
                // caret.
                case Key.Home:
                case Key.End:
                case Key.Left:
                case Key.Right:
                    break;
            }
        }

        private bool HasFlag(MentionAcceptKeys key)
        {
            // True only when every bit of key is set among the configured accept keys.
            return (Mentions.GetAcceptKeys(_editor) & key) == key;
        }

        private void AcceptSelected()
        {
            // A selected MentionSeparator is not a candidate and ends the session.
            Accept(_list == null ? null : _list.SelectedItem as IMentionCandidate);
        }

        // ±1 skips separator rows with wrap; any other delta clamps instead, so PageUp/
        // PageDown reads as page navigation rather than a wrapping step. A clamped delta
        // that lands on a separator nudges one row toward the delta.
        private void MoveSelection(int delta)
        {
            // Both paths below read the list's item count, and an empty list leaves the selection
            // unchanged.
            var count = _list.Items.Count;
            if (count == 0)
            {
                return;
            }

            var index = _list.SelectedIndex;
            if (Math.Abs(delta) == 1)
            {
                for (var step = 0; step < count; step++)
                {
                    // The double modulo wraps negatives: with count 5, index 0 and delta -1, ((0 -
                    // 1) % 5 + 5) % 5 = 4. The loop stops after count steps even if every row is a
                    // separator.
                    index = ((index + delta) % count + count) % count;
                    if (!IsSeparator(index))
                    {
                        break;
                    }
                }
            }
            else
            {
                // For example, with count 10, index 3 and delta 8, min(9, 11) gives 9. If row 9 is
                // a separator, 10 is out of range, so the selection moves back to 8.
                index = Math.Max(0, Math.Min(count - 1, index + delta));
                if (IsSeparator(index))
                {
                    var direction = delta > 0 ? 1 : -1;
                    var nudged = index + direction;
                    index = (nudged >= 0 && nudged < count) ? nudged : index - direction;
                }
            }

            _list.SelectedIndex = index;
            if (index > 0 && IsSeparator(index - 1))
            {
                // Bring the separator row above into view as well.
                _list.ScrollIntoView(_list.Items[index - 1]);
            }

            _list.ScrollIntoView(_list.Items[index]);
        }

        private bool IsSeparator(int index)
        {
            return _view != null && _view.IsSeparator(index);
        }

        private void EnsurePopup()
        {
            if (_popup != null)
            {
                return;
            }

            // The attached Mentions settings are read once here. Later changes to them do not
            // rebuild the list.
            _list = CreateList(Mentions.GetRowHeight(_editor), Mentions.GetMaxVisibleItems(_editor),
                Mentions.GetListStyle(_editor), Mentions.GetNotInChatSuffix(_editor),
                Mentions.GetSeparatorHeight(_editor));
            _list.PreviewMouseLeftButtonDown += OnListMouseDown;
            _list.ItemContainerGenerator.StatusChanged += OnGeneratorStatusChanged;

            // Custom placement hands positioning to PlacePopup. StaysOpen keeps outside clicks
            // from closing the list, since session logic closes it, and the non-focusable popup
            // leaves keyboard focus in the editor.
            _popup = new Popup
            {
                Child = _list,
                PlacementTarget = _editor,
                Placement = PlacementMode.Custom,
                StaysOpen = true,
                Focusable = false,
                AllowsTransparency = true,
                CustomPopupPlacementCallback = PlacePopup
            };
        }

        public static ListBox CreateList(double rowHeight, int maxVisibleItems, Style customStyle,
            string notInChatSuffix, double separatorHeight)
        {
            // MaxHeight starts as an estimate until a real row is measured. With rowHeight 24, 8
            // visible items and separator 9, it is 24 × 8 + 9 + 8 = 209.
            var list = new ListBox
            {
                Focusable = false,
                MaxHeight = rowHeight * maxVisibleItems + separatorHeight + 8,
                Style = customStyle
            };

            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
            ScrollViewer.SetCanContentScroll(list, true);
            VirtualizingPanel.SetIsVirtualizing(list, true);
            VirtualizingPanel.SetVirtualizationMode(list, VirtualizationMode.Recycling);
            // Recycling virtualization with item-based scrolling keeps long result lists cheap and
            // makes ScrollIntoView land on whole rows.
            VirtualizingPanel.SetScrollUnit(list, ScrollUnit.Item);

            // Fresh per call.
            var panel = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
            list.ItemsPanel = new ItemsPanelTemplate(panel);

            list.ItemTemplateSelector = new MentionTemplateSelector(CreateItemTemplate(notInChatSuffix),
                CreateSeparatorTemplate(separatorHeight));
            list.ItemContainerStyleSelector = new MentionContainerStyleSelector(CreateSeparatorContainerStyle());
            return list;
        }

        private static DataTemplate CreateItemTemplate(string notInChatSuffix)
        {
            var template = new DataTemplate();

            var dockFactory = new FrameworkElementFactory(typeof(DockPanel));
            // The suffix is appended first and docked right, so the name, as the last child, fills
            // the remaining width and is trimmed with an ellipsis.
            dockFactory.SetValue(DockPanel.LastChildFillProperty, true);
            dockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 4, 5, 4));

            // Named so the DataTrigger setter below can flip it to Collapsed.
            var suffixFactory = new FrameworkElementFactory(typeof(TextBlock), SuffixElementName);
            suffixFactory.SetValue(DockPanel.DockProperty, Dock.Right);
            suffixFactory.SetValue(TextBlock.TextProperty, notInChatSuffix);
            suffixFactory.SetValue(TextBlock.ForegroundProperty, Theme.Icons.Instance.NormalForeground);
            suffixFactory.SetValue(FrameworkElement.OpacityProperty, 0.6);
            suffixFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 0, 0, 0));
            suffixFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            var nameFactory = new FrameworkElementFactory(typeof(TextBlock));
            nameFactory.SetBinding(TextBlock.TextProperty, new Binding(nameof(IMentionCandidate.DisplayName)));
            nameFactory.SetValue(TextBlock.ForegroundProperty, Theme.Icons.Instance.NormalForeground);
            nameFactory.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            nameFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            dockFactory.AppendChild(suffixFactory);
            dockFactory.AppendChild(nameFactory);

            template.VisualTree = dockFactory;

            var trigger = new DataTrigger
            {
                Binding = new Binding(nameof(IMentionCandidate.IsInChat)),
                Value = true
            };
            // The setter names the suffix element, so only that TextBlock collapses for candidates
            // already in the chat.
            trigger.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed, SuffixElementName));

            template.Triggers.Add(trigger);
            return template;
        }

        // A 1px hairline centred in the separator height.
        private static DataTemplate CreateSeparatorTemplate(double separatorHeight)
        {
            var template = new DataTemplate();
            // For example, a separator height of 9 gives margins of 4, so 4 + 1 + 4 fills the 9.
            // Heights below 1 give 0.
            var margin = Math.Max(0, (separatorHeight - 1) / 2);

            var line = new FrameworkElementFactory(typeof(Border));
            line.SetValue(FrameworkElement.HeightProperty, 1.0);
            line.SetValue(Border.BackgroundProperty, Theme.Icons.Instance.NormalForeground);
            line.SetValue(UIElement.OpacityProperty, 0.25);
            line.SetValue(FrameworkElement.MarginProperty, new Thickness(5, margin, 5, margin));
            line.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            template.VisualTree = line;
            return template;
        }

        // Separator rows are neither hit-testable nor focusable and have no selection chrome.
        private static Style CreateSeparatorContainerStyle()
        {
            var template = new ControlTemplate(typeof(ListBoxItem));
            // A bare ContentPresenter replaces the default ListBoxItem chrome, so no hover or
            // selection visuals are drawn.
            template.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));
            template.Seal();

            var style = new Style(typeof(ListBoxItem));
            // MinHeight 0 lets the row be as short as the separator template.
            style.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 0.0));
            style.Setters.Add(new Setter(UIElement.IsHitTestVisibleProperty, false));
            style.Setters.Add(new Setter(UIElement.FocusableProperty, false));
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            style.Setters.Add(new Setter(Control.TemplateProperty, template));
            style.Seal();
            return style;
        }

        private void OnGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (_rowHeightMeasured || _list == null)
            {
                return;
            }

            if (_list.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            // Deferred to Loaded priority so the first container has been laid out and its
            // ActualHeight is real by the time it is read.
            _list.Dispatcher.BeginInvoke(new Action(MeasureRowHeight), DispatcherPriority.Loaded);
        }

        // Caps the list at the visible row count using the first container's real height.
        private void MeasureRowHeight()
        {
            if (_rowHeightMeasured || _list == null)
            {
                return;
            }

            var container = _list.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
            if (container == null || container.ActualHeight <= 0)
            {
                // A row without height yet leaves the flag unset, so a later generator status
                // change retries.
                return;
            }

            _rowHeightMeasured = true;

            // For example, rows of 26, 8 visible items, separator 9, padding 1 + 1 and border 1 +
            // 1 give 26 × 8 + 9 + 2 + 2 = 221.
            _list.MaxHeight = container.ActualHeight * Mentions.GetMaxVisibleItems(_editor)
                + Mentions.GetSeparatorHeight(_editor)
                + _list.Padding.Top + _list.Padding.Bottom
                + _list.BorderThickness.Top + _list.BorderThickness.Bottom;
        }

        // Call after swapping the underlying style at runtime (theme switch) to re-derive
        // the MaxHeight cap.
        public void InvalidateRowHeight()
        {
            _rowHeightMeasured = false;
            if (_list != null)
            {
                // If the first row has no height yet, remeasuring waits for the next generator
                // status change.
                MeasureRowHeight();
            }
        }

        /// <summary>
        /// Handled in the preview phase so the click accepts the candidate before the ListBox runs
        /// its own selection handling on it.
        /// </summary>
        private void OnListMouseDown(object sender, MouseButtonEventArgs e)
        {
            var origin = e.OriginalSource as DependencyObject;
            if (origin == null)
            {
                return;
            }

            // Maps the clicked element, such as a TextBlock inside the row, to the ListBoxItem
            // that contains it.
            var container = ItemsControl.ContainerFromElement(_list, origin) as ListBoxItem;
            if (container == null)
            {
                return;
            }

            // Separators are silent: only real candidates accept.
            if (!(container.DataContext is IMentionCandidate candidate))
            {
                return;
            }

            e.Handled = true;
            Accept(candidate);
        }

        // Preferred above the '@', below it when there is not enough room.
        private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            // _anchorRect is in editor coordinates, which match the placement target. WPF tries
            // these placements in order and uses the first that fits on screen. The 2 is a gap
            // between the list and the '@' line.
            var above = new CustomPopupPlacement(
                new Point(_anchorRect.Left, _anchorRect.Top - popupSize.Height - 2),
                PopupPrimaryAxis.Horizontal);
            var below = new CustomPopupPlacement(
                new Point(_anchorRect.Left, _anchorRect.Bottom + 2),
                PopupPrimaryAxis.Horizontal);

            return new[] { above, below };
        }

        private void ShowPopup()
        {
            // Already open: reposition only.
            if (_popup.IsOpen)
            {
                Nudge();
                return;
            }

            _popup.IsOpen = true;
            // Publishes the open state on the editor through the attached property, so code
            // outside the controller can react to it.
            Mentions.SetIsSuggestionsOpen(_editor, true);
        }

        private void HidePopup()
        {
            if (_list != null)
            {
                // Clearing ItemsSource drops the previous candidates together with the view.
                _list.ItemsSource = null;
            }

            _view = null;

            if (_popup != null && _popup.IsOpen)
            {
                _popup.IsOpen = false;
            }

            // Unconditional: IsSuggestionsOpen must clear even when no popup was created.
            Mentions.SetIsSuggestionsOpen(_editor, false);
        }

        private void Reposition()
        {
            // Window moves, resizes and scrolls call this, so it does nothing unless a list is
            // showing.
            if (_popup == null || !_popup.IsOpen)
            {
                return;
            }

            if (!UpdateAnchorRect())
            {
                HidePopup();
                return;
            }

            Nudge();
        }

        // Toggling the offset makes the popup rerun PlacePopup against the new anchor rect.
        private void Nudge()
        {
            // Alternates between 0 and 0.01 so the value changes on every call, which an
            // imperceptible shift is enough to trigger.
            _popup.HorizontalOffset = _popup.HorizontalOffset == 0 ? 0.01 : 0;
        }

        private bool UpdateAnchorRect()
        {
            if (_anchor < 0 || _anchor >= (_editor.Text ?? string.Empty).Length)
            {
                return false;
            }

            // GetRectFromCharacterIndex needs a laid-out editor that is connected to a
            // presentation source.
            if (!_editor.IsLoaded || PresentationSource.FromVisual(_editor) == null)
            {
                return false;
            }

            var rect = _editor.GetRectFromCharacterIndex(_anchor);
            if (rect.IsEmpty || double.IsInfinity(rect.Top) || double.IsInfinity(rect.Left))
            {
                return false;
            }

            // An anchor scrolled out of the editor's bounds hides the list.
            if (rect.Bottom < 0 || rect.Top > _editor.ActualHeight)
            {
                return false;
            }

            // On any failure above, the previous rect is kept and only the return value signals
            // the problem.
            _anchorRect = rect;
            return true;
        }
    }
}
