/*
 * An Image subclass that adds two brush-valued dependency properties, stroke and fill, which
 * styles or bindings can set; nothing in the class itself reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Controls
{
    public class NodeExpander : Image
    {
        /// <summary>
        /// Registered without metadata, so each defaults to null and a change triggers no layout or
        /// re-render.
        /// </summary>
        public static readonly DependencyProperty CheckMarkStrokeColorProperty = DependencyProperty.Register("CheckMarkStrokeColor", typeof(SolidColorBrush), typeof(NodeExpander));
        public static readonly DependencyProperty CheckMarkFillColorProperty = DependencyProperty.Register("CheckMarkFillColor", typeof(SolidColorBrush), typeof(NodeExpander));

        public SolidColorBrush CheckMarkStrokeColor
        {
            // The cast yields null until a brush is assigned.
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
