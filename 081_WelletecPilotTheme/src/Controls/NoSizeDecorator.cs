/*
 * A decorator that measures its child against zero space and reports zero desired size, so the
 * child never enlarges its parent's layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    public class NoSizeDecorator : Decorator
    {
        protected override Size MeasureOverride(Size constraint)
        {
            if (Child != null)
                Child.Measure(new Size(0, 0));

            return new Size(0, 0);
        }
    }
}
