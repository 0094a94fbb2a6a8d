/*
 * Offers a printed document to each plugin print handler in turn and stops at the first one that
 * claims it. For every handler, the document info is converted into the plugin-facing form and
 * Handle runs synchronously on the application's dispatcher. Handled returns true on the first
 * claim, and false when no handler exists or none claims the document.
 */
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;

namespace Welletec.Pilot.Client.Xps.Print
{
    public class SdkPrintHandler : ISdkPrintHandler
    {
        private readonly IExtensionsService _extensionService;
        public SdkPrintHandler(IExtensionsService extensionService)
        {
            _extensionService = extensionService;
        }

        public bool Handled(IPrintedDocumentInfo printedDocInfo)
        {
            foreach (var handler in _extensionService.GetService<IPrintHandler>())
            {
                var handled = false;
                var handlerLocal = handler;
                var pluginPrintSettings = DataObjects.GetPrintedDocumentInfo(printedDocInfo);
                Application.Current.Dispatcher.RunSync(() =>
                {
                    handled = handlerLocal.Handle(pluginPrintSettings);
                }, DispatcherPriority.Normal);
                if (handled)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
