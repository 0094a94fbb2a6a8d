/*
 * Switches the print settings to show virtual printers, whichever Invoke overload is used, and
 * ignores the paths, objects and extra arguments. It is always enabled but never visible, since
 * both visibility checks return false. The static flag is written through the context thread
 * dispatcher. The caption is simply the fixed command name.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.PilotStorage.Commands.Commands
{
    internal class ShowAllPrintersCommand : IPilotStorageCommand
    {
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;

        public ShowAllPrintersCommand(IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dispatcher = dispatcher;
        }

        public Guid CommandId => CommandIds.ShowAllPrinters;
        public string CommandName => "showAllPrintersCommand";

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return CommandName;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<IObject> objects)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The flag is only ever set to true, so repeated calls leave it unchanged.
            _dispatcher.Invoke(() =>
            {
                Welletec.Pilot.XpsRender.Printer.PrinterSettings.PrintSettings.IsShowVirtualPrinters = true;
            });
            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            // Same action as the path overload; the objects are not used.
            _dispatcher.Invoke(() =>
            {
                Welletec.Pilot.XpsRender.Printer.PrinterSettings.PrintSettings.IsShowVirtualPrinters = true;
            });
            return null;
        }
    }
}
