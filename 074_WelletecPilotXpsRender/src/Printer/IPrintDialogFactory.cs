/*
 * Contracts for the print pipeline. A factory builds the print dialog window from a printable
 * document and host services. Preview creators and senders output pages in a given order. Small
 * hooks report whether printing is possible, let the SDK side handle a printed document, and
 * control three-state check boxes.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using System;
using Welletec.Pilot.SDK;
using System.Linq.Expressions;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Printer
{
    public interface IPrintDialogFactory
    {
        Window CreateView(IXpsPrintable xpsPrintable, IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher, IExtensionsService extensionsService,
            IClientCommandProvider clientCommandProvider);
    }

    public interface IPrintExecutor
    {
        string Print();
    }

    public interface IPrintPreviewCreator : IDisposable
    {
        /// <summary>
        /// pagesPrintOrder gives pages in output order; isSimplePrinting defaults to false when
        /// omitted.
        /// </summary>
        System.Threading.Tasks.Task ShowPrintingDocAsync(Viewer.IPreviewModel documentPreviewModel,
            PrinterSettings.IPrintable printable, int[] pagesPrintOrder, bool isSimplePrinting = false);
    }

    public interface IPrintSender
    {
        System.Threading.Tasks.Task PrintAsync(PrinterSettings.IPrintable printable, int[] pagesPrintOrder);
        /// <summary>
        /// This overload targets an explicit queue and yields a string result, while the other
        /// overload returns a plain Task.
        /// </summary>
        System.Threading.Tasks.Task<string> PrintAsync(PrinterSettings.IPrintable printable, int[] pagesPrintOrder, System.Printing.PrintQueue printQueue);

        IXpsPrintable XpsPrintable { get; }
    }

    public interface IPrintStateNotifier
    {
        void NotifyCanPrint(bool canPrint);
    }

    public interface ISdkPrintHandler
    {
        /// <summary>
        /// The bool result reports whether the SDK side handled the printed document.
        /// </summary>
        bool Handled(IPrintedDocumentInfo printedDocInfo);
    }

    public interface IThreeStateCheckBoxHandler
    {
        /// <summary>
        /// Takes a lambda naming a property, such as () =&gt; printable.NeedFitToPaper, so the
        /// implementation can identify the property from the expression tree instead of from a
        /// string.
        /// </summary>
        void ApplySettings<T>(Expression<Func<T>> propertyExpression);
        bool NeedThreeStateCheckBoxes { get; }
        bool EnableToChange { get; set; }
    }
}
