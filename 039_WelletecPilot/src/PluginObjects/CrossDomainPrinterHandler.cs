/*
 * Wraps an IPrintHandler for calls from another application domain. Handle forwards the printed
 * document info and returns the handler's result unchanged. The internal property exposes the
 * wrapped handler.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    internal class CrossDomainPrinterHandler : MarshalByRefObject, IPrintHandler
    {
        private readonly IPrintHandler _printHandler;

        public CrossDomainPrinterHandler(IPrintHandler printerHandler)
        {
            _printHandler = printerHandler;
        }

        internal IPrintHandler PrintHandler
        {
            get { return _printHandler; }
        }

        #region Implementation of IPrintHandler

        public bool Handle(IPrintedDocumentInfo printTicket)
        {
            return _printHandler.Handle(printTicket);
        }

        #endregion

        /// <summary>
        /// A null lease means the proxy never expires by timeout.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
