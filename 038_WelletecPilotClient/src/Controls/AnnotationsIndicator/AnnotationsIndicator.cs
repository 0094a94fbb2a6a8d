/*
 * Lookless WPF control whose only state is the AnnotationsIndicatorState dependency property,
 * defaulting to None, so its look depends entirely on the default style keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls.AnnotationsIndicator
{
    public class AnnotationsIndicator : Control
    {
        public static readonly DependencyProperty AnnotationsIndicatorStateProperty =
            DependencyProperty.Register(
                nameof(AnnotationsIndicatorState),
                typeof(AnnotationIndicatorState), typeof(AnnotationsIndicator),
                new PropertyMetadata(AnnotationIndicatorState.None));

        static AnnotationsIndicator()
        {
            // Overriding the default style key makes WPF look up the theme style keyed to
            // AnnotationsIndicator instead of the one for its base type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnnotationsIndicator),
                new FrameworkPropertyMetadata(typeof(AnnotationsIndicator)));
        }

        public AnnotationIndicatorState AnnotationsIndicatorState
        {
            get => (AnnotationIndicatorState)GetValue(AnnotationsIndicatorStateProperty);
            set => SetValue(AnnotationsIndicatorStateProperty, value);
        }
    }
}
