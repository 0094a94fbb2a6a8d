/*
 * Picks an attachment verifier by verification type and hands every verifier it creates the four
 * dependencies captured at construction. Each GetVerifier call builds a new instance, so
 * per-verification state such as the end action is never shared between calls.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Services.AttachmentVerificationService
{
    class AttachmentsVerificationFactory : IAttachmentsVerificationFactory
    {
        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        private readonly IConnectionListener _connectionListener;
        private readonly IViewModelFactory _modelFactory;
        public AttachmentsVerificationFactory(IContextWrapper context, IDialogService dialogService, IConnectionListener connectionListener, IViewModelFactory modelFactory)
        {
            _context = context;
            _dialogService = dialogService;
            _connectionListener = connectionListener;
            _modelFactory = modelFactory;
        }

        public IAttachmentsVerifier GetVerifier(AttachmentVerificationType verificationType)
        {
            switch (verificationType)
            {
                case AttachmentVerificationType.CreateTask:
                    return new AttachmentCreateTaskVerifier(_context, _dialogService, _connectionListener, _modelFactory);
                default:
                    // Any type other than CreateTask, including values outside the enum, falls
                    // back to the base verifier.
                    return new AttachmentsVerifier(_context, _dialogService, _connectionListener, _modelFactory);
            }
        }
    }
}
