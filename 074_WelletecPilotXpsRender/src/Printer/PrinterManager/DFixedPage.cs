/*
 * Wraps a WPF FixedPage behind IFixedPage, passing size reads and render transform changes
 * straight through, so setting RenderTransform here changes how that same page is drawn.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class DFixedPage : IFixedPage
    {
        public FixedPage FixedPage { get; private set; }
        public Transform RenderTransform
        {
            get { return FixedPage.RenderTransform; }
            set { FixedPage.RenderTransform = value; }
        }

        public DFixedPage(FixedPage fixedPage)
        {
            FixedPage = fixedPage;
        }

        public double Height
        {
            get { return FixedPage.Height; }
        }

        public double Width
        {
            get { return FixedPage.Width; }
        }
    }
}
