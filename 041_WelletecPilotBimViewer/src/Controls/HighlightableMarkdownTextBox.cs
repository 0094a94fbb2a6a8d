/*
 * A rich text box that renders markdown from HighlightableText and marks search words in the
 * rendered document. Changes to HighlightableText, IsHighlightingEnabled or SearchWords all call
 * UpdateText. UpdateText rebuilds the document through one Markdown converter that every instance
 * shares, then runs Highligth over the result. Hyperlinks in the rendered text run NavigateUrl,
 * which opens only links that PilotUriWithParamsToNavigateConverter accepts, or http, https and
 * mailto addresses. The box also copies selections as plain text on Ctrl+C and can skip its own
 * mouse wheel handling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Tools;
using Markdown = Welletec.Pilot.VisualElements.Controls.Markdown;
using Welletec.Pilot.VisualElements.Controls.Markdown;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls
{
    public class HighlightableMarkdownTextBox : RichTextBox
    {
        /// <summary>
        /// These fixed brushes are shared by every instance, so every highlight uses the same pair
        /// of colours.
        /// </summary>
        private static readonly Brush DefaultHighlightForeground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        private static readonly Brush DefaultHighlightBackground = new SolidColorBrush(Color.FromRgb(255, 255, 150));

        public static readonly DependencyProperty IsHighlightingEnabledProperty = DependencyProperty.Register(
            nameof(IsHighlightingEnabled), typeof(bool), typeof(HighlightableMarkdownTextBox),
            new PropertyMetadata(false, OnAffectsUpdatePropertyChanged));

        /// <summary>
        /// A change is seen only when a new collection is assigned. Adding words to the same
        /// collection neither rebuilds nor rehighlights the document.
        /// </summary>
        public static readonly DependencyProperty SearchWordsProperty = DependencyProperty.Register(
            nameof(SearchWords), typeof(IEnumerable<string>), typeof(HighlightableMarkdownTextBox),
            new PropertyMetadata(null, OnAffectsUpdatePropertyChanged));

        public static readonly DependencyProperty HighlightableTextProperty = DependencyProperty.Register(
            nameof(HighlightableText), typeof(string), typeof(HighlightableMarkdownTextBox), new PropertyMetadata(OnHighlightableTextChanged));

        /// <summary>
        /// Defaults to true. False switches off this box's own wheel handling in both overrides
        /// below.
        /// </summary>
        public static readonly DependencyProperty HandleMouseWheelProperty =
            DependencyProperty.Register(nameof(HandleMouseWheel), typeof(bool), typeof(HighlightableMarkdownTextBox),
                new PropertyMetadata(true));

        public bool HandleMouseWheel
        {
            get => (bool)GetValue(HandleMouseWheelProperty);
            set => SetValue(HandleMouseWheelProperty, value);
        }

        /// <summary>
        /// Because this field is static, every box shares the converter and its settings, and
        /// hyperlink commands from all boxes end in the static NavigateUrl.
        /// </summary>
        private static readonly Markdown.Markdown Markdown = new Markdown.Markdown
        {
            HyperlinkCommand = new DelegateCommand<string>(NavigateUrl),
            NeedToWrapHyperLinks = true,
            NeedToWrapMarkDown = false
        };

        static HighlightableMarkdownTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightableMarkdownTextBox),
                new FrameworkPropertyMetadata(typeof(HighlightableMarkdownTextBox)));
        }

        public HighlightableMarkdownTextBox()
        {
            // Every construction writes LinkStyle on the shared converter, so the style found by
            // the most recently constructed box applies to all boxes. The value is null when no
            // implicit Hyperlink style is found.
            Markdown.LinkStyle = Application.Current.TryFindResource(typeof(Hyperlink)) as Style;
            PreviewKeyDown += OnPreviewKeyDown;
            Document.Loaded += DocumentOnLoaded;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // When HandleMouseWheel is false, the base handler is skipped, so this box neither
            // scrolls on the wheel nor marks the event handled.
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

        private void DocumentOnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes first, so the styling runs only on this document's first
            // Loaded event.
            Document.Loaded -= DocumentOnLoaded;
            if (Markdown.DocumentStyle != null)
            {
                Document.Style = Markdown.DocumentStyle;
            }
            else
            {
                // Without a document style, the padding is zeroed so the flow document adds no
                // space of its own around the text.
                Document.PagePadding = new Thickness(0, 0, 0, 0);
            }
        }


        public bool IsHighlightingEnabled
        {
            get => (bool)GetValue(IsHighlightingEnabledProperty);
            set => SetValue(IsHighlightingEnabledProperty, value);
        }

        public IEnumerable<string> SearchWords
        {
            get => (IEnumerable<string>)GetValue(SearchWordsProperty);
            set => SetValue(SearchWordsProperty, value);
        }

        public string HighlightableText
        {
            get => (string)GetValue(HighlightableTextProperty);
            set => SetValue(HighlightableTextProperty, value);
        }

        /// <summary>
        /// Any new text rebuilds the whole document and then reapplies the highlights.
        /// </summary>
        private static void OnHighlightableTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightableMarkdownTextBox)d).UpdateText();
        }

        /// <summary>
        /// Highlighting only adds formatting, so the document is rebuilt first: earlier highlights
        /// go when the words change or highlighting is switched off.
        /// </summary>
        private static void OnAffectsUpdatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightableMarkdownTextBox)d).UpdateText();
        }

        private void Highligth()
        {
            // Nothing is highlighted when highlighting is off, when there are no words or the list
            // is empty, or when there is no text. UpdateText has still rebuilt the document, so
            // earlier highlights are already gone.
            if (!IsHighlightingEnabled || SearchWords == null || !SearchWords.Any() || HighlightableText == null)
            {
                return;
            }

            foreach (var searchWord in SearchWords)
            {
                // This is a cheap pre-check on the markdown source, case-insensitive under the
                // invariant culture. A word absent from the source is never searched for in the
                // document.
                if (HighlightableText.IndexOf(searchWord, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    var pointer = Document.ContentStart;
                    while (true)
                    {
                        // The walk moves one context position at a time. A range between two
                        // neighbouring positions holds text only when it spans a text run, so
                        // element edges give empty Text and are skipped.
                        var nextPointer = pointer.GetNextContextPosition(LogicalDirection.Forward);
                        if (nextPointer == null) break;

                        var textRange = new TextRange(pointer, nextPointer);
                        if (!string.IsNullOrEmpty(textRange.Text))
                        {
                            // Only the first match in each run is taken. For example, in a run
                            // reading "pump pump" with the word "pump", only offset 0 is
                            // highlighted.
                            var ind = textRange.Text.IndexOf(searchWord, StringComparison.InvariantCultureIgnoreCase);
                            if (ind >= 0)
                            {
                                // Inside a text run each character is one symbol, so the character
                                // index also serves as a pointer offset. With ind 5 and a
                                // four-letter word, the range runs from offset 5 to offset 9.
                                var startPoint = pointer.GetPositionAtOffset(ind);
                                var endPoint = pointer.GetPositionAtOffset(ind + searchWord.Length);
                                var highlightedRange = new TextRange(startPoint, endPoint);
                                HighlightTextRange(highlightedRange);
                            }
                        }
                        // The walk resumes from the position taken before formatting was applied,
                        // since TextPointer positions stay valid across document edits.
                        pointer = nextPointer;
                    }
                }
            }
        }

        private void HighlightTextRange(TextRange highlightedRange)
        {
            // The properties are set directly on the range. Text elements are split as needed, so
            // only the matched characters change.
            highlightedRange.ApplyPropertyValue(TextElement.BackgroundProperty, DefaultHighlightBackground);
            highlightedRange.ApplyPropertyValue(TextElement.ForegroundProperty, DefaultHighlightForeground);
        }

        /// <summary>
        /// Replaces the document content and highlights the search words in it again.
        /// </summary>
        private void UpdateText()
        {
            // BeginChange and EndChange bracket the rebuild as one change block, and Highligth
            // then works on the completed document.
            BeginChange();
            Markdown.Transform(Document, HighlightableText);
            EndChange();
            Highligth();
        }

        private static void NavigateUrl(string url)
        {
            // Every exception, whether from parsing a bad link or from starting the process, is
            // swallowed, so a failed click does nothing visible.
            try
            {
                // Links that the converter accepts are started with the converted value and bypass
                // the scheme check below.
                if (PilotUriWithParamsToNavigateConverter.TryConvertPilotUri(url, out var navigatedUrl))
                {
                    Process.Start(navigatedUrl);
                }
                else
                {
                    // UriBuilder fills in http when the text has no scheme, so such links pass the
                    // web scheme check.
                    var uri = new UriBuilder(url).Uri;
                    if (IsWebLinkScheme(uri))
                    {
                        Process.Start(uri.AbsoluteUri);
                    }
                }
            }
            catch (Exception ) { }
        }

        private static bool IsWebLinkScheme(Uri uri)
        {
            // Only http, https and mailto links are opened. Any other scheme, such as file, is
            // ignored without error.
            return uri.Scheme == Uri.UriSchemeHttp ||
                   uri.Scheme == Uri.UriSchemeHttps ||
                   uri.Scheme == Uri.UriSchemeMailto;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // The check matches Ctrl alone, so Ctrl+Shift+C and other combinations fall through to
            // the default handling.
            if (keyEventArgs.Key == Key.C &&
                Keyboard.Modifiers == ModifierKeys.Control)
            {
                // The selection is copied as plain text through ClipboardHandler, so formatting
                // and highlights are not copied. Marking the key handled also stops the box's own
                // copy from running.
                ClipboardHandler.SetText(new TextRange(Selection.Start, Selection.End).Text);
                keyEventArgs.Handled = true;
            }
        }

    }
}
