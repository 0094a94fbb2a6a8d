/*
 * Turns a list of fixed pages into page and print-ticket pairs in the requested print order. For
 * each page, a formatter from DecoratorCreator is built from the user's auto-rotate, fit-to-paper
 * and paper-source flags. The formatter works out rotation, scale and origin from the queue and
 * ticket, and GetPage applies them to the page. The page is then paired with that formatter's
 * ticket clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Printer.PrinterManager;

namespace Welletec.Pilot.XpsRender.Printer.PrintHelper
{
	public class PageModifyer
	{
		public List<KeyValuePair<FixedPage, PrintTicket>> GetTicketListWithXpsModify(PrinterUserSettings printerUserSettings, IList<FixedPage> visualsCollection, PrintQueue printQueue)
		{
			var rotation = printerUserSettings.NeedAutoSelectPaperSource;
			var needFit = printerUserSettings.NeedFitToPaper;
			var needAutoRotate = printerUserSettings.NeedAutoRotateAndCenter;
			var printOrder = printerUserSettings.PagesPrintOrder;
			var printTicket = printerUserSettings.PrinterTicket;
		


			// With no order given, every page is printed in the sequence PagesPrintOrder.IntArray
			// builds from 1 and the page count.
			if (printOrder == null)
			{
				printOrder = PagesPrintOrder.IntArray(1, visualsCollection.Count);
			}

			if (printQueue != null)
			{
				// This changes the ticket held in the user settings, so every later page and
				// formatter sees AutoSelect.
				if (rotation && printQueue.GetPrintCapabilities().InputBinCapability.Contains(InputBin.AutoSelect))
				{
					printTicket.InputBin = InputBin.AutoSelect;
				}
			}

			var newVisualsCollection = new List<KeyValuePair<FixedPage, PrintTicket>>();
			foreach (var order in printOrder)
			{
				// Order values are one-based: order 1 picks visualsCollection[0].
				var visual = visualsCollection[order - 1];

				var abstractFormat = DecoratorCreator.Create(new PageFormatterHelper(), new PrintQueueHelper(),
				                                                                 needAutoRotate, needFit,
				                                                                 rotation);
				FixedPage page =
					GetPage(
						abstractFormat.Apply(new DPrintQueue(printQueue), new Size(visual.ActualWidth, visual.ActualHeight),
						                     new DPrintTicket(printTicket)), visual);
				// Each page gets its own ticket clone taken after Apply, so per-page changes do
				// not leak into other pages.
				newVisualsCollection.Add(new KeyValuePair<FixedPage, PrintTicket>(page, abstractFormat.GetPrintTicketClone()));
			}
			return newVisualsCollection;
		}

		private FixedPage GetPage(AbstractFormat af, FixedPage fixedPage)
		{
			if (af.RotateTransform != null)
			{
				fixedPage.RenderTransform = af.RotateTransform;
			}

			// Scaling is a layout transform, so the page's measured size shrinks or grows with it,
			// while rotation stays render-only.
			fixedPage.LayoutTransform = new ScaleTransform(af.Scale, af.Scale)
			{
				CenterX = af.PrintPageSize.Width/2,
				CenterY = af.PrintPageSize.Width/2
			};

			fixedPage.UpdateLayout();

			// For example, a page 800 wide at scale 0.5 is measured and arranged at width 400,
			// placed at UpperLeftPoint.
			var resultSize = new Size(fixedPage.Width*af.Scale, fixedPage.Height*af.Scale);

			fixedPage.Measure(resultSize);
			fixedPage.Arrange(new Rect(af.UpperLeftPoint, resultSize));
			fixedPage.UpdateLayout();

			return fixedPage;
		}
	}
}
