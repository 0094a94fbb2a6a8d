namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// The PDF preview process serves IPC under an id made of its process id, so the client that
    /// started it finds it.
    /// </summary>
    public static class PdfIpcServerHelper
    {
        public static string GetIpcServerNameByProcessId(int processId)
        {
            return "PdfPreviewHandler." + processId;
        }
    }
}
