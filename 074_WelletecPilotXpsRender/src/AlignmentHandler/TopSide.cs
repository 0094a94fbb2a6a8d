/*
 * Anchors a label to the top edge of its canvas and keeps a running offset from that edge. An
 * unset (NaN) top value is treated as 0 and written back to the control. CenterYSide builds on
 * this class through AddVerticalOffset.
 */
namespace Welletec.Pilot.XpsRender.AlignmentHandler
{
    using System.Windows;
    using Welletec.Pilot.XpsRender.Controls;
    using Welletec.Pilot.XpsRender.Tools;

    public class TopSide : IVerticalSide
    {
        private readonly LabelControl _labelControl;

        public TopSide(LabelControl labelControl)
        {
            VerticalPath = "(Canvas.Top)";
            CanvasVerticalSide = LabelControl.CanvasTopProperty;
            VerticalOffset = double.IsNaN(labelControl.CanvasTop) ? 0 : labelControl.CanvasTop;

            labelControl.CanvasTop = VerticalOffset;
            _labelControl = labelControl;
        }

        public string VerticalPath { get; }

        public DependencyProperty CanvasVerticalSide { get; }

        public double VerticalOffset { get; protected set; }

        public VerticalAlignment VerticalAlignment => VerticalAlignment.Top;

        /// <summary>
        /// A positive offset moves the label down: a top of 12 plus 8 becomes 20, and that value is
        /// written to Canvas.Top.
        /// </summary>
        public void AddVerticalOffset(double offsetY)
        {
            VerticalOffset += offsetY;
            _labelControl.CanvasTop = VerticalOffset;
        }

        /// <summary>
        /// Setting Canvas.Bottom to NaN leaves the top value alone in deciding the label's vertical
        /// position.
        /// </summary>
        public void ClearOpposite()
        {
            _labelControl.CanvasBottom = double.NaN;
        }
    }
}
