namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// A command (an id of IpcCommands or PdfPreviewHandlerCommands) and its data, e.g. UTF-8
    /// text, as it crosses between processes.
    /// </summary>
    public class InterprocessCommand
    {
        public InterprocessCommand(int id)
        {
            Id = id;
            Data = new byte[0];
        }

        public int Id { get; private set; }

        public byte[] Data { get; set; }
    }
}
