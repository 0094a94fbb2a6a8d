namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    /// <summary>
    /// The printable area of a sheet: its origin (the margin from the sheet's upper left corner)
    /// and its extent, in WPF units.
    /// </summary>
    public interface IPageImageableArea
    {
        double OriginWidth { get; }
        double OriginHeight { get; }
        double ExtentWidth { get; }
        double ExtentHeight { get; }
    }
}
