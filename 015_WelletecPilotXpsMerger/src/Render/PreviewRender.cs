namespace Welletec.Pilot.XpsMerger.Render
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.XpsRender.Merger;
    using Welletec.Pilot.XpsRender.TileRender;
    using FileInfo = Welletec.Pilot.XpsRender.Merger.FileInfo;

    /// <summary>
    /// Renders the previews of one file for the merger's file list (the IPreviewRender its
    /// PreviewLoader runs, one file at a time). The file is read through the content provider with
    /// its floating elements; once its page sizes are known the empty-page creator makes the pages,
    /// then each page is rendered at actual size into a PNG file in the temporary folder, its
    /// ImgPath set and PageRendered raised.
    /// </summary>
    public class PreviewRender : IPreviewRender
    {
        private readonly IEmptyPageCreator _emptyPageCreator;
        private readonly IDocumentContentProvider _contentProvider;

        public PreviewRender(IEmptyPageCreator emptyPageCreator, IDocumentContentProvider contentProvider)
        {
            if (emptyPageCreator == null)
                throw new ArgumentNullException(nameof(emptyPageCreator));
            if (contentProvider == null)
                throw new ArgumentNullException(nameof(contentProvider));

            _emptyPageCreator = emptyPageCreator;
            _contentProvider = contentProvider;
        }

        public event EventHandler<RenderEventArgs> PageRendered;

        public Task RenderAsync(FileInfo fileInfo, string tempPath)
        {
            return Task.Run(() => Render(fileInfo, tempPath));
        }

        private void Render(FileInfo fileInfo, string tempPath)
        {
            var documentKind = fileInfo.FilePath.IsPdfAlike() ? DocumentKind.Pdf : DocumentKind.Xps;
            using (var stream = _contentProvider.GetStream(fileInfo, DocumentContentStrategy.EmbedFloatingElements))
            using (var tilesManager = new TilesManager(stream, documentKind))
            {
                var pageSizes = tilesManager.GetPageSizes().Select(s => new Size(s.width, s.height)).ToList();
                _emptyPageCreator.Create(fileInfo, pageSizes);

                // The pages made by the creator are numbered from 1 in document order.
                var pages = fileInfo.PageInfos.ToList();
                for (var i = 0; i < pageSizes.Count && i < pages.Count; i++)
                {
                    int width = 0;
                    int height = 0;
                    tilesManager.LoadPage(i, ref width, ref height, CancellationToken.None);
                    var tile = new Tile { PageNum = i, Width = width, Height = height, Scale = 1 };
                    var image = tilesManager.GetPage(tile, false);

                    var imagePath = Path.Combine(tempPath, Guid.NewGuid() + ".png");
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    using (var fileStream = File.Open(imagePath, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(fileStream);
                    }

                    pages[i].ImgPath = imagePath;
                    PageRendered?.Invoke(this, new RenderEventArgs(fileInfo));
                }
            }
        }
    }
}
