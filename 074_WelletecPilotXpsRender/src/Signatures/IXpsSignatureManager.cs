/*
 * Holds the signature settings and the current signature collection, reads signatures from a
 * package, and signs without a request using a certificate, labels and layers.
 */
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.XpsRender.Signatures
{
    public interface IXpsSignatureManager
    {
        IXpsSignatureSettings Settings { get; }
        Collection<SignatureDisplayParams> Signatures { get; }
        Collection<SignatureDisplayParams> Read(Package package);

        /// <summary>
        /// This is an ordinary method, not IDisposable, so a using statement cannot call it and
        /// callers must call it themselves.
        /// </summary>
        void Dispose();

        void SignWithoutRequest(BarcodeLabelContent barcodeLabelContent, IList<GraphicLayerElement> graphicLayers, X509Certificate2 certificate);
    }
}
