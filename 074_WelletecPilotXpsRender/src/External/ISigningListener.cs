/*
 * Receives the outcomes of signing a document stream, either through a signature request or
 * without one. It also supplies the stream that results from injecting graphic layers and barcode
 * labels before signing.
 */
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.XpsRender.External
{
    public interface ISigningListener
    {
        void OnSigningCompleted(
            bool isCancelled,
            List<DigitalSignature> digitalSignature, Stream updatedStream);

        void AddDefinition(
            SignatureDisplayParams signDisplayParam,
            Stream xpsStreamForSigning);


        /// <summary>
        /// Counterpart of OnSigningCompleted for signing without a request. Along with the updated
        /// stream, it carries the graphic layer elements and barcode label content.
        /// </summary>
        void OnSigningWithoutRequestCompleted(
            bool isCancelled,
            List<DigitalSignature> digitalSignature,
            List<GraphicLayerElement> graphicLayers,
            IBarcodeLabelContent barcodeLabelContent, Stream updatedStream);

        /// <summary>
        /// Returns the stream produced from documentStream plus the given layers and labels. The
        /// dispatcher gives the implementation access to the context thread.
        /// </summary>
        Stream InjectContentBeforeSigning(Common.IContextThreadDispatcher dispatcher, Stream documentStream, 
            IList<GraphicLayerElement> graphicLayers,
            BarcodeLabelContent labelsContent);
    }
}
