/*
 * Extends the WPF DatePicker with formatted text and optional blocking of past dates. An attached
 * property set on the inner DatePickerTextBox rebinds its text to the ancestor picker's
 * SelectedDate through a formatting converter. AllowPastDates drives BlackoutDates: on load and on
 * each change to false, blocking of past days is queued around the current selection, and a change
 * to true clears every blackout range. After the template is applied, a key handler lets a handled
 * Return continue when the text already matches the selected date.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Welletec.Pilot.Theme.Controls
{
    public class CustomDatePicker : DatePicker
    {
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString",
            typeof(string), typeof(CustomDatePicker), new PropertyMetadata(default(string)));

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

      

        /// <summary>
        /// Defaults to true, so nothing is blacked out unless the property is set to false.
        /// </summary>
        public static readonly DependencyProperty AllowPastDatesProperty =
            DependencyProperty.Register("AllowPastDates", typeof(bool), typeof(CustomDatePicker),
                new PropertyMetadata(true, OnAllowPastDatesChanged));

       
        public bool AllowPastDates
        {
            get { return (bool) GetValue(AllowPastDatesProperty); }
            set { SetValue(AllowPastDatesProperty, value); }
        
        }

        public static readonly DependencyProperty FormatStringToSetProperty =
            DependencyProperty.RegisterAttached("FormatStringToSet", typeof(string), typeof(CustomDatePicker),
                new PropertyMetadata(default(string), OnFormatStringToSetChanged));

        public static void SetFormatStringToSet(DependencyObject element, string value)
        {
            element.SetValue(FormatStringToSetProperty, value);
        }

        public static string GetFormatStringToSet(DependencyObject element)
        {
            return (string)element.GetValue(FormatStringToSetProperty);
        }

        /// <summary>
        /// Casts the sender directly, so the attached property may only be set on a
        /// DatePickerTextBox. Each change replaces the text binding with a two-way one that pushes
        /// on every keystroke, using a new converter that holds the new format.
        /// </summary>
        private static void OnFormatStringToSetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DatePickerTextBox element = (DatePickerTextBox) sender;
            string format = e.NewValue as string;
            element.SetBinding(TextBox.TextProperty,
                new Binding("SelectedDate")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CustomDatePicker), 1),
                    Converter = new DateToFormattedStringConverter
                    {
                        FormatString = format
                    }
                });

        }


        public CustomDatePicker()
        {
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!AllowPastDates)
            {
                DisablePastDates();
            }

        }

        private static void OnAllowPastDatesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CustomDatePicker picker = (CustomDatePicker) sender;
            if (picker.AllowPastDates)
            {
                // Clears the whole collection, including blackout ranges that did not come from
                // DisablePastDates.
                picker.BlackoutDates.Clear();
            }
            else
            {
                picker.DisablePastDates();
            }

        }

        private void DisablePastDates()
        {
             // Queued at Background priority, so it reads SelectedDate as it is when the queued
             // work runs, not when it is called.
             Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (SelectedDate.HasValue)
                    {
                        // A past selection stays selectable while the days around it are blocked.
                        // With today as day 10 and the selection on day 5, the days before day 5
                        // are blocked and then days 6 to 9, leaving day 5 and days from day 10.
                        // With the selection on day 9, today is not later than day 10, so it
                        // returns after blocking the days before day 9.
                        if (SelectedDate < DateTime.Today)
                        {
                            var disabledRange = new CalendarDateRange(DateTime.MinValue, SelectedDate.Value.AddDays(-1));
                            BlackoutDates.Add(disabledRange);

                            if (DateTime.Today <= SelectedDate.Value.AddDays(1))
                                return;
                            var disabledRange2 = new CalendarDateRange(SelectedDate.Value.AddDays(1),
                                DateTime.Today.AddDays(-1));
                            BlackoutDates.Add(disabledRange2);
                        }
                        else
                        {
                            // A selection of today or later, or no selection at all, simply blocks
                            // every day before today.
                            BlackoutDates.AddDatesInPast();
                        }

                    }
                    else
                    {
                        BlackoutDates.AddDatesInPast();
                    }
                }),
                DispatcherPriority.Background);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var textBox = GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            if (textBox != null)
            {
                // Passing true subscribes to handled events as well, so the handler still sees a
                // Return that the text box has already marked handled.
                textBox.AddHandler(KeyDownEvent, new KeyEventHandler(TextBoxKeyDown), true);
            }
        }

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && e.Handled)
            {
                if (SelectedDate != null)
                {
                    // Ordinal match against the current culture's short date text. When it
                    // matches, the Return is marked unhandled so it keeps routing to parent
                    // elements. Text shown in another format does not match, and the key stays
                    // handled.
                    if (String.Compare(SelectedDate.Value.ToShortDateString(), Text, StringComparison.Ordinal) == 0)
                    {
                        e.Handled = false;
                    }
                }
                
            }
        }
    }
}
