/*
 * Merge options with Save: the numbering settings plus three embed toggles, which match the three
 * DocumentContentStrategy embed flags.
 */
namespace Welletec.Pilot.XpsRender.Merger
{
    public interface IMergeSettings
    {
        INumerationSettings NumerationSettings { get; }

        bool EmbedGraphicLayers { get; set; }
        bool EmbedTextLabels { get; set; }
        bool EmbedBarcodes { get; set; }

        void Save();
    }
}
