namespace Welletec.Pilot.Client.Dialogs.BatchPrint.Micromarks
{
    /// <summary>
    /// Where and how large the micromarks are printed on a page: the alignment, the offsets from
    /// it and the font size, as the micromarks settings dialog saves them to its store.
    /// </summary>
    public class MicromarkSettings
    {
        public MicromarkAlignment Alignment { get; set; }
        public int HorizontalOffset { get; set; }
        public int VerticalOffset { get; set; }
        /// <summary>
        /// 0 when no size was saved.
        /// </summary>
        public int FontSize { get; set; }
    }
}
