/*
 * Turns numbering settings into drawing values for a given Scale and marks which merged pages
 * carry a number and which number they show. Font size and margins are multiplied by the factor
 * RenderScales gives for Scale, so Scale must be set before they are read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.Merger;
using Welletec.Pilot.XpsRender.Printer.Common;

namespace Welletec.Pilot.XpsMerger
{
    public class NumerationSettingsMaster
    {
        private readonly INumerationSettings _numerationSettings;

        private Thickness _margin;

        public NumerationSettingsMaster(INumerationSettings numerationSettings)
        {
            _numerationSettings = numerationSettings;
        }

        public int FontSize { get { return (int)(_numerationSettings.FontSize * RenderScales.GetScale(Scale)); } }

        public FontFamily FontFamily { get { return new FontFamily(_numerationSettings.Font); } }

        public VerticalAlignment VerticalAlignment { get { return _numerationSettings.VerticalAlignment; } }

        public HorizontalAlignment HorizontalAlignment { get { return _numerationSettings.HorizontalAlignment; } }

        public Thickness Margin
        {
            get
            {
                // Offsets are converted from millimetres, scaled, and placed on the aligned edge.
                // With Right alignment, offsetX goes to Right and Left is 0; otherwise it goes to
                // Left. Top and Bottom follow Bottom alignment the same way.
                var scale = RenderScales.GetScale(Scale);
                var offsetX = MillimetreConverter.ToDpi(_numerationSettings.OffsetX);
                var offsetY = MillimetreConverter.ToDpi(_numerationSettings.OffsetY);
                var isRight = _numerationSettings.HorizontalAlignment == HorizontalAlignment.Right;
                var isBottom = _numerationSettings.VerticalAlignment == VerticalAlignment.Bottom;

                _margin = new Thickness
                {
                    Left = isRight ? 0 : offsetX * scale,
                    Top = isBottom ? 0 : offsetY * scale,
                    Right = isRight ? offsetX * scale : 0,
                    Bottom = isBottom ? offsetY * scale : 0,
                };

                return _margin;
            }
        }

        public int Scale { get; set; }

        public void UpdatePageNumeration(List<IPageInfo> pageInfos, bool isNumerationEnabled)
        {
            // Parses the IgnoredPages text against the page count into the destination page
            // numbers to skip.
            var ignoredPages = PagesPrintOrder.Parse(_numerationSettings.IgnoredPages, pageInfos.Count);

            foreach (var info in pageInfos)
            {
                info.HasNumeration = isNumerationEnabled && !ignoredPages.Contains(info.DestinationPageNumber);
            }

            var firstPageInfo = pageInfos.FirstOrDefault(p => p.HasNumeration);

            if (firstPageInfo == null)
            {
                return;
            }

            // Numbering starts at StartIndex on the first numbered page and counts every later
            // page, ignored ones included. Indexing by i - 1 requires DestinationPageNumber to
            // equal each page's 1-based position. For example, with 5 pages, the first numbered
            // page at 3 and StartIndex 1, pages 3, 4 and 5 get 1, 2 and 3.
            for (int i = firstPageInfo.DestinationPageNumber; i <= pageInfos.Count; i++)
            {
                pageInfos[i - 1].ComposedPageNumber = i + _numerationSettings.StartIndex - firstPageInfo.DestinationPageNumber;
            }
        }
    }
}
