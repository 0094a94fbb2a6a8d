/*
 * A TextBox whose desired width is widened by RightExtend, reserving extra room along its right
 * edge.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    public class HitFriendlyTextBox : TextBox
    {
        public static readonly DependencyProperty RightExtendProperty;

        static HitFriendlyTextBox()
        {
            RightExtendProperty = DependencyProperty.Register("RightExtend", typeof(double), typeof(HitFriendlyTextBox), new PropertyMetadata(0d));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HitFriendlyTextBox), new FrameworkPropertyMetadata(typeof(HitFriendlyTextBox)));
        }

        public double RightExtend
        {
            get { return (double)GetValue(RightExtendProperty); }
            set { SetValue(RightExtendProperty, value); }
        }

        /// <summary>
        /// The base measure runs first and RightExtend is then added to its width. A base width of
        /// 80 with RightExtend 12 gives 92, and the default of 0 leaves the size unchanged.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var baseResult = base.MeasureOverride(constraint);
            baseResult.Width += RightExtend;
            return baseResult;
        }
    }
}
