/*
 * Templated control, styled under its own type, that holds an arbitrary SuperTooltip object for
 * its template to present.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class HintButton : Control
    {
        /// <summary>
        /// Accepts any object and defaults to null; how it is shown is left to the style.
        /// </summary>
        public static readonly DependencyProperty SuperTooltipProperty;

        public object SuperTooltip
        {
            get { return GetValue(SuperTooltipProperty); }
            set { SetValue(SuperTooltipProperty, value); }
        }

        static HintButton()
        {
            SuperTooltipProperty = DependencyProperty.Register("SuperTooltip", typeof(object), typeof(HintButton),
                new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(HintButton), new FrameworkPropertyMetadata(typeof(HintButton)));
        }
    }
}
