/*
 * Fetches the optional MEF export of the print handler and wraps it in CrossDomainPrinterHandler
 * before GetImport hands it out.
 */
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.PluginObjects
{
    [ImportPartDefinitionType]
    internal class PrinterHandlerImporter : IPartDefinitionImporter<IPrintHandler>
    {
        [Import(typeof(IPrintHandler), AllowDefault = true)]
        private IPrintHandler _printHandler;

        public IPrintHandler GetImport()
        {
            return _printHandler;
        }

        /// <summary>
        /// Without an export the field stays null and no wrapper is built. Until this runs,
        /// GetImport returns the raw handler.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_printHandler != null)
            {
                _printHandler = new CrossDomainPrinterHandler(_printHandler);
            }
        }
    }
}
