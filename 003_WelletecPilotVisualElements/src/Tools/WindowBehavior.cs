/*
 * Attached properties that push a design size or a design width onto a Window: each change writes
 * the value into Width, and Height for the size, once, without following later resizing. Because
 * the callbacks fire only on a change, setting a value equal to the current one, such as the
 * default width of 0, does nothing.
 */
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class WindowBehavior
    {
        public static readonly DependencyProperty DesignSizeProperty =  DependencyProperty.RegisterAttached("DesignSize", typeof(Size), typeof(WindowBehavior), 
            new PropertyMetadata (Size.Empty, OnDesignSizeChanged));
        public static readonly DependencyProperty DesignWidthProperty =  DependencyProperty.RegisterAttached("DesignWidth", typeof(double), typeof(WindowBehavior), 
            new PropertyMetadata (default(double), OnDesignWidthChanged));

        public static Size GetDesignSize(DependencyObject obj)
        {
            return (Size)obj.GetValue(DesignSizeProperty);
        }
        public static void SetDesignSize(DependencyObject obj, Size value)
        {
            obj.SetValue(DesignSizeProperty, value);
        }

        public static double GetDesignWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(DesignWidthProperty);
        }
        public static void SetDesignWidth(DependencyObject obj, double value)
        {
            obj.SetValue(DesignWidthProperty, value);
        }

        static void OnDesignSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attaching either property to anything other than a Window throws an
            // InvalidCastException here.
            var window = (Window)d;
            var designSize = (Size)e.NewValue;
            window.Width = designSize.Width;
            window.Height = designSize.Height;
        }
        static void OnDesignWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (Window)d;
            var designSize = (double)e.NewValue;
            // DesignSize and DesignWidth both write Width, so whichever changed last decides it.
            window.Width = designSize;
        }
    }
}
