/*
 * Extends the message input box with chat-specific keyboard behaviour. Down or PageDown scrolls
 * either the input area or the message list, Up on the first line or PageUp runs EditCommand, and
 * an End press that leaves the caret where it was runs ScrollToEndCommand. Text changes fire
 * TypingCommand, and pastes are routed to PasteCommand. The attached FocusCommand and
 * CancelFocusCommand properties let other elements run a command on a left-button release or a
 * right-button press. Mention settings are stored as attached properties of the Mentions helper;
 * while suggestions are open, list-navigation keys skip this box's handling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class NewMessageTextBox : TextBox
    {
        public GenericListView MessagesList
        {
            get => (GenericListView)GetValue(MessagesListProperty);
            set => SetValue(MessagesListProperty, value);
        }

        public ScrollViewer NewMessageAreaScrollViewer
        {
            get => (ScrollViewer)GetValue(NewMessageAreaScrollViewerProperty);
            set => SetValue(NewMessageAreaScrollViewerProperty, value);
        }

        public static readonly DependencyProperty MessagesListProperty = DependencyProperty.Register(
            nameof(MessagesList), typeof(GenericListView), typeof(NewMessageTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty NewMessageAreaScrollViewerProperty = DependencyProperty.Register(
            nameof(NewMessageAreaScrollViewer), typeof(ScrollViewer), typeof(NewMessageTextBox), new PropertyMetadata(null));

        public ICommand PasteCommand
        {
            get => (ICommand)GetValue(PasteCommandProperty);
            set => SetValue(PasteCommandProperty, value);
        }
      
        public static readonly DependencyProperty PasteCommandProperty = DependencyProperty.Register(
            nameof(PasteCommand), typeof(ICommand), typeof(NewMessageTextBox), new PropertyMetadata(null));

        public ICommand TypingCommand
        {
            get => (ICommand)GetValue(TypingCommandProperty);
            set => SetValue(TypingCommandProperty, value);
        }

        public static readonly DependencyProperty TypingCommandProperty = DependencyProperty.Register(
            nameof(TypingCommand), typeof(ICommand), typeof(NewMessageTextBox), new PropertyMetadata(null));

        public ICommand EditCommand
        {
            get => (ICommand)GetValue(EditCommandProperty);
            set => SetValue(EditCommandProperty, value);
        }

        public static readonly DependencyProperty EditCommandProperty = DependencyProperty.Register(
            nameof(EditCommand), typeof(ICommand), typeof(NewMessageTextBox), new PropertyMetadata(null));

        public ICommand ScrollToEndCommand
        {
            get => (ICommand)GetValue(ScrollToEndCommandProperty);
            set => SetValue(ScrollToEndCommandProperty, value);
        }

        public static readonly DependencyProperty ScrollToEndCommandProperty = DependencyProperty.Register(
            nameof(ScrollToEndCommand), typeof(ICommand), typeof(NewMessageTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty FocusCommandProperty = 
            DependencyProperty.RegisterAttached("FocusCommand", typeof(ICommand), typeof(NewMessageTextBox),
            new PropertyMetadata((ICommand)null, FocusCommandChanged));

        public static void SetFocusCommand(DependencyObject element, ICommand value) => element.SetValue(FocusCommandProperty, value);

        public static ICommand GetFocusCommand(DependencyObject element) => (ICommand)element.GetValue(FocusCommandProperty);

        public static readonly DependencyProperty CancelFocusCommandProperty =
            DependencyProperty.RegisterAttached("CancelFocusCommand", typeof(ICommand), typeof(NewMessageTextBox),
                new PropertyMetadata((ICommand)null, CancelFocusCommandChanged));
        public static void SetCancelFocusCommand(DependencyObject element, ICommand value) => element.SetValue(CancelFocusCommandProperty, value);

        public static ICommand GetCancelFocusCommand(DependencyObject element) => (ICommand)element.GetValue(CancelFocusCommandProperty);

        /// <summary>
        /// Plain storage with no change callback; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty CancelFocusProperty = DependencyProperty.RegisterAttached("CancelFocus", typeof(bool), typeof(NewMessageTextBox),
    new FrameworkPropertyMetadata(false));
        public static void SetCancelFocus(DependencyObject element, bool value) => element.SetValue(CancelFocusProperty, value);

        public static bool GetCancelFocus(DependencyObject element) => (bool)element.GetValue(CancelFocusProperty);

        private static void FocusCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FrameworkElement obj) || !(e.NewValue is ICommand command))
                return;
            // handledEventsToo is true, so the command runs even when a child has already handled
            // the click. Each new command value attaches one more handler that captures that
            // command.
            obj.AddHandler(MouseLeftButtonUpEvent, new RoutedEventHandler(
                (s, a) => command.Execute(null)), true);
        }

        private static void CancelFocusCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FrameworkElement obj) || !(e.NewValue is ICommand command))
                return;
            // Uses the tunnelling preview event, so the command runs before children see the
            // right-button press.
            obj.AddHandler(PreviewMouseRightButtonDownEvent,
                new RoutedEventHandler((s, a) => command.Execute(null)), true);
        }

        #region @mentions

        /// <summary>
        ///     Источник подсказок участников
        /// </summary>
        public IMentionSource MentionSource
        {
            // Stored in the Mentions attached property on this box, not in a field of its own.
            get => Mentions.GetSource(this);
            set => Mentions.SetSource(this, value);
        }

        /// <summary>
        ///     Какие клавиши принимают выбранную подсказку
        /// </summary>
        public MentionAcceptKeys MentionAcceptKeys
        {
            get => Mentions.GetAcceptKeys(this);
            set => Mentions.SetAcceptKeys(this, value);
        }

        public bool IsMentionSuggestionsOpen => Mentions.GetIsSuggestionsOpen(this);

        public event MentionInsertedEventHandler MentionInserted
        {
            add => AddHandler(Mentions.MentionInsertedEvent, value);
            remove => RemoveHandler(Mentions.MentionInsertedEvent, value);
        }

        public MentionCollector MentionCollector
        {
            get => Mentions.GetCollector(this);
            set => Mentions.SetCollector(this, value);
        }

        /// <summary>
        /// Matches Up, Down, PageUp (Prior) and PageDown (Next).
        /// </summary>
        private static bool IsMentionNavigationKey(Key key) =>
            key == Key.Up || key == Key.Down || key == Key.Prior || key == Key.Next;

        #endregion

        /// <summary>
        /// Holds the caret position captured on an End key-down, or -1 after any other key. OnKeyUp
        /// compares against it.
        /// </summary>
        private int _beforeEndKeyCarrentIndex = 0;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With suggestions open, these keys skip the scroll and edit handling below.
            if (IsMentionSuggestionsOpen && IsMentionNavigationKey(e.Key))
                return;

            var scrollViever = MessagesList?.ScrollViewer;
            var lineIndex = GetLineIndexFromCharacterIndex(CaretIndex);
            // Down scrolls only from the last line, so inside multi-line text it still moves the
            // caret. PageDown scrolls from anywhere.
            if ((e.Key == Key.Down && lineIndex == LineCount - 1) || e.Key == Key.Next)
            {
                // The input area scrolls while it has room and is not within 5% of its bottom;
                // otherwise the message list scrolls. Example: ScrollableHeight 200 and offset 195
                // give |0.975 − 1| = 0.025, so the list scrolls. An offset of 100 gives 0.5, so
                // the input area scrolls.
                ScrollViewer scroll = NewMessageAreaScrollViewer != null && NewMessageAreaScrollViewer.ScrollableHeight > 0
                    && Math.Abs((NewMessageAreaScrollViewer.VerticalOffset / NewMessageAreaScrollViewer.ScrollableHeight) - 1) >= 0.05
                    ? NewMessageAreaScrollViewer
                    : scrollViever;
                // PageDown moves 400 units and Down moves 20. The event is not marked handled, so
                // the TextBox still processes the key.
                scroll?.ScrollToVerticalOffset(scroll.VerticalOffset + (e.Key == Key.Next ? 400 : 20));
            }
            if ((e.Key == Key.Up && lineIndex == 0) || e.Key == Key.Prior)
            {
                // Follows the same first-line rule as Down: Up inside the text only moves the
                // caret.
                if (EditCommand != null)
                    EditCommand.Execute(null);
            }

            if (e.Key == Key.End)
                _beforeEndKeyCarrentIndex = CaretIndex;
            else
                _beforeEndKeyCarrentIndex = -1;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            var scrollViever = MessagesList?.ScrollViewer;
            if (scrollViever == null)
                return;

            // An unmoved caret means it was already at the end of the line; only then is the
            // message list scrolled to the end. Nothing runs when MessagesList has no scroll
            // viewer.
            if (e.Key == Key.End && _beforeEndKeyCarrentIndex != -1 && _beforeEndKeyCarrentIndex == CaretIndex)
                ScrollToEndCommand?.Execute(null);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The base class raises TextChanged first. TypingCommand then runs only if CanExecute
            // allows it.
            base.OnTextChanged(e);
            var typingCommand = TypingCommand;
            if (typingCommand != null && typingCommand.CanExecute(null))
                typingCommand.Execute(null);
        }

        public NewMessageTextBox()
        {
            // Binds Paste on the box itself, so pastes go through HandleCommandExecution.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, HandleCommandExecution));
        }

        private void HandleCommandExecution(object sender, ExecutedRoutedEventArgs args)
        {
            if (args.Command == ApplicationCommands.Paste)
            {
                var command = PasteCommand;
                if (command == null)
                    return;
                
                if (command.CanExecute(null))
                {
                    // Receives the sender, not null as the other commands do. Handled is set only
                    // after PasteCommand has run, and it stays unset when the command is missing
                    // or CanExecute returns false.
                    command.Execute(sender);
                    args.Handled = true;
                }
            }
        }
    }
}
