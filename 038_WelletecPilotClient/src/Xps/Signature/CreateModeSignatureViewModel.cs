using Welletec.Pilot.ClientCore.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using System;
using Welletec.Pilot.Controls;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.Signature
{
    /// <summary>
    /// Viewer model for creating a signature on a package being opened; being read-only and being
    /// signed are tracked as separate flags here.
    /// </summary>
    internal class CreateModeSignatureViewModel : SignatureViewModel
    {
        private readonly bool _isReadonly;
        private readonly bool _isSigned;

        public CreateModeSignatureViewModel(
            DocumentContext context,
            IAccessChecker accessChecker,
            IAnnotationsProvider annotationsProvider,
            IExtensionsService extensionsService,
            IDialogService dialogService, IProjectionsRepository repository) : 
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
            try
            {
                // Read-only when the format can't carry embedded signatures or the original
                // package already holds one.
                _isSigned = context.Strategy.SupportsEmbeddedSignatures &&
                            context.UseOriginalPackage(SignatureUtils.HasSignature);
                _isReadonly = !context.Strategy.SupportsEmbeddedSignatures || _isSigned;
            }
            catch (Exception)
            {
                // If reading the package fails, it is treated as unsigned and editable, so the
                // viewer still opens.
                _isReadonly = false;
            }
        }

        public override bool IsReadOnly => _isReadonly;

        /// <summary>
        /// A document counts as signed only when the original package already holds a signature.
        /// </summary>
        public override bool IsSigned => _isSigned;
    }
}
