/*
 * A markdown text box that runs the base document processing first and then calls SubstituteGlyphs
 * on the resulting Document.
 */
using Welletec.Pilot.VisualElements.Controls;
using Emoji.Wpf;

namespace Welletec.Pilot.Client.Chats
{
    public class MarkdownEmojiTextBox : MarkdownTextBox
    {
        protected override void ProcessDocument(string text)
        {
            base.ProcessDocument(text);
            Document.SubstituteGlyphs();
        }
    }
}
