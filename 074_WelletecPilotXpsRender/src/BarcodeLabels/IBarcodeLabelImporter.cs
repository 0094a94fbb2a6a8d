/*
 * Imports barcode labels either through LoadAsync with a DocumentContext, alongside a settable
 * OnLoaded handler, or through Load from an optional Package, which returns the event args
 * directly.
 */
using System;
using System.IO.Packaging;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public interface IBarcodeLabelImporter
    {
        EventHandler<BarcodeLabelsEventArgs> OnLoaded { get; set; }
        void LoadAsync(DocumentContext context);
        BarcodeLabelsEventArgs Load(Package package = null);
    }
}
