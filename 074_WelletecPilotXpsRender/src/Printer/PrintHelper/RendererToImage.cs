/*
 * Renders each page of an in-memory document to a bitmap through TilesManager and wraps the bitmap
 * in a FixedPage sized to the page's unscaled dimensions. Progress is reported as 0, then an open
 * step and a render step per page computed by PercentCreator, then 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Printer.PrintHelper
{
	public class RendererToImage
	{
		private readonly PercentCreator _persentCreator;

		public event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged; 

		public RendererToImage()
		{
			_persentCreator = new PercentCreator();
		}

		void SaveImageProgressChange(int progress)
		{
			// With no subscribers the event is null, so progress is silently dropped.
			if (SaveAsImageProgressChanged != null)
			{
				SaveAsImageProgressChanged(this, new PercentagesChangedEventArgs(progress));
			}
		}

		void SaveImageProgressChangeOpen(int indexPage, int pageCount)
		{
			var persent = _persentCreator.GetPersentOpen(indexPage, pageCount);
			SaveImageProgressChange(persent);
		}

		void SaveImageProgressChangeRender(int indexPage, int pageCount)
		{
			var persent = _persentCreator.GetPersentRender(indexPage, pageCount);
			SaveImageProgressChange(persent);
		}

		public List<FixedPage> Render(MemoryStream documentStream, double  scale)
		{			

			SaveImageProgressChange(0);

			using (var tileManager = new TilesManager(documentStream))
			{
				int pageCount = tileManager.PageCount;
				// Must run before any per-page percentage is requested, since PercentCreator needs
				// the page count.
				_persentCreator.SetDocumentCount(pageCount);
				var pageCollection = new List<FixedPage>(pageCount);

				for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
				{
					int width = 0, height = 0;
					SaveImageProgressChangeOpen(pageIndex, 1);
						// LoadPage writes the page's width and height back through the ref
						// arguments.
						tileManager.LoadPage(pageIndex, ref width, ref height, false);
					
					// The tile size is the page size times scale, truncated by the int cast: width
					// 1000 at scale 1.5 gives 1500.
					var tile = new Tile { PageNum = pageIndex, Height = (int)(height * scale), Width = (int)(width * scale), Scale = scale };
					// The page keeps the unscaled size, so the scaled bitmap is laid out within
					// the original page dimensions.
					pageCollection.Add(RenderToXpsWithImage(
						new Size(width, height),					         
						tile, 
						tileManager));
					SaveImageProgressChangeRender(pageIndex, 1);
				}

				SaveImageProgressChange(100);

				return pageCollection;
			}
		}

		internal FixedPage RenderToXpsWithImage(Size pageSize, Tile tile, TilesManager tileManager)
		{
			// The bitmap is fetched while the tile manager is still open; it is disposed when
			// Render leaves its using block.
			var resultImage = tileManager.GetPage(tile, true);
			var image = new Image { Source = resultImage };

			var fixedPage = new FixedPage();
			fixedPage.Children.Add(image);
			fixedPage.Measure(pageSize);
			fixedPage.Arrange(new Rect(new Point(), pageSize));
			fixedPage.Width = pageSize.Width;
			fixedPage.Height = pageSize.Height;

			return fixedPage;
		}
	}
}
