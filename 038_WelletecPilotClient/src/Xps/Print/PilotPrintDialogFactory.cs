/*
 * Builds the print dialog window for a printable document. CreateView makes a fixed-size,
 * screen-centred DialogWindow. Its content is a PrintDialogView whose data context is a
 * PrintUserControlModel joining a preview creator and a print sender for the same printable. The
 * SDK print handler given to the constructor is handed to each sender.
 */
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.Client.Xps.Print
{
    /// <summary>
    /// Фабрика создания PrintDialogView
    /// </summary>
    public class PilotPrintDialogFactory : IPrintDialogFactory
    {
        private readonly ISdkPrintHandler _sdkPrintHandler;

        public PilotPrintDialogFactory(ISdkPrintHandler sdkPrintHandler)
        {
            _sdkPrintHandler = sdkPrintHandler;
        }

        public virtual Window CreateView(
            IXpsPrintable xpsPrintable, IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IExtensionsService extensionsService, IClientCommandProvider clientCommandProvider)
        {
            var view = new DialogWindow
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Title = Resources.Print,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            var printPreviewCreator = new PrintPreviewCreator(xpsPrintable);
            var printSender = new PrintSender(xpsPrintable, _sdkPrintHandler, dispatcher);

            // Vector printing is offered according to the printable's own SupportsVectorPrinting
            // flag, and the two null arguments supply no value for those parameters.
            var printModel = new PrintUserControlModel(printPreviewCreator, printSender, null, dispatcher, xpsPrintable.SupportsVectorPrinting, null);
            view.Content = new PrintDialogView(repository, dispatcher, extensionsService, clientCommandProvider)
            {
                DataContext = printModel
            };

            // The window is parented to the current owner window and returned without being shown,
            // so the caller decides when and how to display it.
            view.SetParentWindow(LayoutHelper.GetOwnerWindow());
            return view;
        }
    }
}
