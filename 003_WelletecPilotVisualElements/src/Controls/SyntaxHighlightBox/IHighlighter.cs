/*
 * Highlights formatted text, passing an integer code from block to next block.
 */
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls.SyntaxHighlightBox
{
    public interface IHighlighter
    {
        int Highlight(FormattedText text, int previousBlockCode);
    }
}
