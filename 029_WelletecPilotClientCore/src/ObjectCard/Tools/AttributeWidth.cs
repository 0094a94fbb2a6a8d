/*
 * Holds a margin and a width as a pair; both are set only in the constructor and are read-only
 * outside it.
 */
using System.Windows;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class AttributeWidth
    {
        public AttributeWidth(Thickness margin, double width)
        {
            Margin = margin;
            Width = width;
        }

        public Thickness Margin { get; private set; }
        public double Width { get; private set; }
    }
}
