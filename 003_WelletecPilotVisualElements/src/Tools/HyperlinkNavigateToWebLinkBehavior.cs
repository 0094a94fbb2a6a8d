 /*
  * Handles a Hyperlink's navigation request by starting a process from the link's URI, instead of
  * letting WPF navigate.
  */
 using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Navigation;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class HyperlinkNavigateToWebLinkBehavior:Behavior<Hyperlink>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.RequestNavigate += Hyperlink_RequestNavigate;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops any further handling of the navigation request.
            e.Handled = true;
        }
    }
}
