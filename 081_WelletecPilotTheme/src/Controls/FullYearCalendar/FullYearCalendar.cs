/*
 * Draws a whole year as a four-by-three grid of month tables inside a scroll viewer. The entire
 * content is rebuilt whenever Year, DateHighlightProvider or SelectedDate changes, since all three
 * share one change callback. A click on a day writes its date to SelectedDate, which flows back
 * through the two-way binding and triggers a rebuild that moves the selection frame. Highlights
 * are fetched per day from the provider, asynchronously, and painted when they arrive.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Controls.FullYearCalendar
{
    /// <summary>
    /// The twelve months of a year, the days the highlight provider names highlighted. A click on a
    /// day selects it.
    /// </summary>
    public class FullYearCalendar : UserControl
    {
        public static readonly DependencyProperty YearProperty =
            DependencyProperty.Register(
                "Year",
                typeof(DateTime),
                typeof(FullYearCalendar), new FrameworkPropertyMetadata(DateTime.Today, OnCalendarChanged));

        public static readonly DependencyProperty DateHighlightProviderProperty =
            DependencyProperty.Register(
                "DateHighlightProvider",
                typeof(IDateHighlightProvider),
                typeof(FullYearCalendar), new FrameworkPropertyMetadata(null, OnCalendarChanged));

        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register(
                "SelectedDate",
                typeof(DateTime?),
                typeof(FullYearCalendar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCalendarChanged));

        public FullYearCalendar()
        {
            // Builds once with the default values; later property changes rebuild through
            // OnCalendarChanged.
            Build();
        }

        public DateTime Year
        {
            get { return (DateTime)GetValue(YearProperty); }
            set { SetValue(YearProperty, value); }
        }

        public IDateHighlightProvider DateHighlightProvider
        {
            get { return (IDateHighlightProvider)GetValue(DateHighlightProviderProperty); }
            set { SetValue(DateHighlightProviderProperty, value); }
        }

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        private static void OnCalendarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FullYearCalendar)d).Build();
        }

        private void Build()
        {
            var year = Year.Year;
            var months = new UniformGrid { Columns = 4, Rows = 3 };
            for (var month = 1; month <= 12; month++)
                months.Children.Add(BuildMonth(year, month));

            Content = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = months
            };
        }

        private FrameworkElement BuildMonth(int year, int month)
        {
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            var panel = new StackPanel { Margin = new Thickness(6) };
            panel.Children.Add(new TextBlock
            {
                Text = format.GetMonthName(month),
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center
            });

            var days = new UniformGrid { Columns = 7 };
            var firstDayOfWeek = (int)format.FirstDayOfWeek;
            for (var i = 0; i < 7; i++)
                days.Children.Add(new TextBlock
                {
                    Text = format.GetShortestDayName((DayOfWeek)((firstDayOfWeek + i) % 7)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Opacity = 0.6
                });

            var first = new DateTime(year, month, 1);
            // Number of blank cells before day 1, and adding 7 keeps it non-negative. For example,
            // a month starting on Sunday (0) with Monday (1) first gives (0 - 1 + 7) % 7 = 6
            // blanks.
            var offset = ((int)first.DayOfWeek - firstDayOfWeek + 7) % 7;
            for (var i = 0; i < offset; i++)
                days.Children.Add(new Border());

            // Walks day by day until the month changes, so month lengths and leap years come from
            // DateTime itself.
            for (var date = first; date.Month == month; date = date.AddDays(1))
                days.Children.Add(BuildDay(date));

            panel.Children.Add(days);
            return panel;
        }

        private FrameworkElement BuildDay(DateTime date)
        {
            var text = new TextBlock
            {
                Text = date.Day.ToString(CultureInfo.CurrentCulture),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(2)
            };
            var cell = new Border
            {
                Child = text,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(1),
                BorderBrush = date == SelectedDate?.Date ? SystemColors.HighlightBrush : Brushes.Transparent
            };
            cell.MouseLeftButtonUp += (s, e) => SelectedDate = date;
            // Started without awaiting, so the cell is returned at once and coloured later, if at
            // all.
            HighlightAsync(cell, text, date);
            return cell;
        }

        private async void HighlightAsync(Border cell, TextBlock text, DateTime date)
        {
            var provider = DateHighlightProvider;
            if (provider == null)
                return;

            var highlighted = await provider.IsHighlightedAsync(date);
            // A newer provider has rebuilt the months meanwhile.
            if (!highlighted || provider != DateHighlightProvider)
                return;

            cell.Background = SystemColors.HighlightBrush;
            text.Foreground = SystemColors.HighlightTextBrush;
        }
    }
}
