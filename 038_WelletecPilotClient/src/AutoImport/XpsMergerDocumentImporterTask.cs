/*
 * Import task that hands one document to the document merger service and learns the outcome
 * through a callback. On success it shows a balloon naming the added file. Completed is raised for
 * both outcomes, so listeners also hear about failures.
 */
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Services.XpsMergerService;
using Welletec.Pilot.DataModifier;
using Hardcodet.Wpf.TaskbarNotification;
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    public class XpsMergerDocumentImporterTask : IProcessDocumentTask
    {
        private readonly DocumentInfo _documentInfo;
        private readonly IDocumentMergerService _documentMergerService;
        private readonly IDialogService _dialogService;

        public event EventHandler<ProcessDocumentCompletedEventArgs> Completed = (o, e) => { };

        public XpsMergerDocumentImporterTask(DocumentInfo documentInfo, IDocumentMergerService documentMergerService, IDialogService dialogService)
        {
            _documentInfo = documentInfo;
            _documentMergerService = documentMergerService;
            _dialogService = dialogService;
        }

        public void Start()
        {
            // Start only queues the document; the result arrives later through CompletedCallback.
            _documentMergerService.AddDocument(_documentInfo, CompletedCallback);
        }

        private void CompletedCallback(bool result)
        {   
            // _dialogService must also implement IBalloonNotificationService, otherwise this cast
            // throws when the merge succeeds.
            if (result)
                ((IBalloonNotificationService)_dialogService).ShowBaloon(Resources.DocumentMerger, 
                    string.Format(Resources.FileAddedToXpsMergerStringFormat, _documentInfo.Name), BalloonIcon.Info);

            Completed(this, new ProcessDocumentCompletedEventArgs(result));
        }
    }
}
