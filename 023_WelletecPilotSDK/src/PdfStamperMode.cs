namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Whether stamps are added for the document shown in the viewer or for a file being saved.
    /// </summary>
    public enum PdfStamperMode
    {
        Editing,
        FileSaver
    }
}
