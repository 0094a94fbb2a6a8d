using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Combines signing, XPS saving, e-mail sending and file saving for a multiple selection.
    /// </summary>
    public interface IMultiSelectManager : IDocumentSigner, IXpsFileSaver
    {
        /// <summary>
        /// These events repeat the IFileSaveProvider events so callers can subscribe on the manager
        /// itself.
        /// </summary>
        event EventHandler<FileNameArgs> ShowErrorDialogEvent;
        event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged;

        /// <summary>
        /// Sends all selected documents in a single e-mail operation.
        /// </summary>
        Task SendByEmailAsync(IEnumerable<IDocumentObject> selectedObjects);

        /// <summary>
        /// Adds the positions' signature requests to each document, then calls onCompleted.
        /// </summary>
        Task AddSignatureRequestsAsync(IEnumerable<IDocumentObject> objs, IEnumerable<AutomationScripts.PositionSigner> addedOrgUnits, Action onCompleted);

        /// <summary>
        /// Adds the positions' signature requests to each document and signs orgUnitToSign's
        /// request with the certificate at once, then calls onCompleted.
        /// </summary>
        Task AddSignatureRequestsAndSignAsync(IEnumerable<IDocumentObject> objs, IEnumerable<AutomationScripts.PositionSigner> addedOrgUnits,
            AutomationScripts.PositionSigner orgUnitToSign, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, Action onCompleted);

        /// <summary>
        /// Signs each document's displayed file with the signer and the certificate, then calls
        /// onCompleted.
        /// </summary>
        Task SignAsync(IEnumerable<IDocumentObject> objs, Xps.Signature.ISigner signer,
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, Action onCompleted);

        ZipManager.IZipManager ZipManager { get; }
        IFileSaveProvider FileSaveProvider { get; }
        IXpsFileContentProvider XpsFileContentProvider { get; }

        IDocumentFileSaveProvider DocumentFileSaveProvider { get; }

        /// <summary>
        /// Receives exceptions raised during background operations of the manager.
        /// </summary>
        IExceptionListener ExceptionListener { get; }
    }
}
