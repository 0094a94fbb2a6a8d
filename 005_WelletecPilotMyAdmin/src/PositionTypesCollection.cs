/*
 * Markup extension supplying XAML with a new array of the three position types: Canceled, Common,
 * Boss.
 */
using System;
using System.Windows.Markup;

namespace Welletec.Pilot.MyAdmin
{
    public class PositionTypesCollection : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new[] { PositionType.Canceled, PositionType.Common, PositionType.Boss };
        }
    }
}
