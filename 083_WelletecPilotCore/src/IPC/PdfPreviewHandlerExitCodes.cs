/*
 * Named exit codes for the PDF preview handler, with zero meaning success.
 */
namespace Welletec.Pilot.Core.IPC
{
    public static class PdfPreviewHandlerExitCodes
    {
        public const int SUCCEED = 0;

        public const int ADOBE_PDF_IS_NOT_INSTALLED = 500;

        public const int INVALID_ARGUMENTS = 10022;
    }
}
