/*
 * Navigates the client to an object described by a pilot URI passed in extraArgs. The command is
 * hidden and works only through the path overload. CustomPilotUriHandler parses the URI, and the
 * resulting target is shown through the context's navigation provider on the dispatcher thread.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VirtualFileSystem.Commands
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

        public string CommandName => CommandNames.ShowDocument;

        public string GetCaption(IEnumerable<PathInfo> paths) => Resources.ShowProjectsExplorerCommand;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths) => null;

        public bool IsEnabled(IEnumerable<PathInfo> paths) => true;

        public bool IsEnabled(IEnumerable<IObject> objects) => false;

        public bool IsVisible(IEnumerable<PathInfo> paths) => false;

        public bool IsVisible(IEnumerable<IObject> objects) => false;

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            var target = extraArgs.StartsWith("piloturi://navigate")
                ? CustomPilotUriHandler.GetNavigationTargetFromUrlLikeUri(extraArgs)
                : CustomPilotUriHandler.GetNavigationTargetFromUri(extraArgs.Split('/'));

            if (target != null)
            {
                // The navigation is posted with BeginInvoke rather than Invoke. If parsing yields
                // a null target, nothing is shown and null is still returned.
                _dispatcher.BeginInvoke(() => _context.GetNavigationProvider().ShowObject(target));
            }

            return null;
        }

        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }
    }
}
