/*
 * Hosts a chat view and manages its keyboard focus, its expandable info panel and reaction picking
 * through the system emoji panel. The view model is cached from the DataContext, and the view
 * registers itself on it as the focus waiter and reaction picker. Panel expansion, the selected
 * tab and the grid layout are restored once on first load and saved on unload and on dispatcher
 * shutdown. A reaction pick keeps a pending callback and a hidden text box in step. PickReaction
 * arms the callback, and it is then either fulfilled by emoji text or cancelled by other keys or
 * by focus loss.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements;
using Microsoft.Practices.Prism.Commands;
using System.Runtime.InteropServices;
using System;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Welletec.Pilot.Client.Chats.ChatInfo;
using static Welletec.Pilot.MyAdmin.PropertyExtensions;
using ChatSearchViewModel = Welletec.Pilot.Client.Chats.ChatInfo.MessageSearchViewModel;
using TabControlEx = Welletec.Pilot.Theme.Tools.TabControlEx;

namespace Welletec.Pilot.Client.Chats.Chat
{
    /// <summary>
    /// Interaction logic for ChatView.xaml
    /// </summary>
    public partial class ChatView : ISupportSettingsSerialization, System.ComponentModel.INotifyPropertyChanged, INewMessageFocusWaiter, IReactionPicker
    {
        /// <summary>
        /// Attached flag that focuses the first NewMessageTextBox under the element it is set on.
        /// WPF calls the change handler only when the value changes, so it must go back to false
        /// before it can fire again.
        /// </summary>
        public static readonly DependencyProperty FocusNewMessageInputProperty = DependencyProperty.RegisterAttached(
            "FocusNewMessageInput",
            typeof (bool),
            typeof (ChatView),
            new PropertyMetadata(false, OnFocusNewMessageInputChanged));

        private readonly DelegateCommand _focusNewMessageInputCommand;
        private int _selectedTabIndex;
        /// <summary>
        /// Pending reaction callback, set only while a pick is in progress. It is cleared on
        /// completion or cancel.
        /// </summary>
        private Action<string> _onReactionPicked;

        public static void SetFocusNewMessageInput(DependencyObject element, bool value)
        {
            element.SetValue(FocusNewMessageInputProperty, value);
        }

        public static bool GetFocusNewMessageInput(DependencyObject element)
        {
            return (bool) element.GetValue(FocusNewMessageInputProperty);
        }

        private static void OnFocusNewMessageInputChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true moves focus. Clearing the flag does nothing.
            if (!(bool)e.NewValue)
            {
                return;
            }

            FocusNewMessageInput((FrameworkElement)sender);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChatView"/> class.
        /// </summary>
        public ChatView()
        {
            InitializeComponent();
            // Settings are restored on first load only, because the handler detaches itself.
            Loaded += ChatsViewerOnLoaded;

            // State is saved both here and on Unloaded, so settings persist whether the view is
            // removed or the application closes.
            Dispatcher.SubscribeShutdownStarted(this, (cv) =>
            {
                SaveState(cv);
            });

            Unloaded += (s, a) => SaveState(this);
            DataContextChanged += OnDataContextChanged;

            // Exposed as FocusNewMessageInputCommand for bindings.
            _focusNewMessageInputCommand = new DelegateCommand(() => FocusNewMessageInput(this));

            PreviewKeyDown += ChatViewPreviewKeyDown;

            var escKeyGesture = new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift);
            var escKeyBinding = new KeyBinding(new DelegateCommand(() => IsTabControlExpanded = false), escKeyGesture);
            InputBindings.Add(escKeyBinding);

            // Ctrl+F expands the info panel and then focuses the search box of the current tab
            // once the layout produces it.
            var withSearchBinding = new KeyBinding(new DelegateCommand(() =>
                                                                  {
                                                                      EventHandler action = null; 
                                                                      // This stays hooked to LayoutUpdated until the
                                                                      // search or filter box of the selected tab appears
                                                                      // in the expanded panel. It then unhooks itself and
                                                                      // focuses that box. It also unhooks itself when there
                                                                      // is no tab view model or the tab has no such box.
                                                                      action = (sender, e) =>
                                                                          {
                                                                              var chatViewModel = ChatViewModel?.ChatInfoViewModel as ChatTabsViewModel;
                                                                              if (chatViewModel == null)
                                                                              {
                                                                                  LayoutUpdated -= action;
                                                                                  return;
                                                                              }
                                                                              // Picks the view model of the currently selected tab
                                                                              // by its index.
                                                                              var currentViewModel = chatViewModel.ChatInfoTabs[chatViewModel.SelectedTabIndex];
                                                                              var focusElementName = currentViewModel is ChatSearchViewModel ? "messageSearchEdit" : currentViewModel is ChatMembersViewModel ? "membersFilterContainer" : null;
                                                                              if (focusElementName == null)
                                                                              {
                                                                                  LayoutUpdated -= action;
                                                                                  return;
                                                                              }

                                                                              // If the box is not in the tree yet, the handler
                                                                              // stays attached and tries again on the next layout
                                                                              // pass.
                                                                              var searchEdit = this.FindChildByName<ButtonEdit>(focusElementName) as Control;
                                                                              if (searchEdit != null)
                                                                              {
                                                                                  LayoutUpdated -= action;
                                                                                  searchEdit?.Focus();
                                                                              }
                                                                          };
                                                                      // The handler is attached before expanding, so it
                                                                      // sees the layout pass that the expansion causes.
                                                                      LayoutUpdated += action;
                                                                      IsTabControlExpanded = true;
                                                                  }), 
                                                                new KeyGesture(Key.F, ModifierKeys.Control));
            InputBindings.Add(withSearchBinding);
        }

        private void ShowEmoji()
        {
        }

        /// <summary>
        /// Tunnelling preview lets Escape close an open attachment menu before any child handles
        /// the key. Marking it handled stops it from going further.
        /// </summary>
        private void ChatViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (ChatViewModel?.AttachmentsManager?.IsAttachMenuOpen ?? false)
                {
                    ChatViewModel.AttachmentsManager.IsAttachMenuOpen = false;
                    e.Handled = true;
                }
            }
        }

        public ChatViewModel ViewModel
        {
            // Reads the DataContext each time, unlike the private ChatViewModel, which is cached
            // in OnDataContextChanged and on load.
            get { return DataContext as ChatViewModel; }
        }

        public ICommand FocusNewMessageInputCommand
        {
            get { return _focusNewMessageInputCommand; }
        }

        [SerializableSetting]
        public bool IsTabControlExpanded
        {
            get
            {
                // Read straight from the tab control, so the saved value reflects the actual panel
                // state.
                return (bool)chatPropertiesTabControl.GetValue(TabControlEx.IsExpandedProperty);
            }

            set
            {
                // Writes are dropped when there is no view model, or when its display type lacks
                // ShowInfoPanel. A restored true therefore has no effect in views without an info
                // panel.
                if (ChatViewModel == null)
                {
                    return;
                }

                if (ChatViewModel.DisplayType.HasFlag(ChatViewDisplayType.ShowInfoPanel))
                {
                    chatPropertiesTabControl.SetValue(TabControlEx.IsExpandedProperty, value);
                }
            }
        }

        [SerializableSetting]
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                // The index is kept locally even without a view model, so a restored value
                // survives. It is forwarded to the info view model when one exists.
                _selectedTabIndex = value;
                if (ChatViewModel?.ChatInfoViewModel != null)
                {
                    ChatViewModel.ChatInfoViewModel.SelectedTabIndex = _selectedTabIndex;
                }

                NotifyOfPropertyChanged(() => SelectedTabIndex);
            }
        }

        /// <summary>
        /// No-op when the owner is null or contains no NewMessageTextBox. Otherwise it focuses the
        /// box and selects its existing text.
        /// </summary>
        public static void FocusNewMessageInput(FrameworkElement newMessageInputOwner)
        {
            if (newMessageInputOwner == null)
            {
                return;
            }

            var newMessageTextBox = newMessageInputOwner.FindChildElementByType<NewMessageTextBox>();
            if (newMessageTextBox == null)
            {
                return;
            }

            newMessageTextBox.Focus();
            SelectAllOnGotFocusBehavior.SelectAll(newMessageTextBox, true);
        }

        /// <summary>
        /// Sets a one-shot flag that OnDataContextChanged consumes to skip the next automatic
        /// focus.
        /// </summary>
        public static void CancelNewMessageInputFocus(FrameworkElement newMessageInputOwner)
        {
            newMessageInputOwner?.SetValue(NewMessageTextBox.CancelFocusProperty, true);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChatViewModel = DataContext as ChatViewModel;

            if (ChatViewModel != null)
            {
                // Registers this view so the view model can ask it to focus input or to pick a
                // reaction.
                ChatViewModel.NewMessageFocusWaiter = this;
                ChatViewModel.ReactionPicker = this;
            }

            if (ChatViewModel?.FocusNewMessageInput != true)
            {
                return;
            }

            // The cancel flag is looked for on the nearest ContentPresenter ancestor. If it is
            // set, it is reset to false and this one focus request is skipped.
            var parent = this.FindParent(x => x is ContentPresenter);
            if (parent != null)
            {
                if ((parent.GetValue(NewMessageTextBox.CancelFocusProperty) as bool?)==true)
                {
                    parent.SetValue(NewMessageTextBox.CancelFocusProperty, false);
                    return;
                }
            }

            // Deferred to the dispatcher so the new content's visual tree exists before the text
            // box is looked up.
            Dispatcher.RunAsync(
                () =>
                {
                    var newMessageTextBox = this.FindChildElementByType<NewMessageTextBox>();
                    if (newMessageTextBox == null)
                    {
                        return;
                    }

                    newMessageTextBox.FocusOnceLoaded(
                        includeNested: false);
                },
                DispatcherPriority.Normal);
        }

        private ChatViewModel ChatViewModel { get; set; }

        /// <summary>
        /// Version 2 marks the stored format of the grid layout. Convert below is the conversion
        /// hook.
        /// </summary>
        [SerializableSetting(Version = 2)]
        public GridInfoS GridInfo
        {
            get
            {
                return GridInfoS.FromGrid(chatLayoutRoot);
            }

            set
            {
                GridInfoS.ApplyToGrid(chatLayoutRoot, value);
            }
        }

        private void ChatsViewerOnLoaded(object sender, RoutedEventArgs e)
        {
            var chatView = (ChatView)sender;
            ChatViewModel = DataContext as ChatViewModel;
            // Restore runs after the cached view model is set, because the IsTabControlExpanded
            // setter ignores values when the view model is null.
            SettingsSerializer.Current.Restore(chatView);

            chatView.Loaded -= ChatsViewerOnLoaded;
        }

        public string UniqueName => nameof(ChatView);

        private static void SaveState(ChatView chatView)
        {
            SettingsSerializer.Current.Save(chatView);
        }

        /// <summary>
        /// Supplies the grid's default layout under the GridInfo property name. Dictionary.Add
        /// throws if that key is already present.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName.Add(
                nameof(GridInfo),
                chatLayoutRoot.GetDefaultGridInfo());
        }

        public bool Convert(ref object value, int version)
        {
            // Returns false for every value and version.
            return false;
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            this.NotifyOfPropertyChanged(propertyExpression, this.PropertyChanged);
        }

        #endregion

        #region INewMessageFocusWaiter

        public void FocusNewMessageInput()
        {
            FocusNewMessageInput(this);
        }

        #endregion

        #region IReactionPicker

        public void PickReaction(Action<string> onPicked)
        {
            // ContextIdle priority lets pending input and layout finish before the hidden reaction
            // box is looked up and focused.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var reactionInput = this.FindChildByName<TextBox>("reactionInput");
                if (reactionInput is null) return;

                // Clears any earlier pick first, so a stale callback cannot receive this emoji.
                CancelReactionPick(reactionInput);
                // Without keyboard focus the emoji panel would type elsewhere, so the pick is
                // abandoned before a callback is stored.
                if (!reactionInput.Focus()) return;

                _onReactionPicked = onPicked;
                ShowEmojiPanel();
            }), DispatcherPriority.ContextIdle);
        }

        private void OnReactionInputTextChanged(object sender, TextChangedEventArgs e)
        {
            var reactionInput = ((TextBox)sender);
            // Empty text is ignored, including the change raised by Clear in CancelReactionPick,
            // which runs after the callback is nulled.
            if (_onReactionPicked is null || string.IsNullOrEmpty(reactionInput.Text)) return;

            // Background priority lets the rest of a multi-character emoji arrive before the text
            // is read.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var emoji = reactionInput.Text;
                var onPicked = _onReactionPicked;
                // A trailing high surrogate means only half of a surrogate pair has arrived, so
                // the handler waits for the next text change. The callback is copied first because
                // CancelReactionPick nulls the field.
                if (onPicked is null || string.IsNullOrEmpty(emoji) || char.IsHighSurrogate(emoji[emoji.Length - 1])) return;

                CancelReactionPick(reactionInput);

                // Focus moves back to the message input before the callback runs, and the callback
                // receives the whole text as the emoji.
                FocusNewMessageInput();
                onPicked(emoji);
            }), DispatcherPriority.Background);
        }

        private void OnReactionInputPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Win and period are the keys that ShowEmojiPanel synthesizes, and ImeProcessed comes
            // from input-method text entry. These pass through. Any other key is swallowed,
            // cancels the pick and returns focus to the message input.
            switch (e.Key)
            {
                case Key.None:
                case Key.LWin:
                case Key.RWin:
                case Key.OemPeriod:
                case Key.ImeProcessed:
                    break;
                default:
                    e.Handled = true;

                    CancelReactionPick((TextBox)sender);

                    FocusNewMessageInput();
                    break;
            }
        }

        /// <summary>
        /// Leaving the reaction box by any route, for example closing the emoji panel and clicking
        /// elsewhere, cancels the pending pick.
        /// </summary>
        private void OnReactionInputLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CancelReactionPick((TextBox)sender);
        }

        private void CancelReactionPick(TextBox reactionInput)
        {
            // The callback is nulled before Clear, so the TextChanged event that Clear raises
            // finds no pick to complete.
            _onReactionPicked = null;
            reactionInput.Clear();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, Int32 dwFlags,int dwExtraInfo);

        /// <summary>
        /// Simulates pressing Win+Period, the Windows shortcut for the emoji panel. It sends
        /// key-down for Win, then down and up for Period, then Win up, so the combination is seen
        /// as one chord.
        /// </summary>
        private static void ShowEmojiPanel()
        {
            const int keyeventfKeyup = 0x0002;

            keybd_event((byte)KeyInterop.VirtualKeyFromKey(Key.LWin), 0, 0, 0);
            keybd_event((byte)KeyInterop.VirtualKeyFromKey(Key.OemPeriod), 0, 0, 0);
            keybd_event((byte)KeyInterop.VirtualKeyFromKey(Key.OemPeriod), 0, keyeventfKeyup, 0);
            keybd_event((byte)KeyInterop.VirtualKeyFromKey(Key.LWin), 0, keyeventfKeyup, 0);
        }

        #endregion

        private void OnEmojiButtonClick(object sender, RoutedEventArgs e)
        {
            // The emoji panel inserts into whichever control has focus, so the message box is
            // focused first when needed.
            var textBox = this.FindChildElement<NewMessageTextBox>(x => x is NewMessageTextBox);
            if (!textBox.IsFocused)
            {
                textBox.Focus();
            }
            ShowEmojiPanel();
        }
    }
}
