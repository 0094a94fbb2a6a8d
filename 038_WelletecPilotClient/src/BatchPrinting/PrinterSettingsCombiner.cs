/*
 * Merges the print settings of several selected batch-print documents into one combined display
 * document and copies edits made on it back to each selected document. MakeCombinedProperty seeds
 * a new control model from the first document, folds each document's settings and print queue into
 * it, and stores the result in IntersectedDocument, also setting it as the view model's selected
 * document. ApplyWithProperty reads IntersectedDocument, so it does nothing until
 * MakeCombinedProperty has run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using Welletec.Pilot.Client.Dialogs.BatchPrint;
using Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;

namespace Welletec.Pilot.Client.BatchPrinting
{
    internal class PrinterSettingsCombiner
    {
        readonly IThreeStateCheckBoxHandler _checkBoxHandler;
        readonly IContextThreadDispatcher _dispatcher;
        readonly List<PrintQueue> _printerList;

        internal BatchPrintDisplayParam IntersectedDocument { get; set; }

        public PrinterSettingsCombiner(IThreeStateCheckBoxHandler checkboxHandeler, IContextThreadDispatcher dispatcher, List<PrintQueue> printerList)
        {
            _checkBoxHandler = checkboxHandeler;
            _dispatcher = dispatcher;
            _printerList = printerList;
        }

        internal void MakeCombinedProperty(IList<BatchPrintDisplayParam> selectedDocuments,
            IBatchPrintViewDocumentHolder batchPrintViewModel, IPrintStateNotifier stateNotifier, IProjectionsRepository repository)
        {
            // The list must be non-empty and the first document must have a control model, since
            // both are dereferenced before any null check.
            var firstDocument = selectedDocuments[0];

            // Vector printing is offered only if every selected document supports it.
            bool intersectedSupportsVectorPrinting = selectedDocuments.All(x => x.SupportsVectorPrinting);

            var intersectedPrintUserControlModel = new BatchPrintUserControlModel(null, null, _checkBoxHandler, _dispatcher, intersectedSupportsVectorPrinting, stateNotifier)
            {
                IsEnabledForCommonPrint = false
            };
            intersectedPrintUserControlModel.SetPrinters(_printerList, false);

            intersectedPrintUserControlModel.SetCurrentPrintQueue(firstDocument.PrintUserControlModel.CurrentPrintQueue, false);
            intersectedPrintUserControlModel.PrintSettings.ApplySettings(firstDocument.PrintUserControlModel.PrintSettings);
            var printControlModels = selectedDocuments
                .Select(d => d.PrintUserControlModel);
            foreach (var currentPrintControlModel in printControlModels)
            {
                // Documents without a control model are skipped and do not affect the merged
                // settings or queue.
                if (currentPrintControlModel == null)
                    continue;

                IntersectPrintSettings(intersectedPrintUserControlModel.PrintSettings, currentPrintControlModel.PrintSettings);

                // Once the queue text is MultipleValues no later document can change it, so
                // comparisons stop.
                if (!intersectedPrintUserControlModel.NullCurrentPrintQueueText.Equals(XpsRender.Properties.Resources.MultipleValues))
                {
                    var printQueueTitle = GetPrintQueueTitle(intersectedPrintUserControlModel.CurrentPrintQueue,
                        currentPrintControlModel.CurrentPrintQueue);
                    // An empty title means the queues match. For queues A, A, B the third pass
                    // gets MultipleValues and the merged queue is cleared to null.
                    if (printQueueTitle != string.Empty)
                    {
                        intersectedPrintUserControlModel.NullCurrentPrintQueueText = printQueueTitle;
                        intersectedPrintUserControlModel.CurrentPrintQueue = null;
                    }
                }

                // Rebuilt on every pass around the same merged model and the first document's Doc,
                // so only the last instance remains.
                IntersectedDocument = new BatchPrintDisplayParam(firstDocument.Doc,
                    intersectedPrintUserControlModel, new PriorityProvider(), repository);
                batchPrintViewModel.SelectedDocument = IntersectedDocument;
            }

            // Since the first document always has a model, the loop has set the combined document
            // as selected by this point.
            batchPrintViewModel.SelectedDocument.PrintUserControlModel.OnErrorsChanged();
        }

        /// <summary>
        /// Two queues are compared by FullName; both null gives SelectionNone, and exactly one null
        /// counts as different. After SelectionNone clears the merged queue, a later document with
        /// a queue yields MultipleValues.
        /// </summary>
        private string GetPrintQueueTitle(PrintQueue merge, PrintQueue current)
        {
            if (merge != null && current != null)
            {
                if (!merge.FullName.Equals(current.FullName))
                    return XpsRender.Properties.Resources.MultipleValues;

                return string.Empty;
            }

            if (merge == null && current == null)
                return VisualElements.Properties.Resources.SelectionNone;

            return XpsRender.Properties.Resources.MultipleValues;
        }

        private string GetMergedPrintRuleTitle(FormatSettingsParams merge, FormatSettingsParams current)
        {
            if (merge != null && current != null)
            {
                if (!merge.SavablePrintSettings.Id.Equals(current.SavablePrintSettings.Id))
                    return XpsRender.Properties.Resources.SelectedMultipleFormats;

                return string.Empty;
            }

            if (merge == null && current == null)
                return VisualElements.Properties.Resources.SelectionNone;

            return XpsRender.Properties.Resources.SelectedMultipleFormats;
        }

        internal void ApplyWithProperty<T>(IList selectedDocuments, Expression<System.Func<T>> propertyExpression,
            bool resetActivePrintRule = true)
        {
            // Nothing happens with no combined document, with merged settings that are not a
            // PropertySetterBase, or with fewer than two selected items.
            if (IntersectedDocument == null)
                return;

            if (!(IntersectedDocument.PrintUserControlModel.PrintSettings is PropertySetterBase mergedSettings))
                return;

            if (selectedDocuments.Count <= 1)
                return;

            foreach (var docItem in selectedDocuments)
            {
                if (!(docItem is BatchPrintDisplayParam selectedDoc))
                    continue;

                (selectedDoc.PrintUserControlModel.PrintSettings as PropertySetterBase)?.SetProperty(propertyExpression, mergedSettings);

                // propertyExpression must be a member access such as () => settings.CopyCount; any
                // other body makes this cast throw.
                var memberExpression = (MemberExpression)propertyExpression.Body;

                selectedDoc.RestorePrintTicket();

                // Changing the copy count keeps the document's active print rule; any other
                // property clears it.
                if (memberExpression.Member.Name != "CopyCount")
                {
                    selectedDoc.PrintUserControlModel.ActivePrintRule = null;
                }
            }
        }

        private void IntersectPrintSettings(IPrintable intersectedSettings, IPrintable currentSettings)
        {
            // Each of the six settings is assigned from currentSettings only when it differs, so
            // after the loop the merged model holds the values of the last document with a control
            // model.
            if (intersectedSettings.SelectedQuality != currentSettings.SelectedQuality)
                intersectedSettings.SelectedQuality = currentSettings.SelectedQuality;
            if (intersectedSettings.NeedFitToPaper != currentSettings.NeedFitToPaper)
                intersectedSettings.NeedFitToPaper = currentSettings.NeedFitToPaper;
            if (intersectedSettings.NeedAutoRotateAndCenter != currentSettings.NeedAutoRotateAndCenter)
                intersectedSettings.NeedAutoRotateAndCenter = currentSettings.NeedAutoRotateAndCenter;
            if (intersectedSettings.NeedAutoSelectPaperSource != currentSettings.NeedAutoSelectPaperSource)
                intersectedSettings.NeedAutoSelectPaperSource = currentSettings.NeedAutoSelectPaperSource;
            if (intersectedSettings.NeedPrintAsImage != currentSettings.NeedPrintAsImage)
                intersectedSettings.NeedPrintAsImage = currentSettings.NeedPrintAsImage;
            if (intersectedSettings.NeedToPrintAnnotations != currentSettings.NeedToPrintAnnotations)
                intersectedSettings.NeedToPrintAnnotations = currentSettings.NeedToPrintAnnotations;
        }
    }
}
