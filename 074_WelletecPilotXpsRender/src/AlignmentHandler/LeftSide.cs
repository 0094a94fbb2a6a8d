/*
 * Anchors a label to the left edge of its canvas and keeps a running offset from that edge. An
 * unset (NaN) left value is treated as 0 and written back to the control. CenterXSide builds on
 * this class through AddHorizontalOffset.
 */
namespace Welletec.Pilot.XpsRender.AlignmentHandler
{
    using System.Windows;
    using Welletec.Pilot.XpsRender.Controls;
    using Welletec.Pilot.XpsRender.Tools;

    public class LeftSide : IHorizontalSide
    {
        private readonly LabelControl _labelControl;

        public LeftSide(LabelControl labelControl)
        {
            HorizontalPath = "(Canvas.Left)";
            CanvasHorizontalSide = LabelControl.CanvasLeftProperty;
            HorizontalOffset = double.IsNaN(labelControl.CanvasLeft) ? 0 : labelControl.CanvasLeft;

            labelControl.CanvasLeft = HorizontalOffset;
            _labelControl = labelControl;
        }

        public string HorizontalPath { get; }

        public DependencyProperty CanvasHorizontalSide { get; }

        /// <summary>
        /// The setter is protected so derived sides can change the offset. Writing it directly does
        /// not update the control; AddHorizontalOffset does both.
        /// </summary>
        public double HorizontalOffset { get; protected set; }

        public HorizontalAlignment HorizontalAlignment => HorizontalAlignment.Left;

        /// <summary>
        /// A positive offset moves the label right: a left of 10 plus 5 becomes 15, and that value
        /// is written straight to Canvas.Left.
        /// </summary>
        public void AddHorizontalOffset(double offsetX)
        {
            HorizontalOffset += offsetX;
            _labelControl.CanvasLeft = HorizontalOffset;
        }

        /// <summary>
        /// Setting Canvas.Right to NaN leaves the left value alone in deciding the label's
        /// horizontal position.
        /// </summary>
        public void ClearOpposite()
        {
            _labelControl.CanvasRight = double.NaN;
        }
    }
}
