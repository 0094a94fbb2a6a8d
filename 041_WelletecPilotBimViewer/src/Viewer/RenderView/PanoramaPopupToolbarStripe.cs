/*
 * Hides the "more" button of the toolbar stripe in the panorama popup by setting the width of the
 * template part "PART_MoreButton" to zero once the template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    internal class PanoramaPopupToolbarStripe : ToolbarStripe
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (Template.FindName("PART_MoreButton", this) is System.Windows.Controls.Button moreButton)
            {
                moreButton.Width = 0;
            }
        }
    }
}
