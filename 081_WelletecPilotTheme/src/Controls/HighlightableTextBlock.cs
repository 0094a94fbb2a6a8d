/*
 * Shows a string in which the first match of each search word, at or after a start index, is
 * painted with a highlight brush; the result is built as a sequence of Runs. A change to the text,
 * the words, the enable flag or the start index queues one deferred rebuild at DataBind priority,
 * so several changes in a row cause a single Update. Update looks up each word once, ignoring
 * case, and collects the hits as IndexRange objects. It merges overlapping ranges and hands them
 * to Highligth, which splits the text into plain and highlighted runs. The text of the first
 * highlighted run is published as the automation ItemStatus, and plain text clears that status.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// A span of character positions that includes From and excludes To, which is how Length and
    /// the Substring calls use it.
    /// </summary>
    public class IndexRange
    {
        public int From { get; set; }
        public int To { get; set; }

        public int Length
        {
            get { return To - From; }
        }

        public IndexRange(int from, int to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Sorts the list in place by From and merges spans that overlap or touch. A merged span is
        /// the earlier input object with its To widened, so the inputs are changed. Example:
        /// (5,8),(0,3),(2,6) sorts to (0,3),(2,6),(5,8); because 2&lt;=3 the first widens to (0,6),
        /// then because 5&lt;=6 it widens to (0,8). A null list or a list of one comes back as the
        /// same list.
        /// </summary>
        public static List<IndexRange> UnionIntersectedRanges(List<IndexRange> ranges)
        {
            if (ranges == null || ranges.Count <= 1)
                return ranges;

            ranges.Sort((a, b) => a.From.CompareTo(b.From));

            var result = new List<IndexRange>(ranges.Count) { ranges[0] };

            for (var i = 1; i < ranges.Count; i++)
            {
                var last = result[result.Count - 1];
                var current = ranges[i];

                if (current.From <= last.To)
                {
                    last.To = System.Math.Max(last.To, current.To);
                }
                else
                {
                    result.Add(current);
                }
            }

            return result;
        }
    }

    public class HighlightableTextBlock : AutomationSteadyTextBlock
    {
        /// <summary>
        /// These frozen brushes are the metadata defaults shared by every instance; freezing makes
        /// them read-only, so no instance can change another's default.
        /// </summary>
        private static readonly Brush DefaultHighlightForeground = CreateFrozenBrush(Color.FromRgb(0, 0, 0));
        private static readonly Brush DefaultHighlightBackground = CreateFrozenBrush(Color.FromRgb(255, 255, 150));

        public static readonly DependencyProperty IsHighlightingEnabledProperty =
            DependencyProperty.Register(
                nameof(IsHighlightingEnabled),
                typeof(bool),
                typeof(HighlightableTextBlock),
                new PropertyMetadata(false, OnAffectsUpdatePropertyChanged));

        public static readonly DependencyProperty SearchWordsProperty =
            DependencyProperty.Register(
                nameof(SearchWords),
                typeof(IEnumerable<string>),
                typeof(HighlightableTextBlock),
                new PropertyMetadata(null, OnAffectsUpdatePropertyChanged));

        /// <summary>
        /// This metadata passes only a callback, so the default text is null.
        /// </summary>
        public static readonly DependencyProperty HighlightableTextProperty =
            DependencyProperty.Register(
                nameof(HighlightableText),
                typeof(string),
                typeof(HighlightableTextBlock),
                new PropertyMetadata(OnAffectsUpdatePropertyChanged));

        /// <summary>
        /// The brush properties have no change callback. Changing only a brush does not repaint the
        /// existing highlight runs until a property that triggers an update changes.
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty =
            DependencyProperty.Register(
                nameof(HighlightBackground),
                typeof(Brush),
                typeof(HighlightableTextBlock),
                new PropertyMetadata(DefaultHighlightBackground));

        public static readonly DependencyProperty HighlightForegroundProperty =
            DependencyProperty.Register(
                nameof(HighlightForeground),
                typeof(Brush),
                typeof(HighlightableTextBlock),
                new PropertyMetadata(DefaultHighlightForeground));

        /// <summary>
        /// The word search starts at this character index; a value past the text length skips every
        /// word.
        /// </summary>
        public static readonly DependencyProperty HighlightFromIndexProperty =
            DependencyProperty.Register(
                nameof(HighlightFromIndex), typeof(int),
                typeof(HighlightableTextBlock), new PropertyMetadata(0, OnAffectsUpdatePropertyChanged));

        public int HighlightFromIndex
        {
            get { return (int) GetValue(HighlightFromIndexProperty); }
            set { SetValue(HighlightFromIndexProperty, value); }
        }

        public Brush HighlightBackground
        {
            get { return (Brush) GetValue(HighlightBackgroundProperty); }
            set { SetValue(HighlightBackgroundProperty, value); }
        }

        public Brush HighlightForeground
        {
            get { return (Brush) GetValue(HighlightForegroundProperty); }
            set { SetValue(HighlightForegroundProperty, value); }
        }

        public bool IsHighlightingEnabled
        {
            get { return (bool) GetValue(IsHighlightingEnabledProperty); }
            set { SetValue(IsHighlightingEnabledProperty, value); }
        }

        /// <summary>
        /// True while a rebuild is queued but has not yet run; ScheduleUpdate checks it so that it
        /// does not queue a second one.
        /// </summary>
        private bool _updatePending;

        public IEnumerable<string> SearchWords
        {
            get { return (IEnumerable<string>) GetValue(SearchWordsProperty); }
            set { SetValue(SearchWordsProperty, value); }
        }

        public string HighlightableText
        {
            get { return (string) GetValue(HighlightableTextProperty); }
            set { SetValue(HighlightableTextProperty, value); }
        }

        private static void OnAffectsUpdatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightableTextBlock) d).ScheduleUpdate();
        }

        private void ScheduleUpdate()
        {
            if (_updatePending)
                return;

            _updatePending = true;

            Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind,
                new System.Action(() =>
            {
                // The flag is cleared before Update runs, so any property change during or after
                // the rebuild queues a new one.
                _updatePending = false;
                Update();
            }));
        }

        private void Update()
        {
            var textValue = HighlightableText;
            var words = SearchWords;

            // Disabled highlighting, empty text or a null word list all fall back to plain text,
            // and a null text is passed on as it is.
            if (!IsHighlightingEnabled || string.IsNullOrEmpty(textValue) || words == null)
            {
                SetPlainText(textValue);
                return;
            }

            List<IndexRange> ranges = null;
            var searchFrom = HighlightFromIndex;

            foreach (var word in words)
            {
                // Empty words are skipped because IndexOf would match them at searchFrom. A start
                // past the end is skipped because IndexOf would throw.
                if (string.IsNullOrEmpty(word) || searchFrom > textValue.Length)
                    continue;

                // Only the first occurrence at or after searchFrom counts. Example: for text
                // "abcab", words "ab" and "bc" and a start of 0, the ranges are (0,2) and (1,3),
                // which merge to (0,3).
                var i = textValue.IndexOf(word, searchFrom, System.StringComparison.OrdinalIgnoreCase);
                if (i == -1) continue;

                if (ranges == null)
                    ranges = new List<IndexRange>();

                ranges.Add(new IndexRange(i, i + word.Length));
            }

            // ranges stays null when no word matched, and then the plain text is shown.
            if (ranges == null)
            {
                SetPlainText(textValue);
                return;
            }

            Highligth(this, textValue, IndexRange.UnionIntersectedRanges(ranges));
        }

        private void SetPlainText(string text)
        {
            // Nothing is done when both the old and the new text are empty.
            if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(Text))
                return;

            // Text reads the runs joined, so after a highlight pass it equals the same text while
            // the highlighted runs are still shown; they are cleared before the text is assigned.
            Inlines.Clear();
            Text = text;

            // Plain text has no highlight, so the automation status is emptied.
            SetValue(AutomationProperties.ItemStatusProperty, string.Empty);
        }

        /// <summary>
        /// Static, and the target block is passed in. It expects ranges sorted by From and not
        /// overlapping, as UnionIntersectedRanges returns them, because each plain gap is measured
        /// from the end of the previous range.
        /// </summary>
        public static void Highligth(
            HighlightableTextBlock textBlock,
            string text,
            IReadOnlyList<IndexRange> highlightedRanges)
        {
            // With nothing to highlight the raw text is assigned directly, and ItemStatus keeps
            // whatever value it had.
            if (string.IsNullOrEmpty(text) || highlightedRanges == null || highlightedRanges.Count == 0)
            {
                textBlock.Text = text;
                return;
            }

            // The capacity allows one plain run before each range, the range runs themselves, and
            // one trailing plain run.
            var inlines = new List<Inline>(highlightedRanges.Count * 2 + 1);
            Run currentHighlightedInline = null;

            var highlightBackground = textBlock.HighlightBackground;
            var highlightForeground = textBlock.HighlightForeground;

            var currentPosition = 0;

            for (var index = 0; index < highlightedRanges.Count; index++)
            {
                var range = highlightedRanges[index];
                // Example: text "hello world" with ranges (0,5) and (6,11) gives no gap before the
                // first range, a highlighted "hello", a plain " " from 5, and a highlighted
                // "world"; currentPosition then equals the length 11, so no tail is added.
                var notMatchedLength = range.From - currentPosition;

                if (notMatchedLength != 0)
                {
                    inlines.Add(new Run(text.Substring(currentPosition, notMatchedLength)));
                }

                var highlightedInline = new Run(text.Substring(range.From, range.Length))
                {
                    Background = highlightBackground
                };

                // A null foreground leaves the run inheriting the block's foreground, while the
                // background is assigned even when it is null.
                if (highlightForeground != null)
                    highlightedInline.Foreground = highlightForeground;

                inlines.Add(highlightedInline);

                // Keeps the first highlighted run, whose text becomes the ItemStatus below.
                if (currentHighlightedInline == null)
                    currentHighlightedInline = highlightedInline;

                currentPosition = range.To;
            }

            if (currentPosition < text.Length)
            {
                inlines.Add(new Run(text.Substring(currentPosition)));
            }

            // The old runs are replaced in one step, only after all the new runs are built.
            textBlock.Inlines.Clear();
            textBlock.Inlines.AddRange(inlines);

            textBlock.SetValue(
                AutomationProperties.ItemStatusProperty,
                currentHighlightedInline != null ? currentHighlightedInline.Text : string.Empty);
        }

        private static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
