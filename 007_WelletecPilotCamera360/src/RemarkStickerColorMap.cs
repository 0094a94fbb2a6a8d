namespace Welletec.Pilot.Camera360
{
    /// <summary>
    /// The colours (hex, as the remark kind configures them) a panorama remark's sticker is drawn
    /// in, plain and selected; null leaves the sticker's own colour.
    /// </summary>
    public class RemarkStickerColorMap
    {
        public RemarkStickerColorMap(string stickerColor, string selectedStickerColor)
        {
            StickerColor = stickerColor;
            SelectedStickerColor = selectedStickerColor;
        }

        public string StickerColor { get; }

        public string SelectedStickerColor { get; }
    }
}
