/*
 * Page numbering options for merged output: X and Y offsets, start index, font family and size,
 * vertical and horizontal alignment, and a string of ignored pages, persisted through Save.
 */
using System.Windows;

namespace Welletec.Pilot.Client.XpsMerger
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
