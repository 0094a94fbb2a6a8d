/*
 * Layout of the page numbers placed on merged pages: offsets, alignment, font and size, the
 * starting index and a text list of ignored pages, stored through Save.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Merger
{
    public interface INumerationSettings
    {
        int OffsetX { get; set; }
        int OffsetY { get; set; }

        int StartIndex { get; set; }
        int FontSize { get; set; }

        string Font { get; set; }
        VerticalAlignment VerticalAlignment { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }

        string IgnoredPages { get; set; }

        void Save();
    }
}
