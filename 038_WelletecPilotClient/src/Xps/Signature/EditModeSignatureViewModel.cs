/*
 * Decides whether the edit-mode signature viewer is read-only and whether the document counts as
 * signed. Read-only is taken directly from the caller. Signed stays false when the document
 * strategy has no embedded signatures. Otherwise it is true if the original package carries an XPS
 * signature or the object's actual snapshot has any digital signature files. An exception while
 * reading the package also leaves it false.
 */
using Welletec.Pilot.ClientCore.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using System.IO.Packaging;
using System.Linq;
using Welletec.Pilot.Controls;

namespace Welletec.Pilot.Client.Xps.Signature
{
    internal class EditModeSignatureViewModel : SignatureViewModel
    {
        private readonly IObject _currentObject;
        private readonly bool _isReadOnly;
        private readonly bool _isSigned;

        public EditModeSignatureViewModel(
            IObject obj,
            bool isReadOnly,
            DocumentContext context,
            IAccessChecker accessChecker,
            IAnnotationsProvider annotationsProvider,
            IExtensionsService extensionsService,
            IDialogService dialogService,
            IProjectionsRepository repository) : 
                base(
                    new SignatureHandler(dialogService),
                    new EmptyLoadingChanger(),
                    XpsRenderType.Default,
                    accessChecker,
                    new LongProcessDialogManager(null),
                    annotationsProvider,
                    extensionsService,
                    dialogService.UiThreadDispatcher,
                    ClientCommandProvider.Instance, 
                    repository)
        {
            _currentObject = obj;
            _isReadOnly = isReadOnly;
            
            // This early return leaves _isSigned at its default of false and never opens the
            // package.
            if (!context.Strategy.SupportsEmbeddedSignatures)
                return;
            try
            {
                _isSigned = context.UseOriginalPackage(HasSignatures);
            }
            catch
            {
                // A failure to open or inspect the original package is treated as unsigned rather
                // than propagated.
                _isSigned = false;
            }
        }

        public override bool IsReadOnly => _isReadOnly;

        public override bool IsSigned => _isSigned;

        /// <summary>
        /// Two sources are checked, so a document signed only through separate signature files in
        /// the snapshot still counts as signed, even when the package itself carries no signature.
        /// </summary>
        private bool HasSignatures(Package package)
        {
            return SignatureUtils.HasSignature(package) || _currentObject.ActualFileSnapshot.GetAnyDigitalSignatureFiles().Any();
        }
    }
}
