/*
 * A read-only RichTextBox that renders HighlightableText as markdown and paints matches of
 * SearchWords. Any change of the text, the search words or IsHighlightingEnabled runs UpdateText,
 * which rebuilds the document through one static Markdown instance shared by all boxes and then
 * highlights it. Hyperlinks in the markdown go to NavigateUrl, Ctrl+C copies the selection as
 * plain text, and mouse-wheel handling is skipped unless HandleMouseWheel is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Controls.Markdown;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class HighlightableMarkdownTextBox : System.Windows.Controls.RichTextBox
    {
        /// <summary>
        /// Fixed highlight colours, black text on a pale yellow background, shared by all
        /// instances.
        /// </summary>
        private static readonly Brush DefaultHighlightForeground = new SolidColorBrush(Color.FromRgb(0, 0, 0));

        private static readonly Brush DefaultHighlightBackground = new SolidColorBrush(Color.FromRgb(255, 255, 150));

        public static readonly DependencyProperty IsHighlightingEnabledProperty =
            DependencyProperty.Register("IsHighlightingEnabled", typeof(bool), typeof(HighlightableMarkdownTextBox),
                new PropertyMetadata(false, OnAffectsUpdatePropertyChanged));

        public static readonly DependencyProperty SearchWordsProperty =
            DependencyProperty.Register("SearchWords", typeof(IEnumerable<string>), typeof(HighlightableMarkdownTextBox),
                                        new PropertyMetadata(null, OnAffectsUpdatePropertyChanged));

        public static readonly DependencyProperty HighlightableTextProperty =
            DependencyProperty.Register("HighlightableText", typeof(string), typeof(HighlightableMarkdownTextBox),
                                        new PropertyMetadata(OnHighlightableTextChanged));

        public static readonly DependencyProperty HandleMouseWheelProperty =
            DependencyProperty.Register("HandleMouseWheel", typeof(bool), typeof(HighlightableMarkdownTextBox),
                new PropertyMetadata(false));

        public bool HandleMouseWheel
        {
            get { return (bool)GetValue(HandleMouseWheelProperty); }
            set { SetValue(HandleMouseWheelProperty, value); }
        }

        /// <summary>
        /// Hyperlink clicks from any instance reach the static NavigateUrl with the link string.
        /// </summary>
        private static readonly Markdown.Markdown Markdown = new Markdown.Markdown { HyperlinkCommand = new DelegateCommand<string>(NavigateUrl), NeedToWrapHyperLinks = true };

        public HighlightableMarkdownTextBox()
        {
            // Lets hyperlinks inside the read-only document respond to clicks.
            IsDocumentEnabled = true;

            IsReadOnly = true;
            PreviewKeyDown += OnPreviewKeyDown;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // This applies to both the tunnelling and the bubbling wheel events.
            if (HandleMouseWheel)
            {
                base.OnMouseWheel(e);
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            if (HandleMouseWheel)
            {
                base.OnPreviewMouseWheel(e);
            }
        }

        public bool IsHighlightingEnabled
        {
            get { return (bool)GetValue(IsHighlightingEnabledProperty); }
            set { SetValue(IsHighlightingEnabledProperty, value); }
        }

        public IEnumerable<string> SearchWords
        {
            get { return (IEnumerable<string>)GetValue(SearchWordsProperty); }
            set { SetValue(SearchWordsProperty, value); }
        }

        public string HighlightableText
        {
            get { return (string)GetValue(HighlightableTextProperty); }
            set { SetValue(HighlightableTextProperty, value); }
        }

        /// <summary>
        /// Text and highlight changes rebuild the document, which clears earlier highlights; the
        /// rebuilt text is highlighted again.
        /// </summary>
        private static void OnHighlightableTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightableMarkdownTextBox)d).UpdateText();
        }

        /// <summary>
        /// Shared by IsHighlightingEnabled and SearchWords. Turning highlighting off also rebuilds
        /// the document, and because Highligth then returns early, no highlights remain.
        /// </summary>
        private static void OnAffectsUpdatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightableMarkdownTextBox)d).UpdateText();
        }

        private void Highligth()
        {
            // Nothing is highlighted when highlighting is disabled, when there are no words or
            // when there is no text.
            if (!IsHighlightingEnabled || SearchWords == null || !SearchWords.Any() || HighlightableText == null)
            {
                return;
            }

            foreach (var searchWord in SearchWords)
            {
                // A case-insensitive pre-check against the raw markdown source, so words absent
                // from it skip the document walk.
                if (HighlightableText.IndexOf(searchWord, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    var navigator = Document.ContentStart;
                    while (true)
                    {
                        // Each step covers the content between two adjacent context positions,
                        // which is at most one text run; a word split across formatting is not
                        // found.
                        TextPointer nextPointer = navigator.GetNextContextPosition(LogicalDirection.Forward);
                        if (nextPointer == null)
                        {
                            break;
                        }

                        var textRange = new TextRange(navigator, nextPointer);

                        if (!string.IsNullOrEmpty(textRange.Text))
                        {
                            // IndexOf returns only the first occurrence inside this span, using
                            // the same case-insensitive comparison.
                            var foundIndex = textRange.Text.IndexOf(searchWord, StringComparison.InvariantCultureIgnoreCase);
                            if (foundIndex >= 0)
                            {
                                // Inside a text run each character is one symbol, so the character
                                // index is also the pointer offset; for "a cat" and "cat",
                                // foundIndex 2 gives the range from offset 2 to 5.
                                TextPointer start = navigator.GetPositionAtOffset(foundIndex);
                                TextPointer end = navigator.GetPositionAtOffset(foundIndex + searchWord.Length);
                                var highlightedRange = new TextRange(start, end);
                                HighlightTextRange(highlightedRange);
                            }
                        }

                        navigator = nextPointer;
                    }
                }
            }
        }

        private void HighlightTextRange(TextRange highlightedRange)
        {
            highlightedRange.ApplyPropertyValue(TextElement.BackgroundProperty, DefaultHighlightBackground);
            highlightedRange.ApplyPropertyValue(TextElement.ForegroundProperty, DefaultHighlightForeground);
        }

        private void UpdateText()
        {
            // BeginChange and EndChange group the whole transform into one change block, and
            // highlighting runs afterwards on the finished document.
            BeginChange();

            Markdown.Transform(Document, HighlightableText);

            EndChange();
            Highligth();
        }

        private static void NavigateUrl(string url)
        {
            // Any exception from parsing the link or starting the process is swallowed, so a bad
            // link does nothing.
            try
            {
                string uri;
                // Links the converter accepts are opened in their converted form, and nothing else
                // is tried for them.
                if (PilotUriWithParamsToNavigateConverter.TryConvertPilotUri(url, out uri))
                {
                    Process.Start(uri);
                    return;
                }

                var target = new UriBuilder(url).Uri;
                // Only http, https and mailto targets are launched; any other scheme is ignored.
                if (target.Scheme == Uri.UriSchemeHttp ||
                    target.Scheme == Uri.UriSchemeHttps ||
                    target.Scheme == Uri.UriSchemeMailto)
                {
                    Process.Start(target.AbsoluteUri);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // Requires exactly Control; with Shift or Alt also held, the default key handling
            // runs.
            if (keyEventArgs.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Marking the key handled keeps the box's own copy command from also running.
                Clipboard.SetText(new TextRange(Selection.Start, Selection.End).Text);
                keyEventArgs.Handled = true;
            }
        }
    }
}
