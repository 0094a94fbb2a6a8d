/*
 * Automation activity that passes documents with signature requests to a document signer's
 * CleanDocument. Each object to execute is sorted into one of two lists. A document with any
 * non-additional request is cleaned at once. A document whose requests are all additional is
 * queued for a second pass only when AttributeName is set and every request's signature object
 * carries that attribute with one of the configured initial states. The queued documents are
 * cleaned by a second signer. When NewVersionConfirmationNeeded is true, a task dialog is first
 * shown for each document through SignatureRequestsTask.
 */
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VisualElements.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IAutomationEventContext = Welletec.Pilot.AutomationScripts.IAutomationEventContext;
using MetadataStateDataLoader = Welletec.Pilot.Core.MetadataStateDataLoader;

namespace Welletec.Pilot.Client.Automation.Activities
{
    public class CleanDocumentSignaturesAndRequests : AutomationActivity
    {
        private List<string> _initialStatesNames;
        /// <summary>
        /// Each parameter is read from the activity configuration on first access and cached in its
        /// field.
        /// </summary>
        public List<string> InitialStatesNames => _initialStatesNames ??=
            this.GetCollectionOf<string>(AutomationParams.InitialStateNames);

        private string _attributeName;
        public string AttributeName => _attributeName ??=
            this.GetValue<string>(AutomationParams.AttributeName);

        private bool? _newVersionConfirmationNeeded;
        /// <summary>
        /// GetValue&lt;bool&gt; yields a non-null bool, so the field is filled on the first read
        /// and never fetched again.
        /// </summary>
        public bool? NewVersionConfirmationNeeded => _newVersionConfirmationNeeded ??=
            this.GetValue<bool>(AutomationParams.NewVersionConfirmationNeeded);

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend,
            IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = (await context.GetObjectsToExecuteAsync(backend, this)).ToList();

            var documentSignerFactory = automationServiceProvider.GetService<IDocumentSignerFactory>();
            var dialogService = automationServiceProvider.GetService<IDialogService>();
            var dispatcher = automationServiceProvider.GetService<IContextThreadDispatcher>();

            var toClean = new List<INObject>();
            var toAsk = new List<INObject>();
            var metadata = backend.GetMetadata();
            var dataLoader = new MetadataStateDataLoader(() => metadata);
            // Configured state names are turned into state ids once, so the per-request check
            // below compares Guids.
            var initialStates = InitialStatesNames.Select(x => dataLoader.GetUserState(x).Id).ToList();

            foreach (var nObject in objectsToExecute)
            {
                var signatureRequests = GetSignatureRequests(nObject, backend);
                // Only documents without any non-additional request reach the attribute test. A
                // document with no requests at all fails that test and is skipped.
                if (signatureRequests.Any(x => x.IsAdditional is false))
                    toClean.Add(nObject);
                else if (AttributeName != null && RelatedTasksInState(signatureRequests, backend, initialStates))
                    toAsk.Add(nObject);
            }

            // The unconditional cleaning finishes before any dialog is shown for the queued
            // documents.
            await CleanWithoutQuestion(modifier, backend, documentSignerFactory, toClean);

            if (!toAsk.Any())
                return;

            // This separate signer is created with false, where the first pass uses true, and is
            // sized to the number of queued documents.
            var documentSigner = documentSignerFactory.CreateDocumentSigner(backend, false, toAsk.Count);

            if (NewVersionConfirmationNeeded.HasValue)
            {
                if (NewVersionConfirmationNeeded.Value)
                {
                    // SignatureRequestsTask gets the queued documents, a callback that asks about
                    // each one through the validation token, and a callback that cleans it. The
                    // method returns afterwards, so the plain loop below does not run.
                    await SignatureRequestsTask.StartNew(toAsk,
                        (INObject @object, IValidationCompleteToken validationCompleteToken) =>
                        {
                            var document = backend.GetDocumentObject(@object.Id);
                            var dialogTitlesInfo = new Welletec.Pilot.Client.Dialogs.TaskDialog.TaskDialogTitlesInfo
                            {
                                Title = Properties.Resources.DocumentHasSignaturesCreateVersionTitle,
                                SubTitle = string.Format(Properties.Resources.DocumentHasSignaturesConflictStringFormat, document.GetTitle()),
                                ContinueTitle = Properties.Resources.DocumentHasSignaturesCreateVersionContinue,
                                ContinueSubtitle = Properties.Resources.CreateNewSignatureRequestSubTitle,
                                SkipTitle = Properties.Resources.DocumentHasSignaturesSkip,
                                SkipSubtitle = string.Empty,
                                HideCancel = true
                            };
                            // The dialog view model is built and shown through the context
                            // dispatcher rather than on the thread running the callback.
                            dispatcher.Invoke(() =>
                            {
                                var dialog = new Welletec.Pilot.Client.Dialogs.TaskDialog.TaskDialogViewModel(document.GetTitle(), validationCompleteToken, dialogTitlesInfo);
                                dialogService.ShowStandaloneDialog(dialog, DialogOptions.FixedSizeDialogOptions);
                            });
                        },
                        async (document, requestKind) => { await Task.Factory.StartNew(() => documentSigner.CleanDocument(document, modifier)); });
                    return;
                }
            }
            
            // Reached when NewVersionConfirmationNeeded is false, so every queued document is
            // cleaned without a dialog.
            foreach (var nObject in toAsk)
                await Task.Factory.StartNew(() => documentSigner.CleanDocument(nObject, modifier));
        }

        private static async Task CleanWithoutQuestion(IModifierBase modifier, IModifierBackend backend,
            IDocumentSignerFactory documentSignerFactory, List<INObject> toClean)
        {
            // Each document is cleaned on a task started by Task.Factory.StartNew and awaited
            // before the next one, so cleaning is sequential.
            var documentSigner = documentSignerFactory.CreateDocumentSigner(backend, true, toClean.Count);
            foreach (var nObject in toClean)
            {
                await Task.Factory.StartNew(() => documentSigner.CleanDocument(nObject, modifier));
            }
        }

        /// <summary>
        /// Returns true only if the list is non-empty and every request's signature object holds
        /// AttributeName with a Guid from initialStates. For example, with states [A] and requests
        /// whose attributes are A and B, the second request returns false.
        /// </summary>
        private bool RelatedTasksInState(List<INSignatureRequest> signatureRequests, IModifierBackend backend, List<Guid> initialStates)
        {
            if (!signatureRequests.Any())
                return false;
            foreach (var signatureRequest in signatureRequests)
            {
                var signature = backend.GetObject(signatureRequest.ObjectId);
                if (signature.Attributes.ContainsKey(AttributeName))
                {
                    if (signature.Attributes[AttributeName].GuidValue is Guid attribute && initialStates.Contains(attribute))
                    {
                        continue;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests come only from files sharing the id of the first file with a supported document
        /// extension. If no file has such an extension, the requests of all files are collected.
        /// </summary>
        private static List<INSignatureRequest> GetSignatureRequests(INObject @object, IModifierBackend backend)
        {
            var document = backend.GetDocumentObject(@object.Id);
            var file = document.Files.FirstOrDefault(f => FileExtensionHelper.IsSupportedDocument(f.Name));
            if (file is null)
            {
                return document.Files.SelectMany(f => f.SignatureRequests).ToList();
            }
            return document.Files.Where(f => f.Id == file.Id).SelectMany(f => f.SignatureRequests).ToList();
        }
    }
}
