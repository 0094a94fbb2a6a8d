/*
 * Decides whether objects may proceed by checking whether any of them is linked to an active
 * agreement task. When one is linked, ShowWarningAgreementDialog is asked, and its answer becomes
 * the result. The single-object overload wraps the object in an array and delegates to the list
 * version.
 */
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Services.AttachmentVerificationService
{
    class AttachmentsVerifier : IAttachmentsVerifier
    {
        private Action _endAction;
        protected readonly IDialogService _dialogService;
        private readonly IConnectionListener _connectionListener;
        protected readonly IViewModelFactory _modelFactory;
        protected readonly IContextWrapper _context;

        public AttachmentsVerifier(IContextWrapper context, IDialogService dialogService, IConnectionListener connectionListener, IViewModelFactory modelFactory)
        {
            _dialogService = dialogService;
            _connectionListener = connectionListener;
            _modelFactory = modelFactory;
            _context = context;
        }

        public async Task<bool> BeginVerify(IList<IObject> objects)
        {
            // Cleared at the start of every verification so that EndVerify cannot run an action
            // left over from an earlier call.
            _endAction = null;
            var isCreateObject = true;

            var anyLinkedDocumentResult = await Tasks.Dialogs.WorkflowEditView.Tools.AttachDocumentHelper.IsLinkedToAgreementTask(objects, _context.GetRepository(), _connectionListener);
            if (anyLinkedDocumentResult.IsAnyLinked)
            {
                var result = ShowWarningAgreementDialog(anyLinkedDocumentResult.Task);

                // A null answer keeps the default of true; an answer of true lets the objects
                // proceed, and false makes BeginVerify return false.
                if (result.HasValue)
                {
                    isCreateObject = result.Value;
                }
            }

            return isCreateObject;
        }


        public Task<bool> BeginVerify(IObject @object)
        {
            return BeginVerify(new[] { @object });
        }

        public void EndVerify()
        {
            _endAction?.Invoke();
        }

        /// <summary>
        /// Overridable hook that subclasses can replace; this base version always allows the
        /// objects to proceed.
        /// </summary>
        protected virtual bool? ShowWarningAgreementDialog(ITask task)
        {
            return true;
        }
    }
}
