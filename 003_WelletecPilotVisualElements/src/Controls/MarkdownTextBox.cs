/*
 * Read-only rich text box that renders its Text property into its FlowDocument, as Markdown or as
 * plain text depending on IsMarkdown, and renders again whenever either property changes. One
 * static Markdown converter, shared by every instance, builds the document and routes hyperlink
 * clicks to NavigateUrl. The current selection is copied into SelectedText for binding. Ctrl+C
 * copies the selection or falls back to OwnerCopyCommand, and losing focus collapses the
 * selection.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Controls.Markdown;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class MarkdownTextBox : RichTextBox
    {
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty IsMarkdownProperty;

        /// <summary>
        /// Shared by all instances; created once in the static constructor with its hyperlink
        /// command wired to NavigateUrl.
        /// </summary>
        private static readonly Markdown.Markdown Markdown;

        static MarkdownTextBox()
        {
            // Registered as an attached property but also exposed as the Text instance property;
            // any change renders the document again.
            TextProperty = DependencyProperty.RegisterAttached("Text",
                typeof(string), typeof(MarkdownTextBox), new PropertyMetadata(null, OnTextChanged));

            // Defaults to true, so text is parsed as Markdown unless this is turned off; toggling
            // renders the current Text again.
            IsMarkdownProperty = DependencyProperty.Register("IsMarkdown", typeof(bool), typeof(MarkdownTextBox),
                new PropertyMetadata(true, OnIsMarkdownChanged));

            SelectedTextProperty =
                DependencyProperty.Register("SelectedText", typeof(string), typeof(MarkdownTextBox),
                    new PropertyMetadata(null));


            OwnerCopyCommandProperty =
                DependencyProperty.Register("OwnerCopyCommand", typeof(ICommand), typeof(MarkdownTextBox),
                    new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(MarkdownTextBox), new FrameworkPropertyMetadata(typeof(MarkdownTextBox)));

            Markdown = new Markdown.Markdown
            {
                HyperlinkCommand = new DelegateCommand<string>(NavigateUrl),
                NeedToWrapHyperLinks = true
            };
        }

        public static readonly DependencyProperty OwnerCopyCommandProperty;
        public ICommand OwnerCopyCommand
        {
            get { return (ICommand)GetValue(OwnerCopyCommandProperty); }
            set { SetValue(OwnerCopyCommandProperty, value); }
        }

        public static readonly DependencyProperty SelectedTextProperty;
        public string SelectedText
        {
            get { return (string)GetValue(SelectedTextProperty); }
            set { SetValue(SelectedTextProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsMarkdown
        {
            get { return (bool)GetValue(IsMarkdownProperty); }
            set { SetValue(IsMarkdownProperty, value); }
        }

        public MarkdownTextBox()
        {
            // IsDocumentEnabled lets hyperlinks inside the read-only document respond to clicks.
            IsDocumentEnabled = true;
            IsReadOnly = true;
            LostFocus += MarkdownTextBoxLostFocus;
            Document.ContextMenu = null;
            PreviewKeyDown += OnPreviewKeyDown;
            Selection.Changed += OnSelectionChanged;
        }

        /// <summary>
        /// Keeps SelectedText matched to every selection change, so bindings see the plain selected
        /// text.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            SelectedText = Selection.Text;
        }

        /// <summary>
        /// BeginChange and EndChange group the whole document rewrite into one change unit; a null
        /// or non-string value reaches ProcessDocument as null.
        /// </summary>
        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var markdownTextBox = (MarkdownTextBox)obj;
            markdownTextBox.BeginChange();
            markdownTextBox.ProcessDocument(e.NewValue as string);
            markdownTextBox.EndChange();
        }

        private static void OnIsMarkdownChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var markdownTextBox = (MarkdownTextBox)obj;
            markdownTextBox.BeginChange();
            markdownTextBox.ProcessDocument(markdownTextBox.Text);
            markdownTextBox.EndChange();
        }

        /// <summary>
        /// Overridable hook that fills Document from text by handing the document to the shared
        /// converter.
        /// </summary>
        protected virtual void ProcessDocument(string text)
        {
            if (IsMarkdown)
                Markdown.Transform(Document, text);
            else
                Markdown.TransformPlain(Document, text);
        }

        /// <summary>
        /// Collapses the selection to the start of the document when focus leaves.
        /// </summary>
        private void MarkdownTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            Selection.Select(Document.ContentStart, Document.ContentStart);
        }

        /// <summary>
        /// Handles Ctrl+C only when Control is the sole modifier. A non-empty selection goes to the
        /// clipboard through ClipboardHandler and the key is marked handled. With nothing selected,
        /// the key is left unhandled and OwnerCopyCommand, if set, runs with a null parameter.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                var selectedText = new TextRange(Selection.Start, Selection.End).Text;

                if (!string.IsNullOrEmpty(selectedText))
                {
                    ClipboardHandler.SetText(selectedText);
                    keyEventArgs.Handled = true;
                    return;
                }

                OwnerCopyCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Opens a clicked link. Links the converter recognises are started as their converted
        /// path. Anything else is parsed into a Uri and started only for http, https or mailto
        /// schemes. Any exception, from parsing or from starting the process, is swallowed, so a
        /// failing link does not propagate out of the click.
        /// </summary>
        private static void NavigateUrl(string url)
        {
            try
            {
                string realPath;
                if (PilotUriWithParamsToNavigateConverter.TryConvertPilotUri(url, out realPath))
                {
                    Process.Start(realPath);
                    return;
                }

                var uri = new UriBuilder(url).Uri;

                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto)
                    return;

                Process.Start(uri.AbsoluteUri);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
