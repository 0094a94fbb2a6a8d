namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// Ids of the commands the client sends its PDF preview process (the data of OpenFileCommand
    /// is the UTF-8 path of the file to show).
    /// </summary>
    public static class PdfPreviewHandlerCommands
    {
        public const int OpenFileCommand = 100;
    }
}
