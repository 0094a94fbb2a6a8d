/*
 * Centres a label horizontally on the page. It starts from the left-edge offset set by the base
 * class, then adds half the width not taken by the measured text.
 */
namespace Welletec.Pilot.XpsRender.AlignmentHandler
{
    using System.Windows;
    using BarcodeLabels;
    using Controls;
    using Tools;

    public class CenterXSide : LeftSide
    {
        private LabelControl _labelControl;

        public CenterXSide(LabelControl labelControl, Size pageSize) : base(labelControl)
        {
            var measureSize = BarcodeLabelsDrawer.MeasureTextblock(labelControl.TextBlock, labelControl.Text);

            // For a page 600 wide with text 200 wide, this adds 200 to whatever left offset the
            // label already had.
            AddHorizontalOffset((pageSize.Width - measureSize.Width) / 2);
            _labelControl = labelControl;
        }
    }
}
