/*
 * An autocomplete text box that keeps its Text and a parsed SearchExpression in step in both
 * directions. Typing reparses the text through ExpressionFactory with SearchExpressionContext, and
 * setting SearchExpression from outside rewrites Text and moves the caret. Popup refreshes go
 * through a 200 ms DelayedExecutor, and SearchEditStrategy fills the popup and applies accepted
 * items. While the control rewrites its own text, _skipPopupUpdateOnExpressionChanged blocks popup
 * refreshes.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls.SearchBox
{
    [TemplatePart(Name = "PART_AutocompletePopup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_ContentHost", Type = typeof(ScrollViewer))]
    public class SearchBox : AutocompleteBox, ISearchStrategyHost, IAutocompleteStrategyHost
    {
        private readonly ActionCommand _clearCommand;
        /// <summary>
        /// Runs popup refreshes after the 200 ms delay set in the constructor instead of on every
        /// keystroke.
        /// </summary>
        private readonly DelayedExecutor _delayedExecutor;
        /// <summary>
        /// The same instance is the base AutocompleteStrategy and is also called directly to build
        /// popup items and apply the chosen one.
        /// </summary>
        private readonly SearchEditStrategy.SearchEditStrategy _searchEditStrategy;

        static SearchBox()
        {
            SearchExpressionContextProperty = DependencyProperty.Register("SearchExpressionContext",
                typeof(ISearchExpressionContext), typeof(SearchBox),
                new PropertyMetadata(null, OnExpressionContextChanged));

            SearchExpressionProperty = DependencyProperty.Register("SearchExpression",
                typeof(ISearchExpression), typeof(SearchBox),
                new PropertyMetadata(null, OnSearchExpressionChanged));

            SearchExpressionValidationErrorProperty = DependencyProperty.Register("SearchExpressionValidationError",
                typeof(string), typeof(SearchBox), new PropertyMetadata(null));

            // Context and factory share OnExpressionContextChanged, so changing either one
            // reparses the current text. Whichever is set last triggers the first parse.
            ExpressionFactoryProperty = DependencyProperty.Register("ExpressionFactory", typeof(ISearchExpressionFactory),
                typeof(SearchBox), new PropertyMetadata(null, OnExpressionContextChanged));

            SearchCommandProperty = DependencyProperty.Register("SearchCommand", typeof(ICommand),
                typeof(SearchBox), new PropertyMetadata(null));

            // Changing the parameter makes a command that supports it requery CanExecute.
            SearchCommandParameterProperty = DependencyProperty.Register("SearchCommandParameter", typeof(object),
                typeof(SearchBox), new PropertyMetadata(null, OnSearchCommandParameterChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchBox), new FrameworkPropertyMetadata(typeof(SearchBox)));
        }

        public static readonly DependencyProperty SearchExpressionContextProperty;
        public static readonly DependencyProperty SearchExpressionProperty;
        public static readonly DependencyProperty SearchExpressionValidationErrorProperty;
        public static readonly DependencyProperty ExpressionFactoryProperty;
        public static readonly DependencyProperty SearchCommandProperty;
        public static readonly DependencyProperty SearchCommandParameterProperty;

        public ISearchExpressionContext SearchExpressionContext
        {
            get { return (ISearchExpressionContext)GetValue(SearchExpressionContextProperty); }
            set { SetValue(SearchExpressionContextProperty, value); }
        }

        public ISearchExpression SearchExpression
        {
            get { return (ISearchExpression)GetValue(SearchExpressionProperty); }
            set { SetValue(SearchExpressionProperty, value); }
        }

        public string SearchExpressionValidationError
        {
            get { return (string)GetValue(SearchExpressionValidationErrorProperty); }
            set { SetValue(SearchExpressionValidationErrorProperty, value); }
        }

        public ISearchExpressionFactory ExpressionFactory
        {
            get { return (ISearchExpressionFactory)GetValue(ExpressionFactoryProperty); }
            set { SetValue(ExpressionFactoryProperty, value); }
        }

        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        public object SearchCommandParameter
        {
            get { return GetValue(SearchCommandParameterProperty); }
            set { SetValue(SearchCommandParameterProperty, value); }
        }

        private static void OnSearchExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Writes an expression set from outside back into the text. A null new value is
            // ignored, so clearing SearchExpression leaves the text as it is.
            var sbox = sender as SearchBox;
            var expr = e.NewValue as ISearchExpression;

            if (sbox == null || expr == null)
                return;

            var text = expr.ToString();

            // The comparison trims the text and ignores case. For example, typed "Foo " against an
            // expression printing "foo" counts as equal, so the text the user is typing is not
            // replaced.
            if (!sbox.Text.Trim().Equals(text, StringComparison.CurrentCultureIgnoreCase))
            {
                // UpdatePopup returns early while this is set, so the Text assignment below does
                // not refresh or reopen the popup.
                sbox._skipPopupUpdateOnExpressionChanged = true;                                                                   

                var caretIndex = sbox.CaretIndex;
                sbox.Text = text;
                // The caret is clamped to the new length. For example, caret 10 with a new text of
                // length 6 ends at 6.
                sbox.CaretIndex = Math.Min(caretIndex, text.Length);

                // Setting Text reruns UpdateSearchExpression, but that returns early because Text
                // now equals the expression's string. So the validation error has to be set here.
                sbox.SearchExpressionValidationError = expr.IsValid ? null : expr.GetValidationErrorText();

                sbox._skipPopupUpdateOnExpressionChanged = false;
            }
        }

        private static void OnExpressionContextChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            ((SearchBox)sender).UpdateSearchExpression();
        }

        public SearchBox()
        {
            // All popup refreshes share this one executor.
            _delayedExecutor = new DelayedExecutor(TimeSpan.FromMilliseconds(200));

            _clearCommand = new ActionCommand(p => ClearText());

            _searchEditStrategy = new SearchEditStrategy.SearchEditStrategy();
            AutocompleteStrategy = _searchEditStrategy;
        }

        public ICommand ClearCommand
        {
            get { return _clearCommand; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Every text change, whether typed or assigned, reparses the text.
            UpdateSearchExpression();
        }

        private void UpdateSearchExpression()
        {
            if (SearchExpressionContext == null || ExpressionFactory == null)
                return;

            // The match is exact: untrimmed and case-sensitive. It stops a reparse when
            // OnSearchExpressionChanged has just written the expression's own text, which would
            // otherwise loop back into the expression property.
            if (SearchExpression != null && (Text == SearchExpression.ToString()))
                return;

            // IsValid is read straight after parsing, so the factory must return an expression,
            // not null.
            SearchExpression = ExpressionFactory.Parse(Text, SearchExpressionContext);
            SearchExpressionValidationError = SearchExpression.IsValid ? null : SearchExpression.GetValidationErrorText();
        }

        public override void UpdatePopup()
        {
            if (SearchExpressionContext == null || ExpressionFactory == null)
                return;

            if (Popup == null)
                return;

            // This guard is checked before scheduling. A refresh that was already queued still
            // runs.
            if (_skipPopupUpdateOnExpressionChanged)
                return;

            _delayedExecutor.Schedule(() =>
            {
                // The check sits inside the delayed callback because focus may have left the box
                // during the delay.
                if (!IsKeyboardFocusWithin)
                    return;                                                        

                // The result has the items, the search string the list uses for matching, and the
                // index of the token under edit, which sets the popup position.
                var items = _searchEditStrategy.GetAutocompleteItems(this);

                _autocompleteList.UpdateItems(new ObservableCollection<IPresetItem>(items.Items), items.SearchString);

                if (_autocompleteList.HasItems)
                {
                    // Чтобы при смене выбранного элемента позиция окна параметров не изменялась
                    // Не нашел, как подавить смену выбранного элемента при закрытии popup'a
                    // поэтому открываем после обновления списка
                    if (!Popup.IsOpen)
                        ShowPopup();

                    // The popup is moved after every refresh so it follows the token being edited.
                    InvalidatePopupPlacement(items.SelectedTokenIndex);
                }
                else
                    Popup.IsOpen = false;
            });
        }

        protected override bool AcceptAutocompleteItem()
        {
            // Returns false, meaning nothing was accepted, when the popup is closed or no item is
            // selected.
            if (!Popup.IsOpen || _autocompleteList.SelectedItem == null)
                return false;

            _skipPopupUpdateOnTextChanged = true;
            _searchEditStrategy.OnAutoCompleteItemAccepted(_autocompleteList.SelectedItem, this);
            // Gives keyboard focus back to the box, which the delayed popup refresh needs before
            // it does anything.
            Focus();

            return true;
        }

        private void InvalidatePopupPlacement(int selectedTokenIndex)
        {
            // Joins the string forms of tokens 1 to selectedTokenIndex-1 and measures them. Token
            // 0 is left out, and for an index of 0 or 1 the candidate stays empty.
            string candidate = string.Empty;

            for (int i = 1; i < selectedTokenIndex; i++)
            {
                candidate += SearchExpression.Tokens[i].ToString();
            }

            // The text width is moved by the scroll position and kept at 0 or more. For example,
            // width 150 with scroll 30 gives 120, and width 20 with scroll 30 gives 0.
            double newOffset = MeasureString(candidate).Width - _contentHost.HorizontalOffset;

            if (newOffset < 0)
                newOffset = 0;

            // The popup is pulled left so it does not pass the box's right edge. For example, with
            // ActualWidth 300, Popup.Width 250 and offset 120, rightShift is -70 and the offset
            // becomes 50.
            var rightShift = ActualWidth - newOffset - Popup.Width;

            if (rightShift < 0)
                newOffset += rightShift;

            Popup.HorizontalOffset = newOffset;
        }

        private Size MeasureString(string candidate)
        {
            // The appended '|' gives even an empty candidate a width. Measuring with the control's
            // own typeface, size and DPI makes the width match the rendered text.
            var formattedText = new FormattedText(candidate + '|', CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Black, null,
                TextFormattingMode.Display, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Explicit interface members give the strategies the caret, text and selection length of
        /// the underlying TextBox.
        /// </summary>
        int ISearchStrategyHost.CaretIndex
        {
            get { return CaretIndex; }
            set { CaretIndex = value; }
        }

        string IAutocompleteStrategyHost.Text
        {
            get { return Text; }
            set { Text = value; }
        }

        int ISearchStrategyHost.SelectionLength
        {
            get { return SelectionLength; }
        }

        private static void OnSearchCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sBox = (SearchBox) d;
            var icommand = sBox.SearchCommand;
            var command = icommand as IRaiseCanExecuteChangedCommand;
            if (command != null)
            {
                // Only commands that implement IRaiseCanExecuteChangedCommand are notified, and
                // they are notified later through the dispatcher. Other ICommand types are left
                // alone.
                sBox.Dispatcher.BeginInvoke((Action) (() => command.RaiseCanExecuteChanged()));
            }
        }

        /// <summary>
        /// Set only while OnSearchExpressionChanged rewrites Text, and read by UpdatePopup.
        /// </summary>
        private bool _skipPopupUpdateOnExpressionChanged;
    }
}
