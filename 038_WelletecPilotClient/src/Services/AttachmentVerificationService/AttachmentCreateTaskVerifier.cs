/*
 * Verifier chosen for task creation; it passes its dependencies straight to AttachmentsVerifier
 * and overrides nothing, so its agreement-warning step returns true as the base does.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Services.AttachmentVerificationService
{
    class AttachmentCreateTaskVerifier : AttachmentsVerifier
    {
        public AttachmentCreateTaskVerifier(IContextWrapper context, IDialogService dialogService,
            IConnectionListener connectionListener, IViewModelFactory modelFactory)
            : base(context, dialogService, connectionListener, modelFactory)
        {

        }
    }
}
