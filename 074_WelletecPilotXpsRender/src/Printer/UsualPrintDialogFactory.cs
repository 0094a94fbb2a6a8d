/*
 * Default print dialog factory: builds a fixed-size dialog window whose content is a
 * PrintDialogView bound to a new print view model.
 */
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class UsualPrintDialogFactory : IPrintDialogFactory
    {
        /// <summary>
        /// Virtual so derived factories can replace how the dialog is built.
        /// </summary>
        public virtual Window CreateView(IXpsPrintable xpsPrintable, IProjectionsRepository repository, 
            IContextThreadDispatcher dispatcher, IExtensionsService extensionsService, IClientCommandProvider clientCommandProvider)
        {
            var window = new DialogWindow
                             {
                                 SizeToContent = SizeToContent.WidthAndHeight,
                                 ResizeMode = ResizeMode.NoResize,
                                 Title = Properties.Resources.Print,
                                 WindowStartupLocation = WindowStartupLocation.CenterOwner
                             };
            // The sender gets DefaultSdkPrintHandler, whose Handled returns false, so no SDK
            // handler claims the printed document; vector printing follows the printable's own
            // support.
            var viewModel = new PrintUserControlModel(new PrintPreviewCreator(xpsPrintable), new PrintSender(xpsPrintable, new DefaultSdkPrintHandler(), dispatcher), null, dispatcher,
                                    xpsPrintable.SupportsVectorPrinting, null); 
            window.Content = new PrintDialogView(repository, dispatcher, extensionsService, clientCommandProvider) { DataContext = viewModel };
            // Parents the window to the owner from LayoutHelper before returning it.
            window.SetParentWindow(LayoutHelper.GetOwnerWindow());
            return window;
        }
    }
}
