/*
 * Anchors a label to the right edge of its canvas and keeps a running offset from that edge. An
 * unset (NaN) right value is treated as 0 and written back to the control.
 */
namespace Welletec.Pilot.XpsRender.AlignmentHandler
{
    using System.Windows;
    using Welletec.Pilot.XpsRender.Controls;
    using Welletec.Pilot.XpsRender.Tools;

    public class RightSide : IHorizontalSide
    {
        private readonly LabelControl _labelControl;

        public RightSide(LabelControl labelControl)
        {
            HorizontalPath = "(Canvas.Right)";
            CanvasHorizontalSide = LabelControl.CanvasRightProperty;
            HorizontalOffset = double.IsNaN(labelControl.CanvasRight) ? 0 : labelControl.CanvasRight;

            labelControl.CanvasRight = HorizontalOffset;
            _labelControl = labelControl;
        }

        public string HorizontalPath { get; }

        public DependencyProperty CanvasHorizontalSide { get; }

        public double HorizontalOffset { get; private set; }

        public HorizontalAlignment HorizontalAlignment => HorizontalAlignment.Right;

        /// <summary>
        /// The offset is subtracted because Canvas.Right is measured leftward from the right edge.
        /// A right of 30 moved right by 10 becomes 20, so positive offsets move the label right, as
        /// they do for LeftSide.
        /// </summary>
        public void AddHorizontalOffset(double offsetX)
        {
            HorizontalOffset -= offsetX;
            _labelControl.CanvasRight = HorizontalOffset;
        }

        /// <summary>
        /// Setting Canvas.Left to NaN leaves the right value alone in deciding the label's
        /// horizontal position.
        /// </summary>
        public void ClearOpposite()
        {
            _labelControl.CanvasLeft = double.NaN;
        }
    }
}
