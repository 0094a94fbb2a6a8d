using System;
using System.IO.Packaging;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// The viewer's barcode and text labels: read from the open document's package (those not yet
    /// drawn into its pages); the viewer keeps no label changes (074's no-op modifier).
    /// </summary>
    internal class ViewerBarcodeLabelsFactory : IBarcodeLabelsFactory
    {
        private readonly IFileSaver _fileSaver;

        public ViewerBarcodeLabelsFactory(IFileSaver fileSaver)
        {
            _fileSaver = fileSaver;
        }

        public IBarcodeLabelImporter GetImporter()
        {
            return new ViewerBarcodeLabelImporter();
        }

        public IBarcodeLabelsModifier GetModifier()
        {
            return new BarcodeLabelsModifierStub();
        }

        private class ViewerBarcodeLabelImporter : IBarcodeLabelImporter
        {
            private DocumentContext _context;

            public EventHandler<BarcodeLabelsEventArgs> OnLoaded { get; set; }

            public void LoadAsync(DocumentContext context)
            {
                _context = context;
                OnLoaded?.Invoke(this, Load());
            }

            /// <summary>
            /// From the package given, else from the document last given to LoadAsync; nothing
            /// without either.
            /// </summary>
            public BarcodeLabelsEventArgs Load(Package package = null)
            {
                try
                {
                    if (package != null)
                        return new BarcodeLabelsEventArgs(package.GetFloatingTextLabels(), package.GetNotInjectedBarcode());
                    if (_context == null)
                        return new BarcodeLabelsEventArgs(null, null);
                    return _context.UseOriginalPackage(p => new BarcodeLabelsEventArgs(p.GetFloatingTextLabels(), p.GetNotInjectedBarcode()));
                }
                catch (Exception e)
                {
                    return new BarcodeLabelsEventArgs(e);
                }
            }
        }
    }
}
