/*
 * Builds a FlowDocument from message text. Transform reads the text line by line: fenced code,
 * headings, list items and quotes become their own blocks, and the remaining lines are gathered
 * into paragraphs. Every piece of text goes through AddInlines for the inline marks, and every
 * unmarked stretch then goes through AddLinks for links. TransformPlain skips markdown and only
 * splits lines and finds links. HasMarkdown tells whether a text holds any mark these methods
 * recognise. The link settings are read while links are made, so they must be set before a
 * transform.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls.Markdown
{
    /// <summary>
    /// Fills a FlowDocument from message text: markdown (headings, lists, quotes, code blocks; bold,
    /// italic, strike-through, inline code, links) or plain text. Links run HyperlinkCommand with the
    /// address; with NeedToWrapHyperLinks bare addresses in the text become links too.
    /// </summary>
    public class Markdown
    {
        private static readonly Regex LinkRegex = new Regex(
            @"\[(?<text>[^\]\n]+)\]\((?<url>[^)\s]+)\)|(?<bare>\b(?:(?:https?|ftp|file|mailto|piloturi)://|www\.)[^\s<>""]+[^\s<>"".,;:!?)\]])",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Order matters: inline code is tried first so marks inside backticks stay literal, and **
        /// comes before * so bold is not read as two italics. Underscore italics need word
        /// boundaries, so snake_case_names stay as typed.
        /// </summary>
        private static readonly Regex InlineRegex = new Regex(
            @"`(?<code>[^`\n]+)`|\*\*(?<bold>[^*\n]+)\*\*|__(?<bold>[^_\n]+)__|~~(?<strike>[^~\n]+)~~|\*(?<italic>[^*\s][^*\n]*)\*|\b_(?<italic>[^_\s][^_\n]*)_\b",
            RegexOptions.Compiled);

        /// <summary>
        /// The same inline marks and named links as above, plus (with Multiline) any line beginning
        /// with a list marker, a number and dot, a quote, heading hashes or a code fence; one match
        /// makes HasMarkdown true.
        /// </summary>
        private static readonly Regex MarkdownRegex = new Regex(
            @"`[^`\n]+`|\*\*[^*\n]+\*\*|__[^_\n]+__|~~[^~\n]+~~|\*[^*\s][^*\n]*\*|\b_[^_\s][^_\n]*_\b|\[[^\]\n]+\]\([^)\s]+\)|^\s*(?:[-*+]\s|\d+\.\s|>|#{1,6}\s|```)",
            RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// The hashes must be followed by whitespace: "## Title" is a level 2 heading, while "#tag"
        /// stays text.
        /// </summary>
        private static readonly Regex HeadingRegex = new Regex(@"^(?<level>#{1,6})\s+(?<text>.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Bullet items use -, * or +, and numbered items use digits and a dot; leading spaces are
        /// accepted, but indentation does not nest lists.
        /// </summary>
        private static readonly Regex ListItemRegex = new Regex(@"^\s*(?:(?<bullet>[-*+])|(?<number>\d+)\.)\s+(?<text>.*)$", RegexOptions.Compiled);

        public ICommand HyperlinkCommand { get; set; }

        public bool NeedToWrapHyperLinks { get; set; }

        /// <summary>
        /// Set by the BIM viewer's box (false); nothing here reads it.
        /// </summary>
        public bool NeedToWrapMarkDown { get; set; }

        /// <summary>
        /// The style given to each link made; null leaves the default.
        /// </summary>
        public Style LinkStyle { get; set; }

        /// <summary>
        /// A style the hosting box gives its document, if set.
        /// </summary>
        public Style DocumentStyle { get; set; }

        public static bool HasMarkdown(string text)
        {
            return !string.IsNullOrEmpty(text) && MarkdownRegex.IsMatch(text);
        }

        public void Transform(FlowDocument document, string text)
        {
            // Existing blocks are always cleared, so null or empty text leaves an empty document.
            document.Blocks.Clear();
            if (string.IsNullOrEmpty(text))
                return;

            // Windows line endings are normalised so that both kinds split into the same lines.
            var lines = text.Replace("\r\n", "\n").Split('\n');
            // paragraph and list are the blocks still open for following lines to join; a blank
            // line or any other kind of block closes them.
            Paragraph paragraph = null;
            List list = null;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // A fence opens a code block that takes every following line verbatim, without
                // inline marks, up to the closing fence or the end of the text.
                if (line.TrimStart().StartsWith("```"))
                {
                    var code = new Paragraph { FontFamily = new FontFamily("Consolas"), Background = Brushes.WhiteSmoke };
                    for (i++; i < lines.Length && !lines[i].TrimStart().StartsWith("```"); i++)
                    {
                        if (code.Inlines.Count > 0)
                            code.Inlines.Add(new LineBreak());
                        code.Inlines.Add(new Run(lines[i]));
                    }
                    document.Blocks.Add(code);
                    paragraph = null;
                    list = null;
                    // The inner loop stops with i on the closing fence and continue steps past it,
                    // so the fence line itself is never shown.
                    continue;
                }

                if (line.Trim().Length == 0)
                {
                    paragraph = null;
                    list = null;
                    continue;
                }

                var heading = HeadingRegex.Match(line);
                if (heading.Success)
                {
                    // Size grows as the level drops: level 1 gives 1.6 times the document size and
                    // level 6 gives 1.1; with 12 pt text, "## A" gets 12 × 1.5 = 18.
                    var headingParagraph = new Paragraph { FontWeight = FontWeights.Bold, FontSize = document.FontSize * (1 + (7 - heading.Groups["level"].Length) * 0.1) };
                    AddInlines(headingParagraph.Inlines, heading.Groups["text"].Value);
                    document.Blocks.Add(headingParagraph);
                    paragraph = null;
                    list = null;
                    continue;
                }

                var listItem = ListItemRegex.Match(line);
                if (listItem.Success)
                {
                    var marker = listItem.Groups["bullet"].Success ? TextMarkerStyle.Disc : TextMarkerStyle.Decimal;
                    // Consecutive items of one kind share a list, and switching between bullets
                    // and numbers starts a new one. The typed numbers are not kept, since Decimal
                    // numbers the items from 1.
                    if (list == null || list.MarkerStyle != marker)
                    {
                        list = new List { MarkerStyle = marker };
                        document.Blocks.Add(list);
                    }
                    var itemParagraph = new Paragraph();
                    AddInlines(itemParagraph.Inlines, listItem.Groups["text"].Value);
                    list.ListItems.Add(new ListItem(itemParagraph));
                    // The list stays open for the next item, but the paragraph is closed so that
                    // text after the list starts a new one.
                    paragraph = null;
                    continue;
                }

                // Any line that is not a list item ends the list.
                list = null;
                // Only a '>' in the first column makes a quote, and each quote line becomes its
                // own paragraph.
                if (line.StartsWith(">"))
                {
                    var quote = new Paragraph { Margin = new Thickness(8, 0, 0, 0), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(2, 0, 0, 0), Padding = new Thickness(6, 0, 0, 0) };
                    AddInlines(quote.Inlines, line.Substring(1).TrimStart());
                    document.Blocks.Add(quote);
                    paragraph = null;
                    continue;
                }

                if (paragraph == null)
                {
                    paragraph = new Paragraph();
                    document.Blocks.Add(paragraph);
                }
                else
                {
                    // Consecutive text lines stay in one paragraph, separated by line breaks.
                    paragraph.Inlines.Add(new LineBreak());
                }
                AddInlines(paragraph.Inlines, line);
            }
        }

        public void TransformPlain(FlowDocument document, string text)
        {
            document.Blocks.Clear();
            var paragraph = new Paragraph();
            // Null is treated as empty and gives one empty paragraph.
            var lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    paragraph.Inlines.Add(new LineBreak());
                // false: [text](url) stays as typed, and bare addresses become links only when
                // NeedToWrapHyperLinks is set.
                AddLinks(paragraph.Inlines, lines[i], false);
            }
            document.Blocks.Add(paragraph);
        }

        private void AddInlines(InlineCollection inlines, string text)
        {
            var position = 0;
            foreach (Match match in InlineRegex.Matches(text))
            {
                // The text before each mark goes to AddLinks so links are found in unmarked text
                // too; position then moves past the mark.
                AddLinks(inlines, text.Substring(position, match.Index - position), true);
                position = match.Index + match.Length;

                // Exactly one named group succeeds per match, so italic is the remaining case.
                if (match.Groups["code"].Success)
                    inlines.Add(new Run(match.Groups["code"].Value) { FontFamily = new FontFamily("Consolas"), Background = Brushes.WhiteSmoke });
                else if (match.Groups["bold"].Success)
                    inlines.Add(Fill(new Bold(), match.Groups["bold"].Value));
                else if (match.Groups["strike"].Success)
                {
                    var span = Fill(new Span(), match.Groups["strike"].Value);
                    span.TextDecorations = TextDecorations.Strikethrough;
                    inlines.Add(span);
                }
                else
                    inlines.Add(Fill(new Italic(), match.Groups["italic"].Value));
            }
            // The text after the last mark, or the whole text when there is no mark.
            AddLinks(inlines, text.Substring(position), true);
        }

        private T Fill<T>(T span, string text) where T : Span
        {
            // Marked text gets links as well, so **[a](b)** becomes a bold link.
            AddLinks(span.Inlines, text, true);
            return span;
        }

        private void AddLinks(InlineCollection inlines, string text, bool isMarkdown)
        {
            var position = 0;
            foreach (Match match in LinkRegex.Matches(text))
            {
                var isNamedLink = match.Groups["url"].Success;
                // Named links count only in markdown text, and bare addresses only when
                // NeedToWrapHyperLinks is set. A skipped match leaves position unchanged, so its
                // text goes out as part of the next plain run.
                if ((isNamedLink && !isMarkdown) || (!isNamedLink && !NeedToWrapHyperLinks))
                    continue;

                if (match.Index > position)
                    inlines.Add(new Run(text.Substring(position, match.Index - position)));
                position = match.Index + match.Length;

                // A named link shows its text and passes its url; a bare address is both caption
                // and parameter. The command receives the address as CommandParameter, and the
                // tooltip shows it.
                var url = isNamedLink ? match.Groups["url"].Value : match.Groups["bare"].Value;
                var caption = isNamedLink ? match.Groups["text"].Value : url;
                var hyperlink = new Hyperlink(new Run(caption)) { Command = HyperlinkCommand, CommandParameter = url, ToolTip = url };
                if (LinkStyle != null)
                    hyperlink.Style = LinkStyle;
                inlines.Add(hyperlink);
            }

            // The remaining text after the last link, if there is any.
            if (position < text.Length)
                inlines.Add(new Run(text.Substring(position)));
        }
    }
}
