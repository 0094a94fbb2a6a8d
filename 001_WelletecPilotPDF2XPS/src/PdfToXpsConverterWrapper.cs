/*
 * Provides the exported PDF-to-XPS converter by running a PdfToXpsConverter inside a progress
 * dialog, and returns the output path only when the dialog reports success. It also defines the
 * exception that carries a license state out of a conversion.
 */
using System;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PDF2XPS
{
    [Export(typeof(IPdfToXpsConverter))]
    public class PdfToXpsConverterWrapper : IPdfToXpsConverter
    {
        private readonly IDialogService _dialogService;
        private readonly PdfToXpsConverter _converter;
        
        [ImportingConstructor]
        public PdfToXpsConverterWrapper(ILicenseHolder licenseHolder, IDialogService dialogService)
        {
            _dialogService = dialogService;
            _converter = new PdfToXpsConverter(licenseHolder);
        }
        
        public string ConvertToXps(string inputPath)
        {
            string result = null;
            // The dialog runs the lambda and hands its string back through the out parameter,
            // while its bool? return decides whether that string is used.
            var dialogResult = _dialogService.ShowProgressDialog(() => _converter.ConvertToXps(inputPath), out result);
            if (dialogResult == null)
            {
                return null;
            }
            // A null or false dialog result both give null, so only true passes the converted path
            // on.
            return dialogResult == true ? result : null;
        }
    }

    /// <summary>
    /// ProgressDialogViewModel catches this exception and turns its LicenseState into user-facing
    /// text through ResourcesHelper.
    /// </summary>
    public class PdfToXpsLicenseException : Exception
    {
        public PdfToXpsLicenseException(LicenseState licenseState)
        {
            LicenseState = licenseState;
        }

        public LicenseState LicenseState { get; private set;}
    }
}
