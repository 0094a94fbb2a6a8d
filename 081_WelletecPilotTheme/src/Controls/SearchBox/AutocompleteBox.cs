/*
 * Runs a text box that asks a pluggable strategy for suggestions and shows them in a popup list
 * the user can walk through and accept. Text changes, caret or selection moves and plain left
 * clicks call UpdatePopup, which opens the popup, loads the strategy's items and search string
 * into the AutocompleteList and preselects the first item when there is text. Up and Down move the
 * list's SelectedIndex; Enter or OnAutocompleteItemClickCommand hands the selected item back to
 * the strategy with this box as host. Escape, an accepted item, or focus or capture leaving for
 * somewhere outside the popup closes it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls.SearchBox
{
    [TemplatePart(Name = "PART_AutocompletePopup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_ContentHost", Type = typeof(ScrollViewer))]
    public class AutocompleteBox : TextBox, IAutocompleteStrategyHost
    {
        public static readonly DependencyProperty AutocompleteStrategyProperty =
            DependencyProperty.Register(nameof(AutocompleteStrategy), typeof(IAutocompleteStrategy), typeof(AutocompleteBox), new PropertyMetadata(new NullAutocompleteStrategy()));
        public static readonly DependencyProperty PopupStyleProperty =
            DependencyProperty.Register(nameof(PopupStyle), typeof(Style), typeof(AutocompleteBox), new PropertyMetadata(null));

        protected readonly AutocompleteList _autocompleteList = new AutocompleteList();
        private Popup _popup;
        protected ScrollViewer _contentHost;
        protected readonly ActionCommand _onAutocompleteItemClickCommand;
        /// <summary>
        /// When set to true, the next OnTextChanged skips UpdatePopup and clears the flag, so one
        /// assignment suppresses exactly one refresh.
        /// </summary>
        protected bool _skipPopupUpdateOnTextChanged;
        /// <summary>
        /// Set when Enter accepted an item, so OnPreviewKeyUp swallows the matching key-up too and
        /// then clears it.
        /// </summary>
        private bool _handleEnterUp;

        public Style PopupStyle
        {
            get { return (Style)GetValue(PopupStyleProperty); }
            set { SetValue(PopupStyleProperty, value); }
        }

        static AutocompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutocompleteBox), new FrameworkPropertyMetadata(typeof(AutocompleteBox)));
        }
        public AutocompleteBox()
        {
            _onAutocompleteItemClickCommand = new ActionCommand(p =>
           {
               AcceptAutocompleteItem();
           });
            // Registered with handledEventsToo set to true so the handler still runs after the
            // TextBox has itself marked the click handled.
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseLeftButtonUp), true);
        }

        public IAutocompleteStrategy AutocompleteStrategy
        {
            get => (IAutocompleteStrategy)GetValue(AutocompleteStrategyProperty);
            set => SetValue(AutocompleteStrategyProperty, value);
        }

        public ICommand OnAutocompleteItemClickCommand => _onAutocompleteItemClickCommand;

        public AutocompleteList AutocompleteList => _autocompleteList;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _contentHost = (ScrollViewer)Template.FindName("PART_ContentHost", this);
        }

        public Popup Popup => _popup ?? (_popup = (Popup)Template?.FindName("PART_AutocompletePopup", this));

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!_skipPopupUpdateOnTextChanged)
            {
                UpdatePopup();
            }
            _skipPopupUpdateOnTextChanged = false;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // The popup stays open while it holds keyboard focus or the mouse is over it, so
            // clicking into the list does not close it before the click lands.
            if (Popup.IsOpen && !Popup.IsKeyboardFocusWithin && !Popup.IsMouseOver)
            {
                Popup.IsOpen = false;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (Popup.IsOpen && !Popup.IsKeyboardFocusWithin && !Popup.IsMouseOver)
            {
                Popup.IsOpen = false;
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Return && _handleEnterUp)
            {
                _handleEnterUp = false;
                e.Handled = true;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                NextAutocompleteItem();
            }
            if (e.Key == Key.Up)
            {
                PrevAutocompleteItem();
            }
            if (e.Key == Key.Escape && Popup.IsOpen)
            {
                Popup.IsOpen = false;
                e.Handled = true;
            }
            // Enter accepts the selected item and marks the key handled; if nothing was accepted
            // the popup closes and the key is left unhandled for the TextBox.
            if (e.Key == Key.Return)
            {
                e.Handled = AcceptAutocompleteItem();
                if (!e.Handled)
                {
                    Popup.IsOpen = false;
                }
                _handleEnterUp = e.Handled;
            }
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            UpdatePopup();
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the popup only while it is closed and the click was neither on a Button nor
            // inside a ListBox.
            var listbox = e.OriginalSource is FrameworkElement ? ((FrameworkElement)e.OriginalSource).FindParent<ListBox>() : null;
            if (!Popup.IsOpen && !(e.OriginalSource is Button) && listbox == null)
            {
                UpdatePopup();
                e.Handled = true;
            }
        }

        private void NextAutocompleteItem()
        {
            if (!Popup.IsOpen)
            {
                UpdatePopup();
                return;
            }

            // Stops at the last item: with 3 items the index goes -1, 0, 1, 2 and stays at 2.
            if (_autocompleteList.SelectedIndex < _autocompleteList.Items.Count() - 1)
            {
                _autocompleteList.SelectedIndex++;
            }
        }

        protected void ClearText()
        {
            Focus();
            Clear();
        }

        private void PrevAutocompleteItem()
        {
            if (!Popup.IsOpen)
            {
                return;
            }

            if (_autocompleteList.SelectedIndex > 0)
            {
                _autocompleteList.SelectedIndex--;
            }
        }

        /// <summary>
        /// Returns true only when the popup is open and an item is selected; this class sets only
        /// SelectedIndex, so SelectedItem is whatever was last assigned to the list.
        /// </summary>
        protected virtual bool AcceptAutocompleteItem()
        {
            if (!Popup.IsOpen || _autocompleteList.SelectedItem == null)
            {
                return false;
            }

            AutocompleteStrategy.OnAutoCompleteItemAccepted(_autocompleteList.SelectedItem, this);
            Popup.IsOpen = false;
            return true;
        }

        protected void ShowPopup()
        {
            _autocompleteList.SelectedIndex = -1;
            Popup.IsOpen = true;
        }

        public virtual void UpdatePopup()
        {
            // Does nothing until the control is loaded. Opening first resets the selection to -1,
            // the new items then replace the list in a fresh ObservableCollection, and index 0 is
            // preselected only when the box has text, so with an empty box Enter accepts nothing.
            if (!IsLoaded)
            {
                return;
            }

            if (!Popup.IsOpen)
            {
                ShowPopup();
            }
            var result = AutocompleteStrategy.GetAutocompleteItems(this);
            _autocompleteList.UpdateItems(new ObservableCollection<IPresetItem>(result.Items), result.SearchString);

            if (_autocompleteList.Items.Any() && !string.IsNullOrEmpty(Text))
            {
                _autocompleteList.SelectedIndex = 0;
            }

            InvalidatePopupPlacement();
        }

        private void InvalidatePopupPlacement()
        {
            Popup.HorizontalOffset = 0;
        }

        /// <summary>
        /// Forwards to TextBox.Text, so a strategy that sets Text goes through OnTextChanged and
        /// triggers UpdatePopup unless the skip flag is set.
        /// </summary>
        string IAutocompleteStrategyHost.Text
        {
            get => Text;
            set => Text = value;
        }
    }
}
