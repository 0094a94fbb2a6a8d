/*
 * A storage command that asks for authorisation. The path-based Invoke and the extra parameterless
 * Invoke both call RequestAuth on the injected request object and return no data. The object-based
 * Invoke is not supported. The command is always enabled and visible, has no icon and takes its
 * caption from the lbAccount resource.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.VirtualFileSystem.Commands.Commands
{
    class ShowConnectionSettigsCommand : IPilotStorageCommand
    {
        readonly IAuthorisationRequest _authorisationRequest;

        public ShowConnectionSettigsCommand(IAuthorisationRequest authorisationRequest)
        {
            _authorisationRequest = authorisationRequest;
        }

        public Guid CommandId
        {
            get => CommandIds.ShowConnectionSettings;
        }

        public string CommandName => CommandNames.ShowConnectionSettingsCommand;

        public byte[] GetIcon16X16(IEnumerable<PathInfo> paths)
        {
            return null;
        }

        public string GetCaption(IEnumerable<PathInfo> paths)
        {
            return Resources.lbAccount;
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
            return true;
        }

        public bool IsVisible(IEnumerable<IObject> objects)
        {
            return true;
        }

        public byte[] Invoke(IEnumerable<string> paths, string extraArgs)
        {
            _authorisationRequest.RequestAuth();
            return null;
        }

        /// <summary>
        /// Throws for any call with repository objects, so this command can only run against paths
        /// or with no arguments.
        /// </summary>
        public byte[] Invoke(IEnumerable<IObject> objects, string extraArgs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not declared by IPilotStorageCommand; it lets a caller trigger the same authorisation
        /// request without any selection.
        /// </summary>
        public byte[] Invoke()
        {
            _authorisationRequest.RequestAuth();
            return null;
        }
    }
}
