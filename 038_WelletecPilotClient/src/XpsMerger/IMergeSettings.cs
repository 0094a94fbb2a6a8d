/*
 * Merge options: page numbering settings and toggles for embedding graphic layers, text labels and
 * barcodes, persisted through Save.
 */
namespace Welletec.Pilot.Client.XpsMerger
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
