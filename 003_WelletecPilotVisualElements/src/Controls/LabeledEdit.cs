/*
 * Content control pairing its hosted content with a Text string and an Obligatory flag, both
 * dependency properties read by the default style keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class LabeledEdit : ContentControl
    {
        public static readonly DependencyProperty TextProperty;
        /// <summary>
        /// Defaults to false; what it changes on screen is decided by the style, not by code here.
        /// </summary>
        public static readonly DependencyProperty ObligatoryProperty;

        static LabeledEdit()
        {
            // Text defaults to null until set or bound.
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LabeledEdit),
                new PropertyMetadata(null));

            ObligatoryProperty = DependencyProperty.Register("Obligatory", typeof(bool), typeof(LabeledEdit),
                new PropertyMetadata(false));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledEdit), new FrameworkPropertyMetadata(typeof(LabeledEdit)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        public bool Obligatory
        {
            get { return (bool)GetValue(ObligatoryProperty); }
            set { SetValue(ObligatoryProperty, value); }
        }
    }
}
