/*
 * Provides a hidden command that turns on the display of virtual printers. It is enabled for any
 * selection but never visible, so it can only be reached by its id or name. Both Invoke overloads
 * ignore their arguments and set the static PrinterOptions flag through the context dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.ProjectionsRepository;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem.Commands
{
    class ShowAllPrintersCommand : IPilotStorageCommand
    {
        private readonly IContextThreadDispatcher _dispatcher;

        public ShowAllPrintersCommand(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }
        public Guid CommandId => CommandIds.ShowAllPrinters;

        public string CommandName => "showAllPrintersCommand";

        /// <summary>
        /// The caption is just the command name string.
        /// </summary>
        public string GetCaption(IEnumerable<PathInfo> paths) => CommandName;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths) => true;

        public bool IsEnabled(IEnumerable<IObject> objects) => true;

        public bool IsVisible(IEnumerable<PathInfo> paths) => false;

        public bool IsVisible(IEnumerable<IObject> objects) => false;
             

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The flag is static shared state, so it is set on the dispatcher's thread rather than
            // the caller's. Nothing here sets it back to false.
            _dispatcher.Invoke(() =>
            {
                PrinterOptions.IsShowVirtualPrinters = true;
            });

            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            _dispatcher.Invoke(() =>
            {
                PrinterOptions.IsShowVirtualPrinters = true;
            });
            return null;
        }
    }
}
