using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
    /// <summary>
    /// Loads the parts of a document's XPS (or PDF) body: the body itself, the annotations with
    /// their messages, the signatures, the text labels, the barcode and the graphic layer.
    /// </summary>
    public interface IXpsPartDownloader
    {
        IList<IObject> Annotations { get; }
        IList<XpsSignatureDefinition> SignatureDefinitions { get; }
        IList<DSignatureRequest> AdditionalSignatureRequests { get; }
        IList<XpsRender.Signatures.DigitalSignature> Signatures { get; }
        IList<GraphicLayerElement> GraphicLayerElements { get; }
        string Barcode { get; }
        string TextLabels { get; }
        List<INMessage> AnnotationMessages { get; }

        /// <summary>
        /// The body of the object's XPS file, or of its PDF file when it has no XPS.
        /// </summary>
        Func<Stream> DownloadXpsOrPdfBody(IReadOnlyList<INFile> files);

        /// <summary>
        /// Loads every part; the properties above hold them when the task completes.
        /// </summary>
        Task DownloadAllAsync(IContextWrapper context, IContextThreadDispatcher dispatcher);
    }
}
