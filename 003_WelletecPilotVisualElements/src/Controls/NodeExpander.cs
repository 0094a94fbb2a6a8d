/*
 * An Image that carries two solid-colour brushes, a stroke and a fill for a check mark, as
 * dependency properties so styles and bindings can set them; this class does no drawing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class NodeExpander : Image
    {
        /// <summary>
        /// Both are registered without metadata, so they default to null until set.
        /// </summary>
        public static readonly DependencyProperty CheckMarkStrokeColorProperty =
             DependencyProperty.Register("CheckMarkStrokeColor", typeof(SolidColorBrush), typeof(NodeExpander));

        public static readonly DependencyProperty CheckMarkFillColorProperty =
           DependencyProperty.Register("CheckMarkFillColor", typeof(SolidColorBrush), typeof(NodeExpander));

        public SolidColorBrush CheckMarkStrokeColor
        {
            get { return (SolidColorBrush)GetValue(CheckMarkStrokeColorProperty); }
            set { SetValue(CheckMarkStrokeColorProperty, value); }
        }
        public SolidColorBrush CheckMarkFillColor
        {
            get { return (SolidColorBrush)GetValue(CheckMarkFillColorProperty); }
            set { SetValue(CheckMarkFillColorProperty, value); }
        }
    }
}
