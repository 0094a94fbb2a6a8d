/*
 * Navigates the client to a target that it parses from the route in extraArgs, instead of acting
 * on the paths it receives. The path overloads always report visible and enabled, and the object
 * overloads report neither and throw. The navigation call is passed to the context thread
 * dispatcher, so the navigation provider is reached through that dispatcher rather than directly
 * on the caller's thread.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.PilotUrlHandler;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class ShowDocumentCommand : IPilotStorageCommand
    {
        private readonly IContextWrapper _context;
        private readonly IContextThreadDispatcher _dispatcher;

        public ShowDocumentCommand(IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dispatcher = dispatcher;
        }

        public Guid CommandId => CommandIds.ShowDocument;
        public string CommandName => Welletec.Pilot.ClientCore.PilotStorage.CommandNames.ShowDocument;
        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            // The caption reuses the same resource string as the projects explorer command.
            return Client.Properties.Resources.ShowProjectsExplorerCommand;
        }

        public bool IsEnabled(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsEnabled(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public bool IsVisible(IEnumerable<PathInfo> paths)
        {
            return true;
        }

        public bool IsVisible(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects)
        {
            return false;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            // The paths argument is ignored; extraArgs is split on '/' into route segments, and a
            // null extraArgs throws NullReferenceException here.
            var route = extraArgs.Split('/');
            var target = CustomPilotUriHandler.GetNavigationTargetFromUri(route);
            // When the route does not resolve to a target, nothing happens and the call still
            // returns null.
            if (target != null)
            {
                // The navigation provider is fetched inside the lambda, so both the lookup and
                // ShowObject run through the dispatcher.
                _dispatcher.Invoke(() => _context.GetNavigationProvider().ShowObject(target));
            }

            return null;
        }

        public byte[] Invoke(IEnumerable<Welletec.Pilot.ClientCore.IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
