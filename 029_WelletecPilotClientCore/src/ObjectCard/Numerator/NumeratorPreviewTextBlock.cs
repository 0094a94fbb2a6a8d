/*
 * Plain text block type that the edit toggle button looks up by type to read preview text.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    internal class NumeratorPreviewTextBlock: TextBlock { }
}
