namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// Turns a PDF file into an XPS file and returns the XPS path.
    /// </summary>
    public interface IPdfToXpsConverter
    {
        string ConvertToXps(string inputPath);
    }
}
