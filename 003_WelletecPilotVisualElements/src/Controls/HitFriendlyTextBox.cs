/*
 * A text box with its own default style whose desired width is widened by RightExtend.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class HitFriendlyTextBox : TextBox
    {
        public static readonly DependencyProperty RightExtendProperty =
            DependencyProperty.Register("RightExtend",
            typeof(double), typeof(HitFriendlyTextBox), new PropertyMetadata(0d));
        static HitFriendlyTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(HitFriendlyTextBox),
                new FrameworkPropertyMetadata(typeof(HitFriendlyTextBox)));
        }

        public double RightExtend
        {
            get { return (double)GetValue(RightExtendProperty); }
            set { SetValue(RightExtendProperty, value); }
        }

        /// <summary>
        /// Adds RightExtend to the width the TextBox measured: a base of 120 plus a RightExtend of
        /// 30 asks for 150, and the default of 0 leaves measuring unchanged.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);
            size.Width += RightExtend;
            return size;
        }
    }
}
