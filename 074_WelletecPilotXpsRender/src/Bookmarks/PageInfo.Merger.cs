using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    /// <summary>
    /// The rest of PageInfo: a page of a file taken into the merger (its callers, 015's file list and
    /// MergerEngine, name it beside the bookmarks' page, so it is the one class). It stands for
    /// page SourcePageNumber of FileInfo, with the page's size (1/96 inch), its rendered preview
    /// (ImgPath), its place in the composed document and its rotation, counted in clockwise quarter
    /// turns (the index into XpsRotator.Rotations).
    /// </summary>
    public partial class PageInfo : IPageInfo
    {
        public PageInfo(string imgPath, IFileInfo fileInfo, int sourcePageNumber)
        {
            ImgPath = imgPath;
            FileInfo = fileInfo;
            SourcePageNumber = sourcePageNumber;
            DestinationPageNumber = sourcePageNumber;
        }

        public IFileInfo FileInfo { get; }

        public double PageWidth { get; set; }

        public double PageHeight { get; set; }

        public string ImgPath { get; set; }

        public bool Copied { get; set; }

        public int SelectedScale { get; set; }

        public bool HasNumeration { get; set; }

        public int ComposedPageNumber { get; set; }

        public int RotationAngle { get; set; }

        public IPageInfo Clone()
        {
            return new PageInfo(ImgPath, FileInfo, SourcePageNumber)
            {
                DestinationPageNumber = DestinationPageNumber,
                PageWidth = PageWidth,
                PageHeight = PageHeight,
                Copied = Copied,
                SelectedScale = SelectedScale,
                HasNumeration = HasNumeration,
                ComposedPageNumber = ComposedPageNumber,
                RotationAngle = RotationAngle
            };
        }

        /// <summary>
        /// rotation is in quarter turns, 1 clockwise and -1 (or 3) counter-clockwise.
        /// </summary>
        public void Rotate(int rotation)
        {
            RotationAngle = ((RotationAngle + rotation) % 4 + 4) % 4;
        }
    }
}
