// Stand-in for Emoji.Wpf's FlowDocument extension SubstituteGlyphs, which replaces the emoji of a
// document's text with colour emoji images drawn from its bundled emoji font. That renderer is not
// here: the document keeps its text, and the emoji show as the system font draws them.
using System.Windows.Documents;

namespace Emoji.Wpf
{
    public static class FlowDocumentExtensions
    {
        public static void SubstituteGlyphs(this FlowDocument document)
        {
        }
    }
}
