/*
 * Anchors a label to the bottom edge of its canvas and keeps a running offset from that edge. The
 * constructor turns an unset (NaN) bottom into 0 and writes it back, so the label always has a
 * definite Canvas.Bottom.
 */
namespace Welletec.Pilot.XpsRender.AlignmentHandler
{
    using System.Windows;
    using Welletec.Pilot.XpsRender.Controls;
    using Welletec.Pilot.XpsRender.Tools;

    public class BottomSide : IVerticalSide
    {
        private readonly LabelControl _labelControl;

        public BottomSide(LabelControl labelControl)
        {
            VerticalPath = "(Canvas.Bottom)";
            CanvasVerticalSide = LabelControl.CanvasBottomProperty;
            VerticalOffset = double.IsNaN(labelControl.CanvasBottom) ? 0 : labelControl.CanvasBottom;

            labelControl.CanvasBottom = VerticalOffset;
            _labelControl = labelControl;
        }

        public string VerticalPath { get; }

        public DependencyProperty CanvasVerticalSide { get; }

        public double VerticalOffset { get; private set; }

        public VerticalAlignment VerticalAlignment => VerticalAlignment.Bottom;

        /// <summary>
        /// The offset is subtracted because Canvas.Bottom grows upward. A bottom of 20 moved down
        /// by 5 becomes 15.
        /// </summary>
        public void AddVerticalOffset(double offsetY)
        {
            VerticalOffset -= offsetY;
            _labelControl.CanvasBottom = VerticalOffset;
        }

        /// <summary>
        /// Setting Canvas.Top to NaN leaves the bottom value alone in deciding the label's vertical
        /// position.
        /// </summary>
        public void ClearOpposite()
        {
            _labelControl.CanvasTop = double.NaN;
        }
    }
}
