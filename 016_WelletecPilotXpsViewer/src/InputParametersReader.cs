using System.IO;
using System.Linq;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// Reads the viewer's command line (as Environment.GetCommandLineArgs gives it, the program
    /// first): the first argument naming an existing file is the document to open; the client's
    /// switch for all printers shows the virtual printers too.
    /// </summary>
    internal class InputParametersReader
    {
        private const string ShowAllPrintersArgument = "-allprinters";

        public string FilePath { get; private set; }

        public bool IsShowVirtualPrinters { get; private set; }

        public bool IsNeedOpenFile(string[] args)
        {
            var parameters = args.Skip(1).ToList();
            IsShowVirtualPrinters = parameters.Contains(ShowAllPrintersArgument);
            FilePath = parameters.FirstOrDefault(File.Exists);
            return FilePath != null;
        }
    }
}
