/*
 * Centres a label vertically on the page. It starts from the top-edge offset set by the base
 * class, then adds half the height not taken by the measured text.
 */
namespace Welletec.Pilot.XpsRender.AlignmentHandler
{
    using System.Windows;
    using BarcodeLabels;
    using Controls;
    using Tools;

    public class CenterYSide : TopSide
    {
        private LabelControl _labelControl;

        public CenterYSide(LabelControl labelControl, Size pageSize) : base(labelControl)
        {
            var measureSize = BarcodeLabelsDrawer.MeasureTextblock(labelControl.TextBlock, labelControl.Text);

            // For a page 800 high with text 40 high, this adds 380 to whatever top offset the
            // label already had.
            AddVerticalOffset((pageSize.Height - measureSize.Height) / 2);
            _labelControl = labelControl;
        }
    }
}
