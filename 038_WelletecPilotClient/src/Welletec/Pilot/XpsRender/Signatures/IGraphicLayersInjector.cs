using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// Puts a document's graphic layers and barcode/text labels into its XPS stream before signing
    /// or export: into a new file, or into the current one; the files it made come out.
    /// </summary>
    public interface IGraphicLayersInjector
    {
        Stream InjectToNewFile(IContextWrapper context, Stream documentStream, IList<GraphicLayerElement> graphicLayers, BarcodeLabelContent barcodeAndTextLabels, out List<INFile> injectedFiles);

        Stream InjectToCurrentFile(IBarcodeLabelsFactory barcodeAndTextLabelsFactory, Stream documentStream, IList<GraphicLayerElement> graphicLayers, out List<INFile> injectedFiles);
    }
}
