/*
 * Pools FastReport WPF preview and designer controls in two static queues. Renting dequeues a
 * cached control or creates a new one. Releasing a control detaches it from a Panel parent and
 * disposes the report it holds. The control is then enqueued, unless that type's queue is already
 * full. A released control can be handed to the next renter, so the releasing caller should not
 * keep using it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FastReport;
using FastReport.Design;
using FastReport.Preview;

namespace Welletec.Pilot.Pilot.FastReports.Preview
{
    internal class FastReportControlPool
    {
        /// <summary>
        /// Cap per queue. If five previews are already cached, a sixth released preview is not
        /// enqueued and is simply dropped.
        /// </summary>
        private const int MAX_CACHED_CONTROLS_PER_TYPE = 5;

        private static readonly Queue<WpfPreviewControl> Previews = new Queue<WpfPreviewControl>();
        private static readonly Queue<WpfDesignerControl> Designers = new Queue<WpfDesignerControl>();

        public static WpfPreviewControl RentPreview()
        {
            return Previews.Any() ? Previews.Dequeue() : new WpfPreviewControl();
        }

        public static void ReleasePreview(WpfPreviewControl control)
        {
            DetachFromParentPanel(control);
            // The report's links to the viewers are cut and the report is disposed before the
            // control itself is cleared.
            ClearReport(control.Report);
            control.Clear();
            Cache(Previews, control);
        }

        public static void ClearReport(Report report)
        {
            if (report == null)
                return;

            // These properties are set to null before Dispose, so the disposed report no longer
            // refers to a preview or designer.
            report.WpfPreview = null;
            report.Preview = null;
            report.Designer = null;
            // PreparedPages may be null, so the null-conditional skips the clear in that case.
            report.PreparedPages?.Clear();
            report.Clear();
            report.Dispose();
        }

        public static WpfDesignerControl RentDesigner()
        {
            if (Designers.Any())
                return Designers.Dequeue();

            // Only new designers are configured: AskSave is turned off and localization is
            // applied. Pooled designers keep these settings, so a rented cached designer skips
            // this step.
            var designer = new WpfDesignerControl();
            designer.InnerDesigner.AskSave = false;
            designer.InnerDesigner.Localize();
            return designer;
        }

        public static void ReleaseDesigner(WpfDesignerControl control)
        {
            DetachFromParentPanel(control);
            ClearReport(control.Report);
            // The property is set to null after disposal, so the next renter does not receive the
            // disposed report.
            control.Report = null;
            Cache(Designers, control);
        }

        private static void Cache<T>(Queue<T> controls, T control)
        {
            // At or above the cap the control is not kept, and nothing else references it from
            // here.
            if (controls.Count < MAX_CACHED_CONTROLS_PER_TYPE)
                controls.Enqueue(control);
        }

        private static void DetachFromParentPanel(FrameworkElement element)
        {
            // Only a Panel parent is handled. A control hosted by another kind of parent stays
            // attached.
            if (LogicalTreeHelper.GetParent(element) is Panel parent)
            {
                parent.Children.Remove(element);
            }
        }
    }
}
