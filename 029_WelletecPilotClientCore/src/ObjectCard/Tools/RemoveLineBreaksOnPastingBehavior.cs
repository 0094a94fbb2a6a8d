/*
 * Replaces line breaks in pasted text with spaces for single-line text boxes. It intercepts the
 * paste and swaps in a new data object that holds the edited text. Boxes with AcceptsReturn set
 * are left alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class RemoveLineBreaksOnPastingBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            DataObject.AddPastingHandler(AssociatedObject, OnPaste);
        }

        protected override void OnDetaching()
        {
            DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
        }

        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (textBox.AcceptsReturn)
                return;

            // Prefers Unicode text and falls back to plain Text. The replacement data object
            // carries only that one format.
            var dataFormat = e.DataObject.GetDataPresent(ToDataFormats(TextDataFormat.UnicodeText), false)
                ? TextDataFormat.UnicodeText
                : TextDataFormat.Text;
            var dataFormats = ToDataFormats(dataFormat);
            // Only the Environment.NewLine sequence is replaced, so on Windows "a\r\nb" becomes "a
            // b", but a lone "\n" is kept.
            var inputText = ((string)e.DataObject.GetData(dataFormats)).Replace(Environment.NewLine, " ");
            var data = new DataObject();
            data.SetData(dataFormats, inputText);
            e.DataObject = data;
        }

        /// <summary>
        /// Maps a TextDataFormat to its DataFormats name; unlisted values fall back to UnicodeText.
        /// </summary>
        private static string ToDataFormats(TextDataFormat format)
        {
            switch (format)
            {
                case TextDataFormat.Text:
                    return DataFormats.Text;
                case TextDataFormat.UnicodeText:
                    return DataFormats.UnicodeText;
                case TextDataFormat.Rtf:
                    return DataFormats.Rtf;
                case TextDataFormat.Html:
                    return DataFormats.Html;
                case TextDataFormat.CommaSeparatedValue:
                    return DataFormats.CommaSeparatedValue;
                default:
                    return DataFormats.UnicodeText;
            }
        }
    }

}
